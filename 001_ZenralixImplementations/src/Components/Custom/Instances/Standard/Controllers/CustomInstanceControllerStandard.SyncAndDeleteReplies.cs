/*
 * Handles server replies that sync or delete custom instances, and builds the default field values
 * for an instance. Each reply handler copies the reply status into the shared
 * _statusesNetOperation field and reads the parsed body. It then takes the request parameters that
 * were stored in _replyParams under the reply id and uses them to recover the coId. Finally it
 * writes records with Sync status through SetLocalInstances, or deletes them through _model. The
 * V2 handlers wrap their output in ResourceOperationResult and mark the instance view unreliable
 * when the server reports more records than it sent. ConstructDynParams turns each field's default
 * value script into a string, either directly from a literal or by running it in a JavaScript
 * environment.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers.JsEnvironments;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers
{
    public partial class CustomInstanceControllerStandard :
        ICustomInstanceControllerCrUDExt,
        ISubmittedCustomInstancesManager
    {
        #region Methods

        // -------------------------------------------------
        private int ProcessingOfResponseSyncV2(IReply reply)
        {
            // Any exception here is logged, including one from decompression or deserialisation.
            // An empty list is then processed, so the pending reply params are still removed and
            // the sync flag is still saved.
            try
            {
                // Try to get parsed data first
                List<ShowCustomInstancesV2Response> responseArray = reply.GetParsData<List<ShowCustomInstancesV2Response>>();

                // If no parsed data or empty result, check if we need to handle compression
                if (responseArray == null || responseArray.Count == 0)
                {
                    // This is reached only when parsing gave null or no items. The raw body may
                    // then be Base64 text holding a GZip block that the parser could not read.
                    string rawResponse = reply.GetRawData();

                    // Check if this looks like a Base64 encoded GZip response
                    if (!string.IsNullOrEmpty(rawResponse) && IsCompressedResponse(rawResponse))
                    {
                        Logger.Debug("Detected compressed response, trying manual GZip decompression");
                        // If decoding fails, TryUngzipResponse logs the error and hands back the
                        // original text, so the deserialiser then receives the undecoded string.
                        string decompressedResponse = TryUngzipResponse(rawResponse);
                        responseArray = JsonConvert.DeserializeObject<List<ShowCustomInstancesV2Response>>(decompressedResponse);
                    }

                    // If still no valid data, initialize to empty list
                    responseArray = responseArray ?? new List<ShowCustomInstancesV2Response>();
                }

                // Process the response (either raw or decompressed)
                ProcessV2ResponseArray(responseArray, reply);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error processing V2 response: {ex.Message} {ex.StackTrace}");
                // Create empty list to avoid null reference
                ProcessV2ResponseArray(new List<ShowCustomInstancesV2Response>(), reply);
            }

            // The result is -1 on every path, whether or not any records were stored.
            return -1;
        }

        /// <summary>
        /// Each response entry carries its own CoId, so the records are stored per entry rather
        /// than under a coId taken from the reply params. Entries with no records or no CoId are
        /// skipped.
        /// </summary>
        private void ProcessV2ResponseArray(List<ShowCustomInstancesV2Response> responseArray, IReply reply)
        {
            object replyParams;
            // The entry is removed so the request params for this reply do not stay in the shared
            // map once the reply is handled.
            _replyParams.TryRemove(reply.Id, out replyParams);

            // The sync flag is saved even when the list is empty, as happens after an error in
            // ProcessingOfResponseSyncV2.
            SaveSyncInstancesFlag();

            foreach (ShowCustomInstancesV2Response jResponse in responseArray)
            {
                if (jResponse.Records != null && jResponse.Records.Count > 0)
                {
                    if (jResponse.CoId.HasValue)
                    {
                        SetLocalInstances(jResponse.CoId.Value, jResponse.Records, CustomInstanceStatuses.Sync);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a response string is compressed (Base64 encoded GZip)
        /// </summary>
        private bool IsCompressedResponse(string response)
        {
            // Null or empty text is never treated as compressed.
            if (string.IsNullOrEmpty(response))
                return false;

            // Check if it's JSON (should start with '[' or '{')
            string trimmed = response.Trim();
            // Text that starts with [ or { after trimming is taken as JSON and is never decoded as
            // Base64.
            if (trimmed.StartsWith("[") || trimmed.StartsWith("{"))
                return false;

            // Try to detect if it's Base64 + GZip
            try
            {
                // The untrimmed string is decoded here; only the JSON check above uses the trimmed
                // copy.
                byte[] bytes = Convert.FromBase64String(response);
                // The length test needs at least three bytes, while IsGZipped itself needs only
                // two.
                return bytes.Length > 2 && IsGZipped(bytes);
            }
            catch
            {
                // Invalid Base64 raises an exception, and any exception here means the text is
                // reported as not compressed.
                return false; // Not Base64, not compressed
            }
        }

        /// <summary>
        /// Decodes a Base64 response and expands it when it is GZip compressed.
        /// It is used when the client has not correctly decompressed the HTTP response body.
        /// </summary>
        /// <param name="compressedString">A Base64 encoded GZip block.</param>
        /// <returns>An expanded string</returns>
        private string TryUngzipResponse(string compressedString)
        {
            // There are three outcomes. JSON text is returned unchanged, Base64 without a GZip
            // header is decoded as UTF-8, and GZip data is expanded and decoded as UTF-8. Any
            // failure returns the input unchanged.
            try
            {
                // Handle plain JSON response
                string trimmed = compressedString.Trim();
                if (trimmed.StartsWith("[") || trimmed.StartsWith("{"))
                {
                    Logger.Debug("Response appears to be plain JSON, no decompression needed");
                    return compressedString;
                }

                // Decode from Base64 and check content
                byte[] data = Convert.FromBase64String(compressedString);
                
                if (!IsGZipped(data))
                {
                    Logger.Debug("Response is not GZIP compressed, returning as UTF-8 string");
                    return System.Text.Encoding.UTF8.GetString(data);
                }

                // Decompress GZIP
                byte[] decompressedData = DecompressGZip(data);
                return System.Text.Encoding.UTF8.GetString(decompressedData);
            }
            catch (Exception e)
            {
                Logger.Error($"Error ungzipping response: {e.Message} {e.StackTrace}");
                return compressedString;
            }
        }

        /// <summary>
        /// Check if data is GZip compressed by examining the magic bytes
        /// </summary>
        private bool IsGZipped(byte[] bytes)
        {
            // 0x1F 0x8B are the two identification bytes that open every GZip stream. An array
            // shorter than two bytes gives false.
            return bytes.Length >= 2 && bytes[0] == 0x1F && bytes[1] == 0x8B;
        }

        /// <summary>
        /// Decompress GZip data manually to handle cases where HTTP client doesn't auto-decompress
        /// </summary>
        private byte[] DecompressGZip(byte[] input)
        {
            // The GZip stream reads from the input stream, and CopyTo drains it into the output
            // stream until the end. ToArray is called before the usings dispose the streams.
            using (var inputStream = new MemoryStream(input))
            using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
            using (var outputStream = new MemoryStream())
            {
                gzipStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }    

        /// <summary>
        /// Builds one param for each field that has a default value script. A field without a
        /// script gets a param only when it is the id field, or when it is p_lat or p_lon while
        /// coEngine is above 1 and saveToDb is set. Null fields give an empty list. For example, an
        /// Integer field with script "42" gives the value "42", and a String field with "'abc'"
        /// gives "abc".
        /// </summary>
        private IList<CustomDynamicParam> ConstructDynParams(int ciId, int coId, bool saveToDb)
        {
            var fields = _customFieldController.GetCustomFields(coId);

            if (fields == null)
                return new List<CustomDynamicParam>();

            List<CustomDynamicParam> result = new List<CustomDynamicParam>();

            // A single JavaScript environment is reused for every script run during this call.
            var js = new JsEnvironmentStandard();
            var coEngine = GetCoEngine();

            foreach (var field in fields)
            {
                string parsedValueForCurrentField;

                // A script of two single quotes, an empty string literal, is handled the same as
                // having no script at all.
                if (string.IsNullOrEmpty(field.DefaultValueScript) ||
                    field.DefaultValueScript.Equals("''"))
                {
                    // so now if dvs is not set and currentStep > 1, for each field
                    // (with an exceptions for p_lat/p_lon) set the value to what's in the row
                    if (coEngine > 1 && saveToDb)
                    {
                        // For p_lat or p_lon the current location is used, and continue skips the
                        // id check below. Only one branch of the conditional runs, so the location
                        // provider is queried once per field.
                        if (Equals(field.Alias, "p_lat") || Equals(field.Alias, "p_lon"))
                        {
                            var value = Equals(field.Alias, "p_lat")
                                ? _locationProvider.GetActualLocationPoint().Latitude
                                : _locationProvider.GetActualLocationPoint().Longitude;

                            result.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                                value.ToDoubleString()));
                            continue;
                        }
                    }

                    // The id field receives ciId as text. Other fields without a script, including
                    // p_lat and p_lon when the condition above fails, add no param.
                    if (field.Alias.Equals("id"))
                    {
                        result.Add(new CustomDynamicParamStandard(field.Alias, field.Id, value: $"{ciId}"));
                    }
                }
                else
                {
                    // An exception in any typed branch falls through to the catch, which runs the
                    // script and formats the result with the en-GB culture. An exception thrown
                    // inside the catch leaves ConstructDynParams.
                    try
                    {
                        switch (field.FieldType)
                        {
                            case CustomFieldType.DateTime:

                                // Text made only of date and time symbols is converted directly.
                                // Otherwise the script's result is used as a DateTime when it is
                                // one, or else its string form is parsed as a date.
                                if (field.DefaultValueScript.IsDateTimeSymbolsOnly())
                                {
                                    parsedValueForCurrentField =
                                        field.DefaultValueScript
                                            .ToDateTime()
                                            .ToZenralixFormatString();
                                }
                                else
                                {
                                    object dtRes = ExecuteScript(js, field.DefaultValueScript);
                                    parsedValueForCurrentField = (dtRes is DateTime dt)
                                        ? dt.ToZenralixFormatString()
                                        : Convert.ToString(dtRes).ToDateTime().ToZenralixFormatString();
                                }
                                
                                break;

                            case CustomFieldType.Boolean:

                                // Convert.ToBoolean accepts only true or false text, in any letter
                                // case. For a script such as 1 == 1 it throws FormatException, the
                                // catch runs the script, JavaScript gives true, and the stored
                                // value becomes "True".
                                parsedValueForCurrentField =
                                    Convert.ToBoolean(field.DefaultValueScript) ? "true" : "false";
                                
                                break;

                            case CustomFieldType.Double:

                                // Digit-only text is parsed directly. Otherwise the script's
                                // result is turned into text and parsed. A null script result
                                // throws here and lands in the catch.
                                parsedValueForCurrentField = field.DefaultValueScript.IsDigitsOnly()
                                    ? field.DefaultValueScript.ToDouble().ToDoubleString()
                                    : ExecuteScript(js, field.DefaultValueScript).ToString().ToDouble().ToDoubleString();
                                
                                break;

                            case CustomFieldType.Integer:

                                // Convert.ToInt32 rounds a fractional script result to the nearest
                                // even integer, so 2.5 becomes 2 and 3.5 becomes 4.
                                parsedValueForCurrentField = field.DefaultValueScript.IsDigitsOnly()
                                    ? field.DefaultValueScript.ToNumeric().ToString()
                                    : Convert.ToInt32(ExecuteScript(js, field.DefaultValueScript)).ToString();
                                
                                break;

                            case CustomFieldType.String:

                                // String defaults are taken as literal text and never run as
                                // scripts. Every leading and trailing single quote is stripped, so
                                // "'abc'" becomes "abc".
                                parsedValueForCurrentField = field.DefaultValueScript.Trim('\'');
                                
                                break;

                            case CustomFieldType.Array:

                                // The default is kept only when it matches an option Id after its
                                // quotes are stripped. Otherwise, or when the field is not an
                                // ICustomFieldArray, the value is an empty string.
                                parsedValueForCurrentField =
                                    ((field as ICustomFieldArray)?.Options
                                        ?.FirstOrDefault(x => x.Id == field.DefaultValueScript.Trim('\''))
                                        ?.Id) ?? string.Empty;
                                
                                break;

                            default:

                                // Other field types use the script's result, formatted as text
                                // with the en-GB culture.
                                parsedValueForCurrentField = Convert.ToString(ExecuteScript(js, field.DefaultValueScript),
                                    CultureInfo.GetCultureInfo("en-GB"));
                                
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Debug(exception.Message + " " + exception.StackTrace, exception);

                        parsedValueForCurrentField = Convert.ToString(ExecuteScript(js, field.DefaultValueScript),
                            CultureInfo.GetCultureInfo("en-GB"));
                    }

                    result.Add(new CustomDynamicParamStandard(field.Alias, field.Id, parsedValueForCurrentField));
                }
            }

            return result;
        }

        private object ExecuteScript(JsEnvironmentStandard js, string originScript)
        {
            // The script is placed after return inside a function, so it must be a single
            // expression. For 1+2 the engine runs customAction and its completion value is 3.
            var surroudedScript = "customAction = function() {\n" +
                                $"return {originScript};\n" +
                                "}; customAction();";

            js.Execute(surroudedScript);

            return js.GetCompletionValue();
        }
        
        private IList<CustomInstance> FinishedOperationGetUpdateInstances(IReply reply)
        {
            // The status is written to a shared field before anything else, so it holds the
            // outcome of whichever reply was handled most recently.
            _statusesNetOperation = reply.Status;

            Logger.Debug(
                $"FinishedOperationGetUpdateInstances, _statusesNetOperation = {_statusesNetOperation.GetDescription()}");

            if (_statusesNetOperation == NetOperation.DataReceived)
            {
                var data = reply.GetParsData<List<CustomInstanceStandard>>() ?? new List<CustomInstanceStandard>();

                // When there is no data, the method returns before the reply params are removed,
                // so their entry stays in _replyParams.
                if (data.Count == 0)
                    return new List<CustomInstance>();

                object replyParams;
                _replyParams.TryRemove(reply.Id, out replyParams);

                // The coId falls back to -1 when no params were stored for this reply, or when
                // they are of another type.
                var coId = (replyParams as GetUpdateInstances)?.CoId ?? -1;

                SaveSyncInstancesFlag();

                SetLocalInstances(coId, data.Cast<CustomInstance>().ToList(), CustomInstanceStatuses.Sync);

                var instancesId = data.Select(x => x.CiId).ToList();

                // The instances are read back from local storage by their ids after the write,
                // rather than returned as parsed.
                return GetSpecifiedInstances(instancesId, coId);
            }

            return new List<CustomInstance>();
        }

        #endregion

        // -------------------------------------------------

        #region Methods

        // CR3274 Control of data volume requested from the server
        private ResourceOperationResult<IList<CustomInstance>> FinishedOperationGetUpdateInstancesV2(IReply reply)
        {
            // Returns Success with an empty list when no records arrive, and Failure with an empty
            // list when the status is anything other than DataReceived.
            _statusesNetOperation = reply.Status;

            Logger.Debug(
                $"FinishedOperationGetUpdateInstancesV2, _statusesNetOperation = {_statusesNetOperation.GetDescription()}");
            
            if (_statusesNetOperation == NetOperation.DataReceived)
            {
                var parsData = reply.GetParsData<CustomInstancesUpdateV2>() ?? new CustomInstancesUpdateV2();
                
                if (parsData.Records == null || parsData.Records.Length == 0)
                {
                    return new ResourceOperationResult<IList<CustomInstance>>(reply.Id, ResourceAccess.Success, reply.ErrorMessage, new List<CustomInstance>());
                }
                
                object replyParams;
                _replyParams.TryRemove(reply.Id, out replyParams);

                var coId = (replyParams as GetUpdateInstances)?.CoId ?? -1;

                SaveSyncInstancesFlag();

                SetLocalInstances(coId, parsData.Records, CustomInstanceStatuses.Sync);

                // Count is the server's total. For example, if Count is 250 and only 100 records
                // came back, the view for coId is marked not reliable.
                if (parsData.Count > parsData.Records.Length)
                    _customInstanceViewController.SetReliable(coId, false);

                var instancesId = parsData.Records.Select(x => x.CiId).ToList();
                    
                return new ResourceOperationResult<IList<CustomInstance>>(reply.Id, ResourceAccess.Success,
                    reply.ErrorMessage, GetSpecifiedInstances(instancesId, coId));
            }

            return new ResourceOperationResult<IList<CustomInstance>>(reply.Id, ResourceAccess.Failure, reply.ErrorMessage, new List<CustomInstance>());
        }

        // CR3274 Control of data volume requested from the server
        private IList<string> FinishedOperationGetInstancesArchives(IReply reply)
        {
            // Only the links are returned; empty or blank links are dropped. This handler does not
            // read or remove any reply params.
            _statusesNetOperation = reply.Status;

            Logger.Debug(
                $"FinishedOperationGetInstancesArchives, _statusesNetOperation = {_statusesNetOperation.GetDescription()}");
            
            if (_statusesNetOperation != NetOperation.DataReceived)
                return new List<string>();
            
            var parsData = reply.GetParsData<GetInstancesArchivesResponse>() ?? new GetInstancesArchivesResponse();
            
            if (parsData.Archives == null || parsData.Archives.Length == 0)
                return new List<string>();

            return parsData.Archives.Where(x => !string.IsNullOrWhiteSpace(x.Link)).Select(x => x.Link).ToList(); 
        }

        private IList<int> FinishedOperationGetDeletedInstances(IReply reply)
        {
            _statusesNetOperation = reply.Status;

            Logger.Debug($"FinishedOperationGetDeletedInstances, _statusesNetOperation = { _statusesNetOperation.GetDescription() }");

            if (_statusesNetOperation == NetOperation.DataReceived)
            {
                // Each id is deleted locally under the coId taken from the stored params. The
                // parsed list is returned, even when it is empty.
                var data = reply.GetParsData<List<int>>() ?? new List<int>();

                if (data.Count > 0)
                {
                    object replyParams;
                    _replyParams.TryRemove(reply.Id, out replyParams);

                    var coId = (replyParams as GetDeletedInstances)?.CoId ?? -1;

                    foreach (var ciId in data)
                    {
                        _model.DeleteLocalInstance(coId, ciId);
                    }                    
                }
                return data;
            }

            return new List<int>();
        }

        /// <summary>
        /// Gets the deleted instances from the server by date.
        /// </summary>
        /// <param name="time">The server return the collection with a limitation of 100 instances</param>
        private ResourceOperationResult<CustomInstancesDeletedV2>
            GetDeletedInstancesByDateV2(int coId, long time, RequestDirection direction, int offset)
        {
            // The limit caps how many deleted ids one request returns. Offset and direction let
            // the caller page through the results by time.
            var reqParams = new GetDeletedInstancesV2
            {
                CoId = coId,
                Time = time,
                Direction = direction.GetDescription(),
                Offset = offset,
                Limit = RequestDeletedInstancesLimit
            };
            
            var requestParams = _requestParamsData.Create();

            requestParams.HttpCommand = HttpCommandGetDeletedInstancesV2;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, reqParams);

            var task = _netManager.PerformRequestAsync(requestParams);

            // Wait blocks the calling thread until the reply arrives. A failure inside the task is
            // rethrown here as an AggregateException.
            task.Wait();

            // The params must be stored under the reply id before the handler below runs, because
            // it looks them up to find the CoId.
            _replyParams.TryAdd(task.Result.Id, reqParams);

            return FinishedOperationGetDeletedInstancesV2(task.Result);
        }

        /// <summary>
        /// Call back function which is run when _netManager was finished the operation.
        /// </summary>
        /// <param name="reply">Netwarok reply.</param>
        private ResourceOperationResult<CustomInstancesDeletedV2> FinishedOperationGetDeletedInstancesV2(IReply reply)
        {
            // Returns Success with the parsed data, even when it has no records, and Failure with
            // null data when the status is anything other than DataReceived.
            _statusesNetOperation = reply.Status;

            Logger.Debug(
                $"FinishedOperationGetDeletedInstancesV2, _statusesNetOperation = { _statusesNetOperation.GetDescription() }");

            if (_statusesNetOperation == NetOperation.DataReceived)
            {
                var data = reply.GetParsData<CustomInstancesDeletedV2>() ?? new CustomInstancesDeletedV2();

                if (data.Records == null || data.Records.Length == 0)
                    return new ResourceOperationResult<CustomInstancesDeletedV2>(reply.Id, ResourceAccess.Success, reply.ErrorMessage, data);
                
                object replyParams;
                _replyParams.TryRemove(reply.Id, out replyParams);

                var coId = (replyParams as GetDeletedInstancesV2)?.CoId ?? -1;
                
                // Each returned id is deleted from local storage under the recovered coId, which
                // is -1 if no matching params were found.
                foreach (var ciId in data.Records)
                {
                    _model.DeleteLocalInstance(coId, ciId);
                }
                
                // CR1744
                if (data.Count > data.Records.Length)
                    _customInstanceViewController.SetReliable(coId, false);

                return new ResourceOperationResult<CustomInstancesDeletedV2>(reply.Id, ResourceAccess.Success,
                    reply.ErrorMessage, data);
            }
            return new ResourceOperationResult<CustomInstancesDeletedV2>(reply.Id, ResourceAccess.Failure, reply.ErrorMessage, null);
        }
        
        private void SetDeletingStatus(int coId, int ciId)
        {
            // Marks the instance as having a delete operation under way on the network.
            _model.UpdateStatus(coId, ciId, CustomInstanceStatuses.NetOpDelete);
        }

        private void DeleteAuditRecords(int coId, int ciId)
        {
            // The status of the result is only logged; a failed audit deletion does not stop the
            // caller.
            var result = _customFieldAuditController.DeleteAuditRecords(coId, ciId);

            Logger.Debug($"Delete audits for coId = {coId}, ciId = {ciId} " +
                                      $"returned = {result.Status.GetDescription()}");
        }

        private ResourceOperationResult FinishedOperationDelete(IReply reply)
        {
            // FinishedOperationBase receives ProcessingOfResponseDeleteOk and
            // ProcessingOfResponseDeleteFail as its success and failure handlers.
            return FinishedOperationBase(reply, ProcessingOfResponseDeleteOk,
                ProcessingOfResponseDeleteFail);
        }

        private int ProcessingOfResponseDeleteOk(IReply reply)
        {
            object obj;
            // The params are removed whether or not they turn out to be a DeleteInstance.
            _replyParams.TryRemove(reply.Id, out obj);

            // Only params of type DeleteInstance lead to the status change and the event. Anything
            // else returns -1 with no event.
            if (obj is DeleteInstance replayParams)
            {
                // The local status is updated before the event is raised, so listeners see
                // NetOpDeleteOk when they respond.
                _model.UpdateStatus(replayParams.CoId, replayParams.CiId, CustomInstanceStatuses.NetOpDeleteOk);

                RaiseResourceItemAccessStatusChangeEvent(
                    // The event is expected to have the CiId (ItemId from the statuses change event)
                    new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(replayParams.CiId, ResourceAccess.Success, ""))
                );

                return replayParams.CiId;
            }

            return -1;
        }

        #endregion
    }
}
