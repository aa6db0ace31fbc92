namespace Zenralix.Interfaces.Components.Globals.Statuses
{
    /// <summary>
    /// Outcome of a network operation. Names that callers write for the same outcome are aliases
    /// of one value.
    /// </summary>
    public enum NetOperation
    {
        Success,
        NoError = Success,
        OK = Success,
        Ok = Success,
        Successfully = Success,
        SuccessfulUpdate = Success,
        DataReceived = Success,
        Finished = Success,
        Fail,
        Error,
        Offline,
        NotConnectedToNetwork = Offline,
        HttpError,
        ServerError,
        /// <summary>
        /// The session is not valid: the request has to be sent again after a new login.
        /// </summary>
        Unauthorized,
        ConnectionError = Unauthorized,
        /// <summary>
        /// The system or its licence has expired.
        /// </summary>
        Expired,
        SystemHasExpired = Expired,
        NeedAdditionalForce,
        Timeout,
        NotFound,
        NOTFOUND = NotFound,
        ALREADYLOCKED,
        OPNOTAVAIL,
        Unavailable,
        OfflineContentError
    }
}
