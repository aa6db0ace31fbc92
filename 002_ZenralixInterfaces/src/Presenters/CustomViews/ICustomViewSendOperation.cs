/*
 * Sends the record of one grid row with a script environment, through SendRecord or
 * SendRecordSync. Lock and unlock callbacks take two ints, and SendCompleteEvent carries
 * CustomItemsIdsArgs.
 */
using System;

using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomViewSendOperation
	{
		event EventHandler<CustomItemsIdsArgs> SendCompleteEvent;
		Action<int, int> LockRecord { get; set; }
		Action<int, int> UnlockRecord { get; set; }
		Action<string> ShowToast { get; set; }

		void SendRecord(GridViewRow section, IJsEnvironment js);
		void SendRecordSync(GridViewRow section, IJsEnvironment js);
	}
}
