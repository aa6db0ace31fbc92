/*
 * Carries one NetworkConnectionStatuses value as event data; the constructor sets it and it is
 * read-only afterwards.
 */
using System;

namespace Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event
{
  public class NetworkConnectionStatusesArgs : EventArgs
  {
    public NetworkConnectionStatusesArgs(NetworkConnectionStatuses value)
    {
      Value = value;
    }

    public NetworkConnectionStatuses Value { get; }
  }
}
