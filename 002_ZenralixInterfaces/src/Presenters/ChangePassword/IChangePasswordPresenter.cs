/*
 * Password change presenter. The view sets start, finish and two failure callbacks:
 * FailChangePassword carries a message text, while FailPasswordLength reports a length failure
 * with no text. One method serves the signed-in user and the other takes an explicit login for an
 * unsigned user.
 */
using System;

namespace Zenralix.Interfaces.Presenters.ChangePassword
{
    public interface IChangePasswordPresenter
    {
        Action StartChangePassword { get; set; }
        Action FinishChangePassword { get; set; }
        Action<string> FailChangePassword { get; set; }
        Action FailPasswordLength { get; set; }

        void ChangePassword(string oldPassword, string newPassword, string newPasswordConfirm);
        void ChangePasswordUnsignedUser(string login, string oldPassword, string newPassword, string newPasswordConfirm);
    }
}
