/*
 * Drives a forgot-password screen by validating the entered email, showing a localized wait
 * spinner and asking the user profile controller to reset the password on a background task. The
 * view supplies the callback properties, and each is invoked only if set. Results come back
 * through these callbacks from inside the task, and the page closes only after a successful reset.
 */
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.ForgotPassword;

namespace Zenralix.Implementations.Presenters.ForgotPassword.Standard
{
    public class ForgotPasswordPresenter : IForgotPasswordPresenter
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ForgotPasswordPresenter>();
        private readonly IL10NProvider _l10NProvider;
        private readonly IUserProfileController _userProfileController;
        
        public ForgotPasswordPresenter(IUserProfileController userProfileController,
                                       IL10NProvider l10NProvider)
        {
            _userProfileController = userProfileController;
            _l10NProvider = l10NProvider;
        }

        /// <summary>
        /// These callbacks are wired by the view, and ResetPassword invokes them both on the
        /// calling thread and from inside the started task.
        /// </summary>
        public Action<string> ShowSpinner { get; set; }
        public Action HideSpinner { get; set; }
        public Action<string> ShowMessage { get; set; }
        public Action<string> ShowErrorMessage { get; set; }
        public Action ClosePage { get; set; }
        
        
        public void ResetPassword(string email)
        {
            // Null or empty input is rejected before any spinner is shown, so this path needs no
            // HideSpinner call.
            if (string.IsNullOrEmpty(email))
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("error_empty_email", "Email must be entered to reset password"));
                return;
            }
            
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));

            // Exceptions thrown by ResetPassword are caught inside the task, which hides the
            // spinner and reports an error.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The task is neither awaited nor stored, so ResetPassword returns before this
                    // call completes.
                    var result = _userProfileController.ResetPassword(email);

                    HideSpinner?.Invoke();

                    if (result.Status == Statuses.ResourceAccess.Success)
                    {
                        ShowMessage?.Invoke(_l10NProvider.GetStringFor("success_reset_password", "You will receive an email with instructions about how to reset your password in a few minutes"));
                        ClosePage?.Invoke();
                        return;
                    }
                    
                    // Any non-success status shows the controller's own error text rather than a
                    // localized string, and the page stays open for another try.
                    ShowErrorMessage?.Invoke(result.ErrorMessage);
                }
                catch (Exception)
                {
                    HideSpinner?.Invoke();
                    ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("error_reset_password", "Password could not be reset. Please try again later"));
                }
            });
        }
    }
}
