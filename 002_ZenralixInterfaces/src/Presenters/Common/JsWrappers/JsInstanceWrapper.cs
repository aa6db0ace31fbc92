/*
 * Holds the identity of one custom-object instance (object id, instance id, parent ids) and its
 * array of field wrappers for the script environment. Only the constructor, the properties and
 * IsEmpty carry data or logic here, and the identity check in IsEmpty reads only objectId and
 * instanceId.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.Common.JsWrappers;

public class JsInstanceWrapper : IJsInstanceWrapper
{
    /// <summary>
    /// The arguments map by position: coId goes to objectId, ciId to instanceId, parentCoId to
    /// parentObjectId and parentCiId to parentInstanceId. parentFieldId and viewId are not set here
    /// and stay 0 until assigned.
    /// </summary>
    public JsInstanceWrapper(int coId, int ciId, int parentCoId, int parentCiId, IJsFieldData?[]? fieldWrappers)
    {
        objectId = coId;
        instanceId = ciId;
        parentObjectId = parentCoId;
        parentInstanceId = parentCiId;
        fields = fieldWrappers;
    }

    public int instanceId { get; set; }
    public int objectId { get; set; }
    public int parentObjectId { get; set; }
    public int parentFieldId { get; set; }
    public int parentInstanceId { get; set; }
    public int viewId { get; set; }
    /// <summary>
    /// May be null, and the array may hold null entries, matching the constructor argument.
    /// </summary>
    public IJsFieldData?[]? fields { get; set; }
    public string getModelAliasName()
    {
        throw new System.NotImplementedException();
    }

    public object? getValueByField(string alias)
    {
        throw new System.NotImplementedException();
    }

    public object? getVisibleValueByField(string alias)
    {
        throw new System.NotImplementedException();
    }

    public void setValueToField(string alias, object? val)
    {
        throw new System.NotImplementedException();
    }

    public object? getOldValueByField(string alias)
    {
        throw new System.NotImplementedException();
    }

    public bool submit()
    {
        throw new System.NotImplementedException();
    }

    public void save()
    {
        throw new System.NotImplementedException();
    }

    public bool saveLocally(bool onlyIfValid)
    {
        throw new System.NotImplementedException();
    }

    public bool saveLocally()
    {
        throw new System.NotImplementedException();
    }

    public object? getErrors()
    {
        throw new System.NotImplementedException();
    }

    public object? CheckFields()
    {
        throw new System.NotImplementedException();
    }

    public bool isValid()
    {
        throw new System.NotImplementedException();
    }

    public string[]? getAttachmentsByField(string alias)
    {
        throw new System.NotImplementedException();
    }

    public bool validateFields()
    {
        throw new System.NotImplementedException();
    }

    public bool isChanged()
    {
        throw new System.NotImplementedException();
    }

    public bool isChanged(string alias)
    {
        throw new System.NotImplementedException();
    }

    public bool isPersisted()
    {
        throw new System.NotImplementedException();
    }

    public object? getReference(string refFieldAlias, string refInstanceFieldAlias)
    {
        throw new System.NotImplementedException();
    }

    public object? getAttributes()
    {
        throw new System.NotImplementedException();
    }

    public IJsFieldWrapper? getFieldByAlias(string alias)
    {
        throw new System.NotImplementedException();
    }

    public IJsInstanceWrapper This()
    {
        throw new System.NotImplementedException();
    }

    public IJsInstanceWrapper update(ExpandoObject param)
    {
        throw new System.NotImplementedException();
    }

    public void destroy()
    {
        throw new System.NotImplementedException();
    }

    public void delete()
    {
        throw new System.NotImplementedException();
    }

    public void remove()
    {
        throw new System.NotImplementedException();
    }

    public IJsInstanceWrapper[]? getAttachments()
    {
        throw new System.NotImplementedException();
    }

    public IJsInstanceWrapper build()
    {
        throw new System.NotImplementedException();
    }

    public void addAttachments(IJsInstanceWrapper attachment)
    {
        throw new System.NotImplementedException();
    }

    public void addAttachments(IJsInstanceWrapper[] attachments)
    {
        throw new System.NotImplementedException();
    }

    public void linkAttachments(IJsInstanceWrapper attachment)
    {
        throw new System.NotImplementedException();
    }

    public void linkAttachments(IJsInstanceWrapper[] attachments)
    {
        throw new System.NotImplementedException();
    }

    public bool validate()
    {
        throw new System.NotImplementedException();
    }

    public object?[]? getValuesByRTL(string rtlFieldAlias, string fieldAlias)
    {
        throw new System.NotImplementedException();
    }

    public void AddErrors(IList<string> errorMsgList)
    {
        throw new System.NotImplementedException();
    }

    public string getFieldName(string alias, string locale)
    {
        throw new System.NotImplementedException();
    }

    public string getFieldName(string alias)
    {
        throw new System.NotImplementedException();
    }

    public string getFieldNameById(int id, string locale)
    {
        throw new System.NotImplementedException();
    }

    public string getFieldNameById(int id)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// An instance is empty when either id still has its default of 0. For example, objectId 5 with
    /// instanceId 0 gives true. Parent ids and fields play no part in this check.
    /// </summary>
    public bool IsEmpty()
    {
        return instanceId == default || objectId == default;
    }
}
