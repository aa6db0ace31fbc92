/*
 * Displays a list of user info items plus buttons for checking updates and sharing log files, with
 * the page acting as its own binding context. On appearing, it resolves the localization provider,
 * update service and presenter from the DI container, localizes the titles, installs the update
 * service's UI callbacks, subscribes to events and then requests data from the presenter. On
 * disappearing, it unsubscribes both handlers. Presenter data arrives through an event and is
 * applied to Items on the main thread. Sharing gathers non-empty files from the documents folder
 * and shares the one the user picks.
 */
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.UserInfo;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Presenters.UserInfo.EventsArgs;
using Microsoft.Maui.Controls.Internals;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Microsoft.Maui.ApplicationModel;

namespace Streamline.Presentation.UI.Pages;
public partial class UserInfoPage : ContentPage
{
	private IUserInfoPresenter? _presenter;
	private IUpdateService? _updateService;
	private IL10NProvider? _l10N;


	/// <summary>
	/// Read on every access; callers use ?. so a null container simply leaves the services
	/// unresolved.
	/// </summary>
	private static IDependencyInjection DiContainer => MauiProgram.Container;

	public ObservableCollection<UserInfoItemViewModel> Items { get; } = [];

	public string PageTitle { get; private set; } = "Info";
	/// <summary>
	/// Resolves the services itself because the binding set up in the constructor can read this
	/// before OnAppearing runs. Falls back to the English text when localization is unavailable.
	/// </summary>
	public string UpdateButtonTitle
	{
		get
		{
			if (_updateService == null)
			{
				_updateService = DiContainer?.Get<IUpdateService>();
			}
			if (_l10N == null)
			{
				_l10N = DiContainer?.Get<IL10NProvider>();
			}
			return _updateService?.IsNewReleaseAvailable == true
				? _l10N?.GetStringFor("info_click_update_version", "New Release is available. Click to update") ?? "New Release is available. Click to update"
				: _l10N?.GetStringFor("info_check_new_release", "Check for new Release") ?? "Check for new Release";
		}
	}

	public string ShareLogsTitle { get; private set; } = "Share logs";

