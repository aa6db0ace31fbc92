/*
 * Bean naming the cached instance ids for one custom object view, with key strings used for its
 * fields. InstanceIds is a single string, not a list.
 */
using Zenralix.Interfaces.Components.BaseModels.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;

public class CachingIdsData : IBaseBean {
    public static class Keys {
		public const string CO_ID = "co_id";
		public const string VIEW_ID = "view_id";
		public const string VIEW_MODE = "view_mode";
		public const string INSTANCE_IDS = "instance_ids";
    }

	public int CoId { get; set; }
	
	/// <summary>
	/// Defaults to ICustomView.VIEW_ID_TABLE when no view id is set.
	/// </summary>
	public int ViewId { get; set; } = ICustomView.VIEW_ID_TABLE;
	
	public ViewMode ViewMode { get; set; }
	public string InstanceIds { get; set; }
}
