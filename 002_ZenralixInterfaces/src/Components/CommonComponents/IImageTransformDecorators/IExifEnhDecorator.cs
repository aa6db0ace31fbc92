/*
 * Setters that pass device ids, cell radio values and network measurements into a decorator; the
 * network type uses the connection checker's status enum.
 */
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;

namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

public interface IExifEnhDecorator
{
   void SetDeviceIds(string imei,string imsi,int mnc);

   void SetLocationPropeties(int rssi,int lac,string cellId);

   void SetNetworkPropeties(long pingTime,double networkSpeed,NetworkConnectionStatuses networkType);
}
