/*
 * Helper members of the standard custom-instance controller for find replies, predefined field
 * values and attachment cleanup. BuildWhereCondition turns search parameters into a JSON-style
 * filter object. FinishedOperationRequestFind handles the reply to a find request: it records the
 * network status and takes the CoId from the pending request stored under the reply id. It then
 * saves the returned instances locally as synced and reads them back through
 * GetSpecifiedInstances. SetPredefinedField and GetPredefinedValue fill system fields such as
 * coordinates, timestamps and user ids from the location, server-time and user-profile providers.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;

using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Network.Reply;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;

public partial class CustomInstanceControllerStandard
    : ICustomInstanceControllerCrUDExt, ISubmittedCustomInstancesManager
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceControllerStandard>();

    /// <summary>
    /// Each non-null entry becomes a key mapped to an array of quoted strings, so {a: 5, b: [x, y]}
    /// yields {"a":["5"],"b":["x","y"]}, and a map with no usable entries yields {}.
    /// </summary>
    private string BuildWhereCondition(IDictionary<string, object> searchParams)
    {
        string res = string.Empty;
        foreach (string key in searchParams.Keys)
        {
            if (!searchParams.TryGetValue(key, out object? val))
            {
                continue;
            }

            if (val == null)
            {
                continue;
            }

            res += $"\"{key}\":[";
            if (val is object[])
            {
                // Array elements are joined with "," between surrounding quotes, so each element
                // appears in its string form.
                res += $"\"{String.Join("\",\"", (object[])val)}\"";
            }
            else
            {
                res += $"\"{val}\"";
            }

            res += "],";
        }

        // The trailing comma left by the last entry is dropped before the text is wrapped in
        // braces.
        return res.Length > 0 ? "{" + res.Remove(res.Length - 1, 1) + "}" : "{}";
    }

    private IList<CustomInstance> FinishedOperationRequestFind(IReply reply)
    {
        // The status is stored in the shared field even when the reply failed, so later reads see
        // the outcome of this request.
        _statusesNetOperation = reply.Status;
        if (_statusesNetOperation == NetOperation.Ok)
        {
            var instanceStandards = reply.GetParsData<List<CustomInstanceStandard>>()
                               ?? new List<CustomInstanceStandard>();
            if (instanceStandards.Count == 0)
            {
                return new List<CustomInstance>();
            }

            // If no FindInstances request was stored under this reply id, CoId falls back to -1.
            _replyParams.TryRemove(reply.Id, out object? request);
            int coId = (request as FindInstances)?.CoId ?? -1;

            SaveSyncInstancesFlag();
            SetLocalInstances(coId, instanceStandards.Cast<CustomInstance>().ToList(), CustomInstanceStatuses.Sync);

            // The result is the set of instances read back for the received ids, not the parsed
            // objects themselves.
            return GetSpecifiedInstances(instanceStandards.Select(x => x.CiId).ToList(), coId);
        }

        return new List<CustomInstance>();
    }

    private bool IsInstanceNew(CustomInstance instance)
    {
        // A CoEngine value above 1 counts as online. Online instances are new until Inserted is
        // set, and offline ones are new while they carry a negative temporary Id.
        var isPlatformOnline = GetCoEngine() > 1;
        return (isPlatformOnline && !instance.Inserted) || (!isPlatformOnline && instance.Id < 0);
    }

    private void SetPredefinedField(CustomInstanceStandard instance,
                                    IList<ICustomField> fields,
                                    string alias)
    {
        var field = fields.FirstOrDefault(x => x.Alias.Equals(alias));
        if (field == null)
        {
            return;
        }

        var predefinedField = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);

        // An existing non-empty value is kept unless the alias is listed in KeysUpdatingFields, so
        // fields not listed there are written only once.
        if (predefinedField != null && !string.IsNullOrEmpty(predefinedField.Value) && !KeysUpdatingFields.Contains(alias))
        {
            return;
        }

        if (predefinedField != null)
        {
            instance.DynamicParams.Remove(predefinedField);
        }

        // The replacement is appended, so the param moves to the end of DynamicParams.
        instance.DynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, GetPredefinedValue(field.Alias)));
    }

    private string GetPredefinedValue(string alias)
    {
        switch (alias)
        {
            case "p_lat":
                return _locationProvider.GetActualLocationPoint().Latitude.ToDoubleString();
            case "p_lon":
                return _locationProvider.GetActualLocationPoint().Longitude.ToDoubleString();
            case "created_at":
            case "updated_at":
                return _serverTimeProvider.CurrentTime.ToUniversalTime().ToZenralixFormatString();
            case "created_by":
            case "updated_by":
                return $"{_userProfileController.UserProfile.Id}";
            default:
                // Aliases without a provider get an empty value.
                return String.Empty;
        }
    }

    private static string GetFieldAliasById(int id, IList<ICustomField>? fields)
    {
        // A null field list or an unknown id yields an empty alias.
        return fields?.FirstOrDefault(x => x.Id == id)?.Alias ?? String.Empty;
    }

    internal static string GetDefaultValueJson(CustomDynamicParam? dynParam)
    {
        // Only the CoId and Id of the default value are serialized, and a missing param or default
        // gives an empty string.
        return dynParam?.DefaultValue == null ? string.Empty : JsonConvert.SerializeObject(new GlobalReferenceValue(dynParam.DefaultValue.CoId, dynParam.DefaultValue.Id));
    }

    private void RemoveNeedSyncCreateAttachment(CustomInstance instance, int tempId)
    {
        // Matches the first attachment that carries the temporary id and has status Update or
        // CreateSync.
        var attachmentToRemove = instance?.Attachments?.FirstOrDefault(x => (x.Status == CustomAttachmentStatuses.Update
                                                                             || x.Status == CustomAttachmentStatuses.CreateSync)
                                                                            && Equals(x.Id, tempId));
        if (attachmentToRemove != null)
        {
            instance.Attachments.Remove(attachmentToRemove);
        }

        // The instance is saved locally whether or not an attachment was removed.
        _model.CreateOrUpdateLocalInstance(instance);
    }
}
