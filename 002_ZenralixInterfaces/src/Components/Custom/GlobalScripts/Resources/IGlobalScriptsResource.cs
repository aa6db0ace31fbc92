/*
 * Gives the global script items and syncs them, reporting the sync outcome as a
 * ResourceOperationResult. It also handles controller events as an IControllerEventHandler.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;

public interface IGlobalScriptsResource : IControllerEventHandler {
	IList<GlobalScriptsItem> GetGlobalScripts();
	
	ResourceOperationResult SyncGlobalScripts();
}
