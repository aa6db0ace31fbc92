namespace Zenralix.Interfaces.Presenters.TabBar.Beans
{
    /// <summary>
    /// Stored as byte; Unknown is 0, the default value.
    /// </summary>
    public enum TabBarSectionItemType : byte
    {
        Unknown,

        Connection,
        Co,

        Settings,

        EditTabBar,
        TxManager,
        Logout,

        Scheduler,
        More,
        LastSync,
        
        Info,
        
        NotificationPanel,
        DebugMode,
        ServerSync,

        // Older spellings used by the tab bar presenter.
        CustomObject = Co,
        Setting = Settings,
        Notifications = NotificationPanel,
        /// <summary>
        /// The connection status entry (ONLINE / BAD INTERNET / OFFLINE).
        /// </summary>
        Online = Connection,
        /// <summary>
        /// The "Last sync" entry with the metadata sync time; distinct from ServerSync.
        /// </summary>
        MetadataSync = LastSync
    }
}
