/*
 * Request body for running one action on an instance of a co. It also carries the parent instance
 * and field, the view and form in use, dynamic parameters, UI parameters as a string, and who
 * triggered the action. All members are auto-properties that callers set, and only those with
 * DataMember are written out.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class InstanceActionExecution {
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    private const string KeyParentCoId = "parent_co_id";
    private const string KeyParentCiId = "parent_ci_id";
    private const string KeyParentFieldId = "parent_field_id";
    private const string KeyActionId = "action_id";
    private const string KeyViewId = "view_id";
    private const string KeyFormId = "form_id";
    private const string KeyDynamicParams = "dynamic";
    private const string KeyUiParams = "ui_params";
    private const string KeyExecBy = "exec_by";

    [DataMember(Name = KeyCoId)]
    public int CoId { get; set; }

    /// <summary>
    /// CiId is nullable, so the request can carry no instance id at all.
    /// </summary>
    [DataMember(Name = KeyCiId)]
    public int? CiId { get; set; }

    /// <summary>
    /// ParentCoId and ParentCiId are plain ints and read as 0 when not set, while ParentFieldId,
    /// ViewId and FormId can stay null.
    /// </summary>
    [DataMember(Name = KeyParentCoId)]
    public int ParentCoId { get; set; }
    
    [DataMember(Name = KeyParentCiId)]
    public int ParentCiId { get; set; }

    [DataMember(Name = KeyParentFieldId)]
    public int? ParentFieldId { get; set; }

    [DataMember(Name = KeyActionId)]
    public int ActionId { get; set; }

    [DataMember(Name = KeyViewId)]
    public int? ViewId { get; set; }

    [DataMember(Name = KeyFormId)]
    public int? FormId { get; set; }

    [DataMember(Name = KeyDynamicParams)]
    public IList<RequestDynamicParam> DynamicParams { get; set; }

    [DataMember(Name = KeyUiParams)]
    public string UiParams { get; set; }

    /// <summary>
    /// ExecBy nests its own type and parent id and type under exec_by.
    /// </summary>
    [DataMember(Name = KeyExecBy)]
    public ExecBy ExecBy { get; set; }

    /// <summary>
    /// Inserted, RelatedField and ReadDynamicParams carry no DataMember, so they stay on the client
    /// and never reach the server. ReadDynamicParams gives the record's values anew, for the
    /// request to carry them as the action's client script left them.
    /// </summary>
    public bool Inserted { get; set; }
    public IJsFieldData RelatedField { get; set; }
    public System.Func<IList<RequestDynamicParam>> ReadDynamicParams { get; set; }
}
