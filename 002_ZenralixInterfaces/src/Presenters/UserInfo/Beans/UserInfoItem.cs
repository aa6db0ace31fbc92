/*
 * A header and value pair for user information display.
 */
namespace Zenralix.Interfaces.Presenters.UserInfo.Beans
{
    public class UserInfoItem
    {
        public string Header { get; set; }
        public string Value { get; set; }
    }
}
