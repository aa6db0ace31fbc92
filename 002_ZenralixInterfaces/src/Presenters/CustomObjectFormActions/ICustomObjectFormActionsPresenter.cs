/*
 * Classifies a form action by its alias string as attachments, update, delete or create.
 * CompleteCustomObjectFormActionsDataEvent delivers action items as CustomActionPresenterItemArgs.
 */
using System;

using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;

namespace Zenralix.Interfaces.Presenters.CustomObjectFormActions
{
	public interface ICustomObjectFormActionsPresenter
	{
		event EventHandler<CustomActionPresenterItemArgs> CompleteCustomObjectFormActionsDataEvent;

		bool IsCustomObjectFormActionAttachments(string actionItemAlias);
		bool IsCustomObjectFormActionUpdate(string actionItemAlias);
		bool IsCustomObjectFormActionDelete(string actionItemAlias);
		bool IsCustomObjectFormActionCreate(string actionItemAlias);
	}
}
