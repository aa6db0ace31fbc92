/*
 * Maintains the server time provider's offset, in whole seconds, between the device clock and
 * portal time. CalculateCurrentTime prefers the time of the latest location point and otherwise
 * falls back to comparing boot times; a foreground event runs only the fallback. The offset is
 * pushed only when the provider also implements IServerTimeProvider. SetCurrentPortalTime also
 * shifts the stored BootTimeSec by the same offset.
 */
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.TimeProviders;
using System;

namespace Zenralix.Implementations.Components.Services.Time.Standard
{
    /// <inheritdoc/>
    public class ServerTimeServiceStandard : IServerTimeService
    {
        #region Services

        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly ILocationProvider _locationProvider;
        private readonly IServerTimeConfig _serverTimeConfig;
        #endregion

        #region Commands

        /// <summary> Logger </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ServerTimeServiceStandard>();
        #endregion

        /// <summary> Constructor </summary>
        /// <param name="serverTimeProvider"> ServerTime provider (single) </param>
        /// <param name="locationProvider"> Location provider (single) </param>
        public ServerTimeServiceStandard(IServerTimeProviderReadOnly serverTimeProvider, ILocationProvider locationProvider, IServerTimeConfig serverTimeConfig)
        {
            _serverTimeProvider = serverTimeProvider;
            _locationProvider = locationProvider;
            _serverTimeConfig = serverTimeConfig;
        }

        #region IServerTimeService Members

        /// <inheritdoc/>
        public void CalculateCurrentTime()
        {
            Logger.Debug("CalculateCurrentTime");
            var locationTime = _locationProvider.GetActualLocationPointTime();
            // A location time equal to the default counts as missing, so the boot-time path is
            // used.
            if (!locationTime.IsDefault())
            {
                SetCurrentPortalTime(locationTime);
            }
            else
            {
                RecalculateTimeDifferenceUseBootTime();
            }
        }

        /// <inheritdoc/>
        public void OnAppForegroundEvent(object sender, EventArgs args)
        {
            RecalculateTimeDifferenceUseBootTime();
        }

        /// <inheritdoc/>
        public void SetCurrentPortalTime(DateTime portalDateUtc)
        {
            Logger.Debug("SetCurrentPortalTime");
            // Both times are compared in UTC. The long cast drops fractions toward zero, so a
            // portal time of 12:00:30.9 against a device time of 12:00:00 gives 30. A portal clock
            // behind the device gives a negative delta.
            var currentDate = DateTime.Now.ToUniversalTime();
            var timeDelta = (long)portalDateUtc.Subtract(currentDate).TotalSeconds;
            Logger.Debug($"Now: [{currentDate.ToZenralixFormatString()}], " +
                         $"portal: [{portalDateUtc.ToZenralixFormatString()}], dif: [{timeDelta}]");
            (_serverTimeProvider as IServerTimeProvider)?.SetCurrentTimeDifference(timeDelta);
            // Adds the offset to the value from GetCurrentBootTime, which in this class is the
            // stored BootTimeSec itself, so each call shifts the stored value by the new delta.
            // Example: 1000 stored with a delta of 30 gives 1030.
            _serverTimeConfig.BootTimeSec = GetCurrentBootTime() + timeDelta;
        }

        #endregion

        #region Service methods

        /// <summary>
        /// Virtual so a derived class can report another boot time. The base version returns the
        /// stored value, which makes the comparison in RecalculateTimeDifferenceUseBootTime equal
        /// and leaves the offset unchanged.
        /// </summary>
        protected virtual long GetCurrentBootTime()
        {
            return _serverTimeConfig.BootTimeSec;
        }

        private void RecalculateTimeDifferenceUseBootTime()
        {
            Logger.Debug("RecalculateTimeDifferenceUseBootTime");
            var currentBootTime = GetCurrentBootTime();
            Logger.Debug($"Current BootTime: [{currentBootTime}]");
            if (currentBootTime != _serverTimeConfig.BootTimeSec)
            {
                // Stored minus current: with 1030 stored and 1000 current, the offset becomes 30
                // seconds.
                var difference = _serverTimeConfig.BootTimeSec - currentBootTime;
                Logger.Debug($"Difference: [{difference}]");
                (_serverTimeProvider as IServerTimeProvider)?.SetCurrentTimeDifference(difference);
            }
        }
        #endregion
    }
}
