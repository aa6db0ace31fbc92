// Stand-in for Android.Telephony.TelephonyManager on a device without a SIM card: no subscriber
// and no network operator.
namespace Android.Telephony
{
    public class TelephonyManager
    {
        public string SubscriberId => null;

        public string NetworkOperator => string.Empty;
    }
}
