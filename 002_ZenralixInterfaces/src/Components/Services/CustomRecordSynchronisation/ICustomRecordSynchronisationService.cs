/*
 * Custom-record sync built on IBaseSynchronisationService. It offers foreground and background
 * runs, each with an IfNeed form, start and stop events carrying a string, and SwitchMode, whose
 * flag selects background.
 */
using System;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;

public interface ICustomRecordSynchronisationService : IBaseSynchronisationService
{
    event EventHandler<StringEventArgs>? StartSynchronisationEvent;
    event EventHandler<StringEventArgs>? StopSynchronisationEvent;
    void SyncCustomRecords();
    void SyncCustomRecordsIfNeed();
    void SyncCustomRecordsInBG();
    void SyncCustomRecordsInBGIfNeed();
    void SwitchMode(bool isBackground);
}
