using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

namespace Zenralix.Implementations.Components.Services.SchedulerComponents.Scheduler.Standard
{
 	/// <inheritdoc />
	public class SchedulerStandard : IScheduler
	{
		#region Services
		/// <summary>
		/// Holders are kept in insertion order and only removed all at once by ClearAll. The list
		/// has no locking, so adding and clearing must happen on one thread.
		/// </summary>
		private readonly IList<SchedulerActionHolder> _schedulerActionHolders;
		#endregion

		#region Commands
		/// <summary> Logger </summary>
		private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SchedulerStandard>();
		#endregion

		/// <summary> Constructor </summary>
		public SchedulerStandard()
		{
			_schedulerActionHolders = new List<SchedulerActionHolder>();
		}

		#region IScheduler implementation

		/// <inheritdoc />
		public void AddAction(SchedulerActionDelegate action, int time, bool periodical = false, bool paused = false)
		{
			Logger.Debug($"Add action {action.Method} with time {time} to {_schedulerActionHolders.Count} exist actions");
			var actionHolder = new SchedulerActionHolder(action, time, periodical, paused);
			_schedulerActionHolders.Add(actionHolder);
			// A paused action is registered without running now. Its first timer tick only marks
			// it to run on resume.
			if (paused) return;
			// A new unpaused action runs once straight away on the caller's thread, before its
			// first timer tick.
			action();
		}

		/// <inheritdoc />
		public void ClearAll()
		{
			Logger.Debug($"Clear {_schedulerActionHolders.Count} actions");
			foreach (var action in _schedulerActionHolders)
			{
				action.Dispose();
			}

			// Every holder is disposed before the list is emptied, so no timer keeps firing a
			// dropped action.
			_schedulerActionHolders.Clear();
		}

		/// <inheritdoc />
		public void PauseAll()
		{
			Logger.Debug($"Pause {_schedulerActionHolders.Count} actions");
			foreach (var action in _schedulerActionHolders)
			{
				action.Paused();
			}
		}

		/// <inheritdoc />
		public void ResumeAll()
		{
			Logger.Debug($"Resume {_schedulerActionHolders.Count} actions");
			foreach (var action in _schedulerActionHolders)
			{
				action.Resume();
			}
		}

		#endregion

		#region Internal structure for Scheduler

		/// <summary> SchedulerActionHolder </summary>
		private class SchedulerActionHolder
		{
			private SchedulerActionDelegate Action { get; set; }
			private Timer ActionTimer { get; set; }
			private bool IsPaused { get; set; }
			private bool NeedRunAsPossible { get; set; }

			/// <summary> SchedulerActionHolder constructor </summary>
			/// <param name="action"> Action methode </param>
			/// <param name="time"> Timer frequency </param>
			/// <param name="periodical"> Is action periodical </param>
			/// <param name="paused"> Is action paused </param>
			public SchedulerActionHolder(SchedulerActionDelegate action, int time, bool periodical, bool paused)
			{
				Action = action;
				IsPaused = paused;
				SetupTimer(time, periodical);
			}

			/// <summary> Dispose action and clear timer </summary>
			internal void Dispose()
			{
				if (ActionTimer != null)
				{
					// The timer is disabled and unhooked but not disposed. A tick already in
					// progress can still start, and reads Action with a null check for that
					// reason.
					ActionTimer.Enabled = false;
					ActionTimer.Elapsed -= OnTimedEvent;
					ActionTimer = null;
				}
				Action = null;

			}

			/// <summary> Pause action </summary>
			internal void Paused()
			{
				IsPaused = true;
			}

			/// <summary> Resume action </summary>
			internal void Resume()
			{
				IsPaused = false;
				// Resume only runs the action when a tick arrived while it was paused. Otherwise
				// it just clears the flag and lets the timer carry on.
				if (!NeedRunAsPossible) return;
				NeedRunAsPossible = false;
				// A periodical timer is rebuilt so the next tick is a full interval after this catch-up
				// run. Without this, a second run could follow almost at once.
				if (ActionTimer?.AutoReset == true) ResetTimer();
				if (Action != null) Logger.Debug($"Resume and run {Action.Method}");
				Task.Factory.StartNew(() => Action?.Invoke());
			}

			/// <summary> On timer event handler. We run action or not run </summary>
			private void OnTimedEvent(object sender, ElapsedEventArgs args)
			{
				if (Action != null) Logger.Debug($"OnTimedEvent {Action.Method}, is paused - {IsPaused}");
				// A tick during a pause is remembered instead of lost. Several ticks still lead to
				// a single run on resume.
				NeedRunAsPossible = IsPaused;
				if (IsPaused) return;
				// The action runs on a separate task, so a slow action does not hold up the timer.
				// Runs can overlap if one outlasts the interval.
				Task.Factory.StartNew(() => Action?.Invoke());
			}

			#region Initialize section

			/// <summary> Setup timer after time and periodicity </summary>
			/// <param name="time"> Timer frequency </param>
			/// <param name="periodical"> Is action periodical </param>
			private void SetupTimer(int time, bool periodical)
			{
				ActionTimer = new Timer(time);
				ActionTimer.Elapsed += OnTimedEvent;
				// An interval of zero or less leaves the timer off, so the action never fires from
				// the timer. System.Timers.Timer rejects zero or negative values in its
				// constructor.
				ActionTimer.Enabled |= time > 0;
				// Non-periodical actions fire once. A zero or negative time never reaches this
				// line because the constructor already throws.
				ActionTimer.AutoReset = periodical;
			}

			/// <summary> Recreate timer if needed </summary>
			private void ResetTimer()
			{
				if (ActionTimer == null) return;
				ActionTimer.Enabled = false;
				ActionTimer.Elapsed -= OnTimedEvent;
				// The interval and periodicity come from the old timer before it is replaced. The
				// old timer is not disposed.
				SetupTimer((int)ActionTimer.Interval, ActionTimer.AutoReset);
			}
			#endregion


		}
		#endregion

	}
}
