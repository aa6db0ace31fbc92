using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json.Linq;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.ViewModels;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The calendar page's view model as the container joins it, against stubs/Server and the sample's
/// calendar view 1202 of the work orders (appearance 1203: starts at the due date, closed ones grey):
/// open orders 2002 (18 March 2025), 2001 (20 March) and 2004 (1 April).
/// </summary>
[Collection(DeviceCollection.Name)]
public class CalendarJobsTests : IDisposable
{
    private const int WorkOrders = 102;
    private const int CalendarView = 1202;
    private static readonly DateTime Week = new(2025, 3, 17);
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();
    private readonly BlockingCollection<OpenFormMessage> _openedForms = new();
    private readonly CalendarViewModel _calendar;

    public CalendarJobsTests()
    {
        // MauiProgram.Container is static, so each test points it at its own host's container
        // before building the view model.
        MauiProgram.Container = _app.Container;
        // Opened forms are collected so a test can wait for one with a timeout; the messenger is
        // process-wide and is unregistered in Dispose.
        WeakReferenceMessenger.Default.Register<OpenFormMessage>(this, (_, message) => _openedForms.Add(message));
        _calendar = new CalendarViewModel(WorkOrders, CalendarView, new AcceptingPicker());
    }

    public void Dispose()
    {
        _calendar.ResetPresenters();
        // Without this, forms opened in later tests could still land in this instance's
        // collection.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        _app.Dispose();
    }

    [Fact]
    public void CalendarShowsTheWeeksItemsWithTheLegendOpensAnItemAndCreatesOneOnAFreeSlot()
    {
        _app.LoginAndSyncMetadata();

        var events = Show(Week);
        // 7 days is the week mode, checked below as (7, "Week").
        _calendar.ChangeMode(7);

        // Sorted by start date so the expected order does not depend on the order the items arrive
        // in.
        Assert.Equal([("Fix loading dock door", "#FF9800"), ("Replace air filters", "#2196F3"), ("Paint shop front", "#2196F3")],
            events.OrderBy(e => e.StartDate).Select(e => (e.Title, e.BackgroundColor)));
        Assert.Equal("Due dates", OnMain(() => _calendar.NavigationTitle));
        Assert.True(OnMain(() => _calendar.IsLegendIconVisible));
        Assert.Equal([("Default", "#2196F3"), ("In progress", "#FF9800")], _calendar.LegendGroups.Single().Items.Select(i => (i.Name, i.Color)));

        // A tap on an item in the week shows its day; in the day it opens the item's form.
        Assert.Equal((7, "Week"), (_calendar.NumOfDays, _calendar.CurrentModeText));
        var order = events.Single(e => e.Title == "Fix loading dock door");
        _calendar.HandleEventSelected(order);
        // The tap moved to the one-day mode on 18 March, the due date of 2002.
        Assert.Equal((1, new DateTime(2025, 3, 18)), (_calendar.NumOfDays, _calendar.InitDate));
        _calendar.HandleEventSelected(order);
        Assert.True(_openedForms.TryTake(out var opened, Timeout), "the item's form was not opened");
        Assert.Equal((WorkOrders, 2002, CalendarView), (opened.CoId, opened.CiId, opened.ViewId));

        // AcceptingPicker takes the offered value, so the new item's due date stays the tapped
        // slot: 19 March, 10:00.
        _calendar.HandleTapFreeSpace(new DateTime(2025, 3, 19, 10, 0, 0));
        Assert.True(_openedForms.TryTake(out var created, Timeout), "no new item was opened");
        Assert.Equal(WorkOrders, created.CoId);
        var record = _app.Get<ICustomInstanceController>().GetInstanceBy(WorkOrders, created.CiId);
        // StartsWith checks only the date, hour and minute of the stored value.
        Assert.StartsWith("2025-03-19 10:00", record.DynamicParams.Single(p => p.Alias == "due_date").Value);
    }

    [Fact]
    public void OverlappingItemsAreAllShown()
    {
        // Edited before login and sync, so the app gets 2001 on 18 March at midnight, the same
        // start as 2002.
        EditServerRecord(2001, "due_date", "2025-03-18 00:00:00 +00:00");
        _app.LoginAndSyncMetadata();

        var events = Show(Week);

        var sameHour = events.Where(e => e.StartDate == new DateTime(2025, 3, 18)).ToList();
        Assert.Equal(["Fix loading dock door", "Replace air filters"], sameHour.Select(e => e.Title).Order());
        // Each lasts one hour, 00:00 to 01:00.
        Assert.All(sameHour, e => Assert.Equal(new DateTime(2025, 3, 18, 1, 0, 0), e.EndDate));
        // Two distinct source ids: the overlapping items stay separate rather than merged.
        Assert.Equal(2, sameHour.Select(e => ((CalendarEvent)e.Source).Id).Distinct().Count());
    }

    /// <summary>
    /// Opens the calendar on the week of the date and waits for its items.
    /// </summary>
    private IList<WeekViewEvent> Show(DateTime date)
    {
        var shown = new TaskCompletionSource<IList<WeekViewEvent>>();
        // Subscribed before the presenters start, so the first EventsSource change is not missed;
        // TrySetResult keeps that first list and ignores later changes.
        _calendar.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(CalendarViewModel.EventsSource))
                shown.TrySetResult(_calendar.EventsSource.ToList());
        };
        _calendar.InitializePresenters();
        _calendar.OnDateSelected(date);
        // Fails rather than hangs if no items come within the timeout.
        Assert.True(shown.Task.Wait(Timeout), "the calendar showed no items");
        return shown.Task.Result;
    }

    private static T OnMain<T>(Func<T> read) => MainThread.InvokeOnMainThreadAsync(read).GetAwaiter().GetResult();

    private void EditServerFile(string relativePath, Action<JToken> edit)
    {
        var file = Path.Combine(_app.ServerData, relativePath);
        var json = JToken.Parse(File.ReadAllText(file));
        edit(json);
        File.WriteAllText(file, json.ToString());
    }

    private void EditServerRecord(int id, string alias, string value) => EditServerFile($"records/{WorkOrders}.json", store =>
        store["records"]!.Single(r => r.Value<int>("id") == id)["dynamic"]!.Single(p => p.Value<string>("alias") == alias)["value"] = value);

    /// <summary>
    /// The user takes the date or time the calendar offers.
    /// </summary>
    private sealed class AcceptingPicker : IDateTimePickerService
    {
        public Task<DateTime?> ShowDatePickerAsync(string title, DateTime initialDate) => Task.FromResult<DateTime?>(initialDate);

        public Task<DateTime?> ShowTimePickerAsync(string title, DateTime initialDateTime) => Task.FromResult<DateTime?>(initialDateTime);
    }
}
