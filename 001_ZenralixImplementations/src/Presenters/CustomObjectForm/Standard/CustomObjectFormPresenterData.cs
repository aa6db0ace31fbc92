/*
 * Holds the state of one open custom-object form: the ids of the object, instance, form and view,
 * the parent link (object, instance, field), the form's tabs and items, and two change flags.
 * ToJsData copies the ids and items that scripts need into a new private JsFormParams object,
 * which the related-view operation passes to its access-script check.
 */
using Zenralix.Interfaces.Components.Globals.Wrappers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

public class CustomObjectFormPresenterData : ICustomObjectFormPresenterData
{
  public int ObjectId { get; set; }
  public int InstanceId { get; set; }
  public int FormId { get; set; }
  public int ViewId { get; set; }
  public int ParentCoId { get; set; }
  public int ParentCiId { get; set; }
  public int ParentFieldId { get; set; }
  public IList<CustomObjectFormTab> FormTabs { get; set; } = new List<CustomObjectFormTab>();
  public IList<CustomObjectFormItem> FormItems { get; set; } = new List<CustomObjectFormItem>();
  public StructWrapper<bool> IsAttachmentChanged { get; set; } = new(false);
  public bool Inserted { get; set; }

  /// <summary>
  /// Each call builds a fresh object, and FormItems is copied into a new list at that moment, so
  /// items added afterwards do not appear in an earlier result. FormTabs, IsAttachmentChanged and
  /// Inserted are not carried over. The Cast needs every item to be an IJsFieldData; otherwise
  /// ToList throws InvalidCastException.
  /// </summary>
  public IJsFormParams ToJsData()
  {
    return new JsFormParams
    {
      ObjectId = ObjectId,
      InstanceId = InstanceId,
      ViewId = ViewId,
      FormId = FormId,
      ParentCoId = ParentCoId,
      ParentCiId = ParentCiId,
      ParentFieldId = ParentFieldId,
      FormItems = FormItems.Cast<IJsFieldData>().ToList()
    };
  }

  #region Private classes

  /// <summary>
  /// Plain property bag returned only through the IJsFormParams interface, so callers cannot create
  /// or depend on this type directly.
  /// </summary>
  private class JsFormParams : IJsFormParams
  {
    public int ObjectId { get; set; }
    public int InstanceId { get; set; }
    public int ViewId { get; set; }
    public int FormId { get; set; }
    public int ParentCoId { get; set; }
    public int ParentCiId { get; set; }
    public int ParentFieldId { get; set; }
    public IList<IJsFieldData> FormItems { get; set; }
  }

  #endregion
}
