/*
 * Describes a single reference field, adding the sync view id serialized as sync_view_id.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldReference : ICustomFieldReferenceBase, ICustomFieldReferenceData {
	[DataMember( Name = "sync_view_id" )]
	int RefSyncViewId { get; }
}
