/*
 * Wraps a ServerSyncItem as a bindable view model for one sync row. The constructor and any later
 * Apply call copy the item's heading, status and details into properties whose private setters
 * raise PropertyChanged only when the value changes, so reapplying an unchanged item raises no
 * notifications. HasDivider is set once, at construction.
 */
using System.ComponentModel;
using Microsoft.Maui.Graphics;
using Zenralix.Interfaces.Presenters.ServerSync.Beans;

namespace Streamline.Presentation.UI.Pages;

public class ServerSyncItemViewModel : INotifyPropertyChanged
{
	private bool _isInProgress = false;
	private bool _hasDetails = false;

	public bool HasDivider { get; }

	public string Heading
	{
		get => _heading;
		private set
		{
			if (_heading == value) return;
			_heading = value;
			OnPropertyChanged();
		}
	}
	private string _heading = string.Empty;

	public bool IsInProgress
	{
		get => _isInProgress;
		private set
		{
			if (_isInProgress == value) return;
			_isInProgress = value;
			OnPropertyChanged();
			// IsNotInProgress has no setter of its own, so bindings to it learn of a change only
			// through this extra notification.
			OnPropertyChanged(nameof(IsNotInProgress));
		}
	}
	public bool IsNotInProgress => !IsInProgress;

	public string StatusIconName
	{
		get => _statusIconName;
		private set
		{
			if (_statusIconName == value) return;
			_statusIconName = value;
			OnPropertyChanged();
		}
	}
	private string _statusIconName = "clock";

	public Color StatusIconColor
	{
		get => _statusIconColor;
		private set
		{
			if (_statusIconColor == value) return;
			_statusIconColor = value;
			OnPropertyChanged();
		}
	}
	private Color _statusIconColor = Color.FromArgb("#D97706");

	public string Details
	{
		get => _details;
		private set
		{
			if (_details == value) return;
			_details = value;
			OnPropertyChanged();
		}
	}
	private string _details = string.Empty;

	public bool HasDetails
	{
		get => _hasDetails;
		private set
		{
			if (_hasDetails == value) return;
			_hasDetails = value;
			OnPropertyChanged();
		}
	}

	public ServerSyncItemViewModel(
		ServerSyncItem item,
		bool hasDivider)
	{
		HasDivider = hasDivider;
		Apply(item);
	}

	public void Apply(ServerSyncItem item)
	{
		Heading = item.Heading;
		// Only Done gets the check icon; any other status keeps the clock and the same color as
		// the field defaults.
		StatusIconName = item.Status == ServerSyncStatus.Done ? "circle-check" : "clock";
		StatusIconColor = item.Status == ServerSyncStatus.Done
			? Color.FromArgb("#16A34A")
			: Color.FromArgb("#D97706");
		Details = item.Details ?? string.Empty;
		// Whitespace-only details are still stored in Details while HasDetails stays false.
		HasDetails = !string.IsNullOrWhiteSpace(item.Details);
		// A status that is neither Done nor Pending shows the clock but reports not in progress.
		IsInProgress = item.Status == ServerSyncStatus.Pending;
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
