/*
 * Validates a password change entered in a view and forwards it to the user-profile controller.
 * The view gets the outcome through the presenter's callback properties. ChangePassword and
 * ChangePasswordUnsignedUser both run one shared chain of checks; each rejection is reported as a
 * localized message through FailChangePassword. Once every check passes, StartChangePassword fires
 * and the controller is called. The controller's ResourceAccessStatusChangeEvent, subscribed in
 * the constructor, later ends the pending state and reports any network error.
 */
using System;
using System.Text.RegularExpressions;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.ChangePassword;
using Zenralix.Interfaces.Presenters.Common.NullActions;

namespace Zenralix.Implementations.Presenters.ChangePassword.Standard
{
    public class ChangePasswordPresenterStandard:IChangePasswordPresenter
    {        
        /// <summary>
        /// The callbacks start as ActionStub.NullAction rather than null, so the presenter can
        /// invoke them without checks before a view assigns its own handlers.
        /// </summary>
        public Action StartChangePassword { get; set; } = ActionStub.NullAction;
        public Action FinishChangePassword { get; set; } = ActionStub.NullAction;
        /// <summary>
        /// Receives a localized message, both for each validation failure and for the controller's
        /// network error.
        /// </summary>
        public Action<string> FailChangePassword { get; set; } = ActionStub.NullAction;   
        /// <summary>
        /// Raised only for a too-short password, right after FailChangePassword.
        /// </summary>
        public Action FailPasswordLength { get; set; } = ActionStub.NullAction;

        private readonly IUserProfileController _userProfileController;
        private readonly IL10NProvider _l10NProvider;
        
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ChangePasswordPresenterStandard>();

        public ChangePasswordPresenterStandard(IUserProfileController userProfileController,
                                               IL10NProvider l10NProvider)
        {
            _userProfileController = userProfileController;
            _l10NProvider = l10NProvider;

            // The controller reports results through this event rather than through return values,
            // so Finish and network failures reach the view from OnResourceAccessStatusChange.
            _userProfileController.ResourceAccessStatusChangeEvent += OnResourceAccessStatusChange;
        }

        public void ChangePassword(string oldPassword, string newPassword, string newPasswordConfirm)
        {
            ChangePasswordLogic(oldPassword, newPassword, newPasswordConfirm);
        }
        
        public void ChangePasswordUnsignedUser(string login, string oldPassword, string newPassword, string newPasswordConfirm)
        {
            // An empty login is rejected before any password check runs.
            if (IsLoginEntered(login))
            {
                ChangePasswordLogic(oldPassword, newPassword, newPasswordConfirm, login);
            }
            else
            {
                FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_login_not_entered", "Login is not entered"));
            }
        }

        private bool IsPasswordRegexOk(string newPassword)
        {
            // The lookaheads require at least 6 characters, a digit, an uppercase letter, a
            // lowercase letter, one of the listed symbols and no whitespace. "Abcdef1!" passes,
            // and "abcdef1!" fails for lack of an uppercase letter.
            return Regex.IsMatch(newPassword, @"(?=^.{6,}$)(?=.*\d)(?=.*[A-Z])(?=.*[a-z])(?!.*\s)(?=.*[!@#$%.():;*?/_]).*$");
        }
        
        private bool IsPasswordTooShort(string newPassword)
        {
            // "Abc1!xy" has 7 characters and is rejected here. Because this check runs before the
            // regex, a password must have at least 8 characters whatever the regex allows.
            return newPassword.Length < 8;
        }

        /// <summary>
        /// The checks run in a fixed order: entered, length, regex, differs from old, matches
        /// confirmation. The first failure reports one message and stops. The default empty login
        /// selects the signed-in path.
        /// </summary>
        private void ChangePasswordLogic(string oldPassword, string newPassword, string newPasswordConfirm, string login = "")
        {
            if (IsPasswordsEntered(oldPassword, newPassword, newPasswordConfirm))
            {
                if (IsPasswordTooShort(newPassword))
                {
                    FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_pass_length_less_six", "Password length can't be less than 8 characters"));
                    FailPasswordLength();
                }
                else
                {
                    if (IsPasswordRegexOk(newPassword))
                    {
                        if (oldPassword != newPassword) 
                        {
                            if (newPassword == newPasswordConfirm)
                            {
                                // Start fires before the controller call; the matching Finish
                                // arrives later through the status event.
                                StartChangePassword();
                                if (login.Length > 0)
                                {
                                    // The unsigned path passes the login and the old password.
                                    _userProfileController.ChangePasswordUnsignedUser(login, oldPassword, newPassword);
                                }
                                else
                                {
                                    // The signed-in path passes only the new password.
                                    _userProfileController.ChangePassword(newPassword);
                                }
                            }
                            else
                            {
                                FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_new_oldconfirm_pass_not_same", "New Password and Password confirmation are not the same"));
                            }
                        }
                        else
                        {
                            FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_new_old_pass_same", "Old Password and new Password should be different"));
                        }
                    }
                    else
                    {
                        FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_pass_regex", "Password have to be combination of numbers, lowercase letters, uppercase letters and punctuation. Allowed symbols 0-9a-zA-Z!@#$%.():;*?/_"));
                    }
                }
            }
            else {
                FailChangePassword(_l10NProvider.GetStringFor("change_password_presenter_fail_change_pass", "All fields must be entered to change password"));
            }
        }

        private bool IsLoginEntered(string login)
        {
            return login.Length > 0;
        }

        private bool IsPasswordsEntered(string oldPassword, string newPassword, string newPasswordConfirm)
        {
            // All three fields must be non-empty; a single empty field fails the whole check.
            return oldPassword.Length > 0 && newPassword.Length > 0 && newPasswordConfirm.Length > 0;
        }
        
        private void OnResourceAccessStatusChange(object? sender, StatusesResourceAccessEventArgs args)
        {
            // Every status ends the pending state. Finish is raised before Fail, so the view
            // ends its pending state before it shows the network error.
            FinishChangePassword();
            if (args.Value != Statuses.ResourceAccess.Ok)
            {
                FailChangePassword(_userProfileController.NetErrorMessage);
            }
        }
    }
}
