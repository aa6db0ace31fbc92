/*
 * RequestUserInfo starts a request; the data arrives through the UserInfoData event.
 */
using System;
using Zenralix.Interfaces.Presenters.UserInfo.EventsArgs;

namespace Zenralix.Interfaces.Presenters.UserInfo
{
    public interface IUserInfoPresenter
    {
        event EventHandler<UserInfoArgs> UserInfoData;

        void RequestUserInfo();
    }
}
