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
        ServerSync
    }
}