	public UserInfoPage()
	{
		InitializeComponent();
		BindingContext = this;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (_l10N == null)
		{
			_l10N = DiContainer?.Get<IL10NProvider>();
		}
		PageTitle = _l10N?.GetStringFor("info", "Info") ?? "Info";
		ShareLogsTitle = _l10N?.GetStringFor("info_share_logs", "Share logs") ?? "Share logs";
		// These setters raise no notification, so bindings only see the localized titles through
		// these explicit calls.
		OnPropertyChanged(nameof(PageTitle));
		OnPropertyChanged(nameof(ShareLogsTitle));

		if (_updateService == null)
		{
			_updateService = DiContainer?.Get<IUpdateService>();
		}
		if (_updateService != null)
		{
			// Removing before adding keeps repeated appearances from stacking duplicate handlers.
			_updateService.NewReleaseAvailableStateChangedEvent -= OnNewReleaseAvailableStateChanged;
			_updateService.NewReleaseAvailableStateChangedEvent += OnNewReleaseAvailableStateChanged;
			// No-op spinner callbacks mean the update service shows no spinner on this page.
			_updateService.ShowSpinner = _ => { };
			_updateService.HideSpinner = () => { };
			_updateService.ConfirmInstallUpdate = async (message, callback) =>
			{
				// The alert is marshalled to the main thread, and the user's Install/Cancel choice
				// is passed back through the callback.
				var confirmed = await MainThread.InvokeOnMainThreadAsync(() =>
					DisplayAlert(_l10N?.GetStringFor("update", "Update") ?? "Update", message,
						_l10N?.GetStringFor("install", "Install") ?? "Install",
						_l10N?.GetStringFor("cancel", "Cancel") ?? "Cancel"));
				callback(confirmed);
			};
			_updateService.RunUrl = url =>
			{
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					// A URL that is not absolute is silently ignored.
					if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
					{
						await Launcher.Default.OpenAsync(uri);
					}
				});
			};
		}

		if (_presenter == null)
		{
			_presenter = DiContainer?.Get<IUserInfoPresenter>();
		}

		// Without a presenter, no data is requested, but the update-service wiring above stays in
		// place.
		if (_presenter == null)
		{
			return;
		}

		_presenter.UserInfoData -= OnUserInfoDataEvent;
		_presenter.UserInfoData += OnUserInfoDataEvent;

		_presenter.RequestUserInfo();
	}

	protected override void OnDisappearing()
	{
		if (_presenter != null)
		{
			_presenter.UserInfoData -= OnUserInfoDataEvent;
		}
		if (_updateService != null)
		{
			_updateService.NewReleaseAvailableStateChangedEvent -= OnNewReleaseAvailableStateChanged;
		}
		base.OnDisappearing();
	}

	private void OnUserInfoDataEvent(object sender, UserInfoArgs args)
	{
		var items = args.Value;
		MainThread.BeginInvokeOnMainThread(
			() =>
			{
				// When the count is unchanged, the existing view models are updated in place
				// instead of replacing the collection.
				if (items.Count == Items.Count)
				{
					for (var i = 0; i < items.Count; i++)
					{
						Items[i].Apply(items[i]);
					}
				}
				else
				{
					Items.Clear();
					for (var i = 0; i < items.Count; i++)
					{
						// The flag is true for every item but the last; for example, three items
						// give true, true, false.
						Items.Add(new UserInfoItemViewModel(items[i], i < items.Count - 1));
					}
				}
			});
	}

	private void OnNewReleaseAvailableStateChanged(object? sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(UpdateButtonTitle)));
	}

	private async void OnCheckUpdatesButtonClicked(object sender, EventArgs e)
	{
		// The availability flag is read right after the check. The alert appears only when it is
		// false, not when the service is null, since null == false is false.
		_updateService?.CheckUpdates(forcibly: true);

		if (_updateService?.IsNewReleaseAvailable == false)
		{
			await DisplayAlert(
				null,
				_l10N?.GetStringFor("info_update_un_exist", "No new release version") ?? "No new release version",
				_l10N?.GetStringFor("ok", "OK") ?? "OK");
		}
	}

	private async void OnShareLogsButtonClicked(object sender, EventArgs e)
	{
		var files = GetShareableFiles();
		if (files.Count == 0)
		{
			await DisplayAlert(_l10N?.GetStringFor("error", "Error") ?? "Error", 
				_l10N?.GetStringFor("no_files_for_sharing", "No files for sharing") ?? "No files for sharing", 
				_l10N?.GetStringFor("ok", "OK") ?? "OK");
			return;
		}

		var title = _l10N?.GetStringFor("choose_file_to_share", "Please choose a file to share:") ?? "Please choose a file to share:";
		var cancel = _l10N?.GetStringFor("cancel", "Cancel") ?? "Cancel";
		var names = files.Select(Path.GetFileName).ToArray();
		var chosen = await DisplayActionSheet(title, cancel, null, names!);
		// Dismissing the sheet yields null, and tapping cancel yields the localized cancel text;
		// both abort.
		if (chosen == null || chosen == cancel)
			return;

		// Files are matched by name only, so when names collide the first listed file wins, and
		// log files come before .db3 files.
		var path = files.FirstOrDefault(f => Path.GetFileName(f) == chosen);
		if (path == null)
			return;

		await Share.Default.RequestAsync(new ShareFileRequest
		{
			Title = ShareLogsTitle,
			File = new ShareFile(path)
		});
	}

	private List<string> GetShareableFiles()
	{
		var folder = Environment.GetFolderPath(
			Environment.SpecialFolder.MyDocuments);

		var result = new List<string>();

		// The result lists log files from this subfolder first, then .db3 files from the documents
		// root. Each group is ordered newest first, and empty files are skipped.
		var logsDir = Path.Combine(folder, "MetroLogs");
		if (Directory.Exists(logsDir))
		{
			result.AddRange(Directory.GetFiles(logsDir)
						   .Where(f => new FileInfo(f).Length > 0)
						   .OrderByDescending(File.GetLastWriteTime));
		}

		result.AddRange(Directory.GetFiles(folder, "*.db3")
							 .Where(f => new FileInfo(f).Length > 0)
							 .OrderByDescending(File.GetLastWriteTime));
		return result;
	}
}
