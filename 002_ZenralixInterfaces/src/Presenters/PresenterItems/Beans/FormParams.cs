/*
 * Mutable parameters for opening a form: instance and object ids, the parent instance, object,
 * view and field ids, the form id and an optional list of form items.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public class FormParams
{
    public int CiId { get; set; }
    public int CoId { get; set; }
    public int ParentCiId { get; set; }
    public int ParentCoId { get; set; }
    public int ParentViewId { get; set; }
    public int FormId {  get; set; }
    public int ParentFieldId { get; set; }
    public IList<CustomObjectFormItem>? FormItems { get; set; }
}
