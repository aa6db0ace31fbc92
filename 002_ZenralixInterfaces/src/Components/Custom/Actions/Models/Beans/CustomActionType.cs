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

   // Spellings of the placements used by older callers. Each alias repeats its target's
   // Description, so the text of a value is the same whichever name the value prints as.

   /// <summary>
   /// Form actions (the form presenter's action list next to the built-in create/update/delete).
   /// </summary>
   [System.ComponentModel.Description("form_button")] System = FormButton,

   /// <summary>
   /// Actions bound to one form field (matched by Options.FieldRelated).
   /// </summary>
   [System.ComponentModel.Description("field_related")] FieldAction = FieldRelated,

   /// <summary>
   /// Actions listed for a whole view (the view presenter's action bar, the calendar's actions).
   /// </summary>
   [System.ComponentModel.Description("view_button")] CoView = ViewButton,

   [System.ComponentModel.Description("view_button")] Common = ViewButton,

   /// <summary>
   /// Actions on one record of a view; those with ClientHotButton appear in the record's hot bar.
   /// </summary>
   [System.ComponentModel.Description("view_context_menu")] CoRecord = ViewContextMenu,

   [System.ComponentModel.Description("view_context_menu")] HotBar = ViewContextMenu,

   /// <summary>
   /// Actions of a map view (no built-in create item, UI type "map").
   /// </summary>
   [System.ComponentModel.Description("map_button")] MapView = MapButton,

   /// <summary>
   /// Tap on a map feature: the first valid action runs directly.
   /// </summary>
   [System.ComponentModel.Description("map_item")] MapClickResolved = MapItem,

   [System.ComponentModel.Description("map_item")] OnTapFeature = MapItem,

   /// <summary>
   /// Long press on a map feature: the valid actions are offered in a popup.
   /// </summary>
   [System.ComponentModel.Description("map_item_context")] MapLongPressed = MapItemContext,

   [System.ComponentModel.Description("map_item_context")] OnLongTapFeature = MapItemContext,
}
