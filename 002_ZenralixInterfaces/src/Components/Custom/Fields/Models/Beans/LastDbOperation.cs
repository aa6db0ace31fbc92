using System.ComponentModel;

// ReSharper disable InconsistentNaming

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Values are single bits, so they can be combined as flags. For example, Create | Update gives
/// 0x03; Init is 0 and cannot be detected by a bit test.
/// </summary>
public enum LastDbOperation : byte {
	[Description("Init")] Init = 0x00,
	[Description("Create")] Create = 0x01,
	[Description("Update")] Update = 0x02,
	[Description("Delete")] Delete = 0x04,
	[Description("MassCreate")] MassCreate = 0x08,
	[Description("MassUpdate")] MassUpdate = 0x10,
	[Description("MassDelete")] MassDelete = 0x20,

	// Other spellings from callers of other versions; stored as the byte value in __last_db_op.
	[Description("Init")] EnumEmpty = Init,
	[Description("Create")] Insert = Create,
	[Description("Create")] EnumInserted = Create,
	[Description("Update")] EnumUpdated = Update,
	[Description("Delete")] EnumDeleted = Delete,
}
