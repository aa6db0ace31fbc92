namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

/// <summary>
/// Where a custom action appears; Description texts hold the snake case names used for each
/// placement.
/// </summary>
public enum CustomActionType: byte
{
   /// <summary>
   /// Zero is Unknown with an empty name, the value for unset input.
   /// </summary>
   [System.ComponentModel.Description("")] Unknown = 0,

   [System.ComponentModel.Description("form_context_menu")]
   FormContextMenu = 1,

   [System.ComponentModel.Description("form_button")] FormButton = 2,

   [System.ComponentModel.Description("view_context_menu")]
   ViewContextMenu = 3,

   [System.ComponentModel.Description("view_button")]
   ViewButton = 4,

   [System.ComponentModel.Description("field_related")]
   FieldRelated = 5,

   [System.ComponentModel.Description("map_button")]
   MapButton = 6,

   [System.ComponentModel.Description("map_popup")]
   MapPopup = 7,

   [System.ComponentModel.Description("list_choice")]
   ListChoice = 8,

   [System.ComponentModel.Description("map_item")]
   MapItem = 9,

   [System.ComponentModel.Description("map_item_context")]
   MapItemContext = 10,
}
