/*
 * Resets a password for an email address, with the view supplying spinner, message, error and
 * page-closing callbacks.
 */
using System;

namespace Zenralix.Interfaces.Presenters.ForgotPassword
{
	public interface IForgotPasswordPresenter
	{
		Action<string> ShowSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<string> ShowMessage { get; set; }
		Action<string> ShowErrorMessage { get; set; }
		Action ClosePage { get; set; }

		void ResetPassword(string email);
	}
}
