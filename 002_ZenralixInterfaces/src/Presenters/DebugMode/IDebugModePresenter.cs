/*
 * Requests debug mode. The view supplies a dialog for choosing among DebugModeModelItem entries
 * and two toast callbacks, and results are published through DebugModeData.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Presenters.DebugMode.Beans;
using Zenralix.Interfaces.Presenters.DebugMode.EventsArgs;

namespace Zenralix.Interfaces.Presenters.DebugMode
{
	public interface IDebugModePresenter
	{
		event EventHandler<DebugModeArgs> DebugModeData;

		Action<IList<DebugModeModelItem>> ShowChooseCoMetaDialog { get; set; }
		Action<string> ShowToast { get; set; }
		Action<string> ShowWarningToast { get; set; }

		void RequestDebugMode();
	}
}
