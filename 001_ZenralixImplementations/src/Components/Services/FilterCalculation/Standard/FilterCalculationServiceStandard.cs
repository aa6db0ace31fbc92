/*
 * Decides whether a record matches a filter expression string and keeps the locally stored lists
 * of each view's records in step when records change. To evaluate, quoted literals and quote
 * characters are first swapped for marker strings. Parenthesised groups are then evaluated
 * recursively and folded into their results, and the flat remainder is restored and passed to the
 * delegate. Simplify follows the same path but only reduces groups that contain "js:". Each view
 * update loads the view's filter, tests the record, and either removes it or adds it under a
 * computed group name. Change notifications from the JS environment builder are queued on a stack
 * and drained one at a time, guarded by a shared in-progress flag.
 */
using System;
using System.Text.RegularExpressions;
using Zenralix.Interfaces.Components.Custom.Common.Beans.EventsArgs;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Services.FilterCalculation.Standard
{
	public class FilterCalculationServiceStandard : IFilterCalculationService
	{
		private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<FilterCalculationServiceStandard>();

		#region Constants

		/// <summary>
		/// Formats for group names of date-time fields: the short one when the field is date-only,
		/// the other otherwise.
		/// </summary>
		private const string ShortDateMask = "yyyy-MM-dd";
		private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm";

		/// <summary>
		/// Group name used whenever a record has no usable value for the group-by field.
		/// </summary>
		private const string NoGroup = "No group";

		/// <summary>
		/// Filters containing any of these texts need a full JS environment to evaluate (see
		/// CalculateIsSuit).
		/// </summary>
		private const string JsPrefix = "js:";
		private const string LikeOperand = "LIKE";
		private const string NotLikeOperand = "NOTLIKE";
		private const string NotLikeCo2Operand = "NOT LIKE";

		/// <summary>
		/// Page size for the server sync run when an instance view is not found locally.
		/// </summary>
		private const int DefaultSyncLimit = 15;
		/// <summary>
		/// Marker strings hide escaped single quotes, double quotes, quoted literals (the literal
		/// marker is followed by its dictionary key) and non-expression parentheses while the
		/// filter is scanned; ReverseAllReplacingOperations turns them back.
		/// </summary>
		private const string OneQuoteReplacement = "%%%##$$";
		private const string OneQuoteOriginal = "\\'";
		private const string TwoQuotesReplacement = "$$###%%";
		private const string TwoQuotesOriginal = "\"";
		private const string SubstringsReplacementPrefix = "##%%%$$";
		private const string OpenParenthesisReplacement = "~~%%##";
		private const string OpenParenthesisOriginal = "(";
		private const string CloseParenthesisReplacement = "##$$$@@";
		private const string CloseParenthesisOriginal = ")";
		/// <summary>
		/// Non-greedy, so "'a' = 'b'" yields two literals, a and b, rather than one spanning both.
		/// </summary>
		private const string SingleQuotesPattern = @"'(.*?)'";

		#endregion

		#region Private fields

		/// <summary>
		/// Evaluates or simplifies a flat expression once all parenthesised groups in it are
		/// resolved.
		/// </summary>
		private readonly IFilterCalculationServiceDelegate _filterCalculationServiceDelegate;
		private readonly ICustomFieldController _customFieldController;
		private readonly ICustomInstanceController _customInstanceController;
		private readonly ICustomViewController _customViewController;
		private readonly ICustomInstanceViewController _customInstanceViewController;
		private readonly ICustomFilterController _customFilterController;
		private readonly ICustomLayoutController _customLayoutController;
		private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
		private readonly IPrepareJsHelper _prepareJsHelper;
		/// <summary>
		/// Set while the change stack is being drained, so a notification that arrives during an
		/// update only queues its ids.
		/// </summary>
		private bool _inProgress;

		/// <summary>
		/// A parenthesised group whose text contains any of these substrings is treated as a
		/// sub-expression and evaluated; any other group is kept intact as plain text.
		/// </summary>
		private readonly IList<string> Operations = new List<string>
		{
			"!=",
			"<=",
			">=",
			"ENDSWITH",
			"IS NOT NULL",
			"ISNOTNULL",
			"IS NULL",
			"ISNULL",
			"NOTIN",
			"NOTLIKE",
			"NOTON",
			"STARTSWITH",
			"ON",
			"LIKE",
			"<",
			"IN",
			">",
			"=",
			" IS ",
			" AND ",
			"^^",
			"^|",
			"^OR"
		};

		/// <summary>
		/// Pending record changes; last in, first out, so the newest change is processed first.
		/// </summary>
		private readonly Stack<IdsPair> _ids = new Stack<IdsPair>();

		#endregion

		public FilterCalculationServiceStandard(ICustomFieldController customFieldController,
			ICustomInstanceController customInstanceController, ICustomViewController customViewController,
			ICustomInstanceViewController customInstanceViewController, ICustomFilterController customFilterController,
			ICustomLayoutController customLayoutController, IJsEnvironmentBuilder jsEnvironmentBuilder, IPrepareJsHelper prepareJsHelper)
		{
			// The delegate is created here rather than injected.
			_filterCalculationServiceDelegate = new FilterCalculationServiceDelegateStandard();
			_customFieldController = customFieldController;
			_customInstanceController = customInstanceController;
			_customViewController = customViewController;
			_customInstanceViewController = customInstanceViewController;
			_customFilterController = customFilterController;
			_customLayoutController = customLayoutController;
			_jsEnvironmentBuilder = jsEnvironmentBuilder;
			// Instance changes reported through the builder flow into OnInstanceChanged and update
			// the stored views.
			_jsEnvironmentBuilder.OnInstanceChanged += OnInstanceChanged;
			_prepareJsHelper = prepareJsHelper;
		}

		#region Public methods

		/// <summary>
		/// An empty filter matches without loading the record; a record that cannot be loaded does
		/// not match.
		/// </summary>
		public bool IsSuit(string filter, int coId, int ciId)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return true;
			}
			var instance = _customInstanceController.GetInstanceBy(coId, ciId);

			return IsSuit(filter, instance);
		}

		/// <summary>
		/// Unlike the other overloads, this one does not return early on an empty filter; it fails
		/// when the record is null or its object has no fields.
		/// </summary>
		public bool IsSuit(string filter, CustomInstance instance)
		{
			if (instance == null)
			{
				return false;
			}

			var fields = _customFieldController.GetCustomFields(instance.CoId);
			if (fields == null || fields.Count == 0)
			{
				return false;
			}

			return CalculateIsSuit(filter, instance, fields);
		}

		/// <summary>
		/// Empty filter matches; a missing record or empty field list does not.
		/// </summary>
		public bool IsSuit(string filter, CustomInstance ci, IList<ICustomField> fields)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return true;
			}
			if (ci == null || fields == null || fields.Count == 0)
			{
				return false;
			}

			return CalculateIsSuit(filter, ci, fields);
		}

		/// <summary>
		/// Evaluates with no field data and no JS environment, so only expressions that need
		/// neither can succeed.
		/// </summary>
		public bool IsSuit(string filter)
		{
			return IsSuit(filter, new List<IJsFieldData>(), null);
		}
		
		/// <summary>
		/// Short-circuits on an empty filter, so Calculate is never reached with one.
		/// </summary>
		public bool IsSuit(string filter, IList<IJsFieldData> jsFieldData, IJsEnvironment js)
		{
			return string.IsNullOrEmpty(filter) || Calculate(filter, jsFieldData, js);
		}

		/// <summary>
		/// For each visible client view of the object, keeps the record in or drops it from the
		/// stored list by the view's filter, then handles the related view the record was created
		/// from.
		/// </summary>
		public void UpdateInstanceViewsByInstance(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, int viewId)
		{
			var instance = _customInstanceController.GetInstanceBy(coId, ciId);
			if (instance == null)
			{
				return;
			}

			var views = GetVisibleClientViews(coId);
			foreach (CustomView view in views)
			{
				if (view.Layout == null)
				{
					Logger.Debug($"View '{view.Alias}', id: '{view.Id}' is without layout, ignore it");
					continue;
				}

				Logger.Debug($"Update view '{view.Alias}', id: '{view.Id}'");

				var instanceView = GetInstanceView(coId, view.Id);
				if (instanceView == null)
				{
					Logger.Debug($"Instance view with id: '{view.Id}' is missed locally");
					continue;
				}

				var filter = GetFilter(coId, view.Filter?.Id ?? 0);
				// IsSuitSafe counts an exception during evaluation as a match, so the record is
				// added rather than removed.
				if (!IsSuitSafe(filter, coId, ciId))
				{
					Logger.Debug($"Instance with ciId = {ciId} and coId = {coId} isn't suit " +
								$"for the instance view with id = {view.Id}. Start remove it.");
					_customInstanceViewController.RemoveInstances(coId, view.Id,
						new List<int> {ciId});
					continue;
				}

				var layout = _customLayoutController.GetEntryBy(coId, view.Layout.Id);
				// The group-by field is only looked up for grouped layouts; layout.GroupBy holds
				// that field's id.
				ICustomField groupByField = (layout?.IsGrouped ?? false)
					? _customFieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy)
					: null;
				// Ungrouped layouts, or a group-by field that cannot be found, put the record
				// under the view's first existing group, or "No group" if it has none.
				var defaultGroupName = instanceView.ListGroups?.FirstOrDefault()?.Name ??
									NoGroup;
				var groupName = defaultGroupName;
				if ((layout?.IsGrouped ?? false) && groupByField != null)
				{
					var dynParam = instance.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
					groupName = GetGroupName(groupByField, dynParam);
				}

				// The tuple is group name, record id and the record's time value.
				_customInstanceViewController.AddInstance(coId, view.Id,
					Tuple.Create(groupName, ciId, instance.Time));
			}

			// Runs after the loop; filter errors there are not caught here but propagate to the
			// caller.
			AddRecordToRelatedViewIfNeed(instance, coId, ciId, parentCoId, parentCiId, parentFieldId, viewId);
		}

		/// <summary>
		/// Batch form of the per-record update: filter, layout and group-by field are resolved once
		/// per view and reused for every id.
		/// </summary>
		public void UpdateInstanceViewsBy(int coId, List<int> ids)
		{
			if (ids.Count == 0)
			{
				return;
			}

			var views = GetVisibleClientViews(coId);
			foreach (CustomView view in views)
			{
				if (view.Layout == null)
				{
					Logger.Debug($"View '{view.Alias}', id: '{view.Id}' is without layout, ignore it");
					continue;
				}

				Logger.Debug($"Update view '{view.Alias}', id: '{view.Id}'");

				var instanceView = GetInstanceView(coId, view.Id);
				if (instanceView == null)
				{
					Logger.Debug($"Instance view with id: '{view.Id}' is missed locally");
					continue;
				}

				// An unset filter id gives an empty filter, which every record matches.
				var filter = GetFilter(coId, view.Filter?.Id ?? 0);
				var layout = _customLayoutController.GetEntryBy(coId, view.Layout.Id);
				ICustomField groupByField = (layout?.IsGrouped ?? false)
					? _customFieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy)
					: null;
				foreach (int id in ids)
				{
					var instance = _customInstanceController.GetInstanceBy(coId, id);
					if (instance == null)
					{
						continue;
					}

					// IsSuitSafe loads the record again by id, separately from the lookup above.
					if (!IsSuitSafe(filter, coId, id))
					{
						Logger.Debug($"Instance with ciId = {id} and coId = {coId} isn't suit " +
									$"for the instance view with id = {view.Id}. Start remove it.");
						_customInstanceViewController.RemoveInstances(coId, view.Id,
							new List<int> {id});
						continue;
					}

					var defaultGroupName = instanceView.ListGroups?.FirstOrDefault()?.Name ?? NoGroup;
					var groupName = defaultGroupName;
					if ((layout?.IsGrouped ?? false) && groupByField != null)
					{
						var dynParam = instance.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
						groupName = GetGroupName(groupByField, dynParam);
					}

					_customInstanceViewController.AddInstance(coId, view.Id,
						Tuple.Create(groupName, id, instance.Time));
				}
			}
		}

		/// <summary>
		/// Builds a JS environment from the record and its fields, simplifies, and disposes the
		/// environment before returning.
		/// </summary>
		public string Simplify(string filter, CustomInstance instance, IList<ICustomField> fields)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return string.Empty;
			}

			var js = PrepareJsEnvironment(instance, fields, out _);

			var result = Simplify(filter, js);

			js?.Dispose();

			return result;
		}

		/// <summary>
		/// Builds an environment for the object with no record, then sets the record and parent by
		/// id from the supplied field data.
		/// </summary>
		public string Simplify(string filter, int coId, int ciId, int parentCoId, int parentCiId,
			IJsFieldData[] jsFieldData)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return string.Empty;
			}

			var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId));
			SetInstanceToJsEnvironment(js, coId, ciId, parentCoId, parentCiId, jsFieldData);

			var result = Simplify(filter, js);

			js?.Dispose();

			return result;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The literal dictionary is shared by the whole recursion so markers from every level can
		/// be restored; its keys start at 0 for each call.
		/// </summary>
		private bool Calculate(string filter, IList<IJsFieldData> jsFieldData, IJsEnvironment js)
		{
			var substringDictionary = new Dictionary<int, string>();
			var input = ReplaceSubstringsAndQuotes(filter, substringDictionary).Trim();

			var result = CalculateCompositeExpression(input, substringDictionary, jsFieldData, js);
			substringDictionary.Clear();

			return result.ToBoolean();
		}
		
		private string ReplaceSubstringsAndQuotes(string input, Dictionary<int, string> substringDictionary)
		{
			// Escaped quotes are masked first so that the literal pattern does not end a literal
			// at a backslash-quote inside it.
			var replacedQuotesString = input.Replace(OneQuoteOriginal, OneQuoteReplacement).Replace(TwoQuotesOriginal, TwoQuotesReplacement);
			return ReplaceSubstrings(replacedQuotesString, substringDictionary);
		}

		private string ReplaceSubstrings(string input, Dictionary<int, string> substringDictionary)
		{
			// Masking literals keeps parentheses and operator text inside quotes from being read
			// as grouping or operators.
			var pattern = new Regex(SingleQuotesPattern);
			MatchCollection matches = pattern.Matches(input);
			// Numbering continues from the current count, so later calls on the same dictionary
			// (as in SimplifyWithParenthesis) add new keys instead of clashing. For example, "a =
			// 'x y'" becomes "a = " plus the literal marker followed by 0, with 0 mapped to "x y".
			var count = substringDictionary.Count;
			var replacementString = input;
			
			foreach (var match in matches)
			{
				var matchString = ((Match)match).Groups[1].Value;
				var replacement = SubstringsReplacementPrefix + count;
				substringDictionary.Add(count++, matchString);
				// Replace changes every occurrence, so a repeated literal text is masked by the
				// first marker and later duplicate keys find nothing to replace.
				replacementString = replacementString.Replace("'" + matchString + "'", replacement);
			}
			
			return replacementString;
		}

		private string CalculateCompositeExpression(string input, Dictionary<int, string> substringDictionary,
			IList<IJsFieldData> jsFieldData, IJsEnvironment js)
		{
			// Each pass takes the first '(' and its matching ')'. The loop ends because every pass
			// removes that '(' from the input, replacing it with a result or a marker.
			for (var innerExpression = FindNextParentheticalExpression(input);
				innerExpression != null;
				innerExpression = FindNextParentheticalExpression(input))
			{
				// Groups with operators are evaluated recursively, so nested groups inside them
				// are resolved from the inside out.
				if (IsExpression(innerExpression))
				{
					var instantResult = CalculateCompositeExpression(innerExpression, substringDictionary, jsFieldData, js);

					// The group's result, "true" or "false" for a fully reduced group, replaces
					// every identical parenthesised group at once.
					input = input.Replace(OpenParenthesisOriginal + innerExpression +
										CloseParenthesisOriginal,
						instantResult);
				}
				else
				{
					// Groups without an operator, such as an argument list, get marker parentheses
					// so the scan skips them and they are restored for the delegate.
					input = input.Replace(OpenParenthesisOriginal + innerExpression +
										CloseParenthesisOriginal,
						OpenParenthesisReplacement + innerExpression + CloseParenthesisReplacement);
				}
			}

			// All markers are restored before the delegate sees the expression.
			var reversedReplacementString = ReverseAllReplacingOperations(input, substringDictionary);
			// A group that has been reduced to a bare literal is returned without calling the
			// delegate.
			if (reversedReplacementString.Equals("true") || reversedReplacementString.Equals("false"))
			{
				return reversedReplacementString;
			}

			var result = _filterCalculationServiceDelegate.Calculate(reversedReplacementString, jsFieldData, js);

			return result.ToString();
		}

		private string FindNextParentheticalExpression(string input)
		{
			int openIndex = input.IndexOf(OpenParenthesisOriginal, StringComparison.InvariantCulture);
			if (openIndex == -1)
			{
				return null;
			}

			// With unbalanced parentheses no group is returned, and the remaining text goes to the
			// delegate as it is.
			int closeIndex = FindMatchingClosingParenthesisIndex(input, openIndex);
			if (closeIndex == -1)
			{
				return null;
			}

			var length = closeIndex - openIndex - 1;
			return input.Substring(openIndex + 1, length);
		}

		/// <summary>
		/// Depth counting; for "(a(b)c)" with openIndex 0, depth reaches 2 at index 2, drops to 1
		/// at 4 and to 0 at 6, so 6 is returned.
		/// </summary>
		private int FindMatchingClosingParenthesisIndex(string input, int openIndex)
		{
			var parenthesisCount = 1;
			for (int i = openIndex + 1; i < input.Length; i++)
			{
				switch (input[i])
				{
					case '(':
						parenthesisCount++;
						break;
					case ')':
					{
						parenthesisCount--;
						if (parenthesisCount == 0)
						{
							return i;
						}

						break;
					}
				}
			}

			// -1 means the opening parenthesis has no match.
			return -1;
		}

		private bool IsExpression(string expression)
		{
			// Plain substring test, so an operator word inside a field name also counts.
			return Operations.Any(expression.Contains);
		}

		private string ReverseAllReplacingOperations(string input, Dictionary<int, string> substringDictionary)
		{
			var reversedReplacementString = ReverseReplacingOperation(input, substringDictionary);
			return reversedReplacementString.Replace(OpenParenthesisReplacement, OpenParenthesisOriginal)
				.Replace(CloseParenthesisReplacement, CloseParenthesisOriginal)
				.Replace(OneQuoteReplacement, OneQuoteOriginal)
				.Replace(TwoQuotesReplacement, TwoQuotesOriginal);
		}

		private string ReverseReplacingOperation(string input, Dictionary<int, string> substringDictionary)
		{
			var replacingString = input;
			
			// Higher keys go first because the marker for key 1 is a prefix of the marker for key
			// 10; restoring 1 first would corrupt marker 10 into value-1 followed by "0".
			foreach (var entry in substringDictionary.OrderByDescending(x => x.Key))
			{
				var value = entry.Value;
				var key = entry.Key;
				var replacement = SubstringsReplacementPrefix + key;
				replacingString = replacingString.Replace(replacement, "'" + value + "'");
			}
			
			return replacingString;
		}
	
		/// <summary>
		/// If the view is missing locally, one page is synced from the server and the lookup is
		/// repeated; the result can still be null.
		/// </summary>
		private CustomInstanceView GetInstanceView(int coId, int viewId)
		{
			var instanceView = _customInstanceViewController.GetInstanceView(coId, viewId);
			if (instanceView != null)
			{
				return instanceView;
			}

			_customInstanceViewController.SyncInstanceViewFromServerByOffsetSync(coId, viewId, null, null, DefaultSyncLimit);

			return _customInstanceViewController.GetInstanceView(coId, viewId);
		}

		private bool CalculateIsSuit(string filter, CustomInstance ci, IList<ICustomField> fields)
		{
			// Filters without "js:" or LIKE operators are evaluated from precomputed field data
			// alone, with no environment built.
			if (!filter.Contains(JsPrefix) && !filter.Contains(LikeOperand) &&
				!filter.Contains(NotLikeOperand) && !filter.Contains(NotLikeCo2Operand))
			{
				var instanceData = _prepareJsHelper.CalculateJsData(ci, fields);
				return IsSuit(filter, instanceData, null);
			}

			// The helper takes the field data by ref and may replace it; the returned list is what
			// gets evaluated.
			var js = PrepareJsEnvironment(ci, fields, out var jsData);
			var result = IsSuit(filter, jsData, js);

			js?.Dispose();

			return result;
		}
		
		private IJsEnvironment PrepareJsEnvironment(CustomInstance ci, IList<ICustomField> fields, out IList<IJsFieldData> jsData)
		{
			jsData = _prepareJsHelper.CalculateJsData(ci, fields);
			return _prepareJsHelper.PrepareJsEnvironment(ci, fields, ref jsData);
		}
		
		private void SetInstanceToJsEnvironment(IJsEnvironment js, int coId, int ciId, int parentCoId, int parentCiId,
			IList<IJsFieldData> fieldWrappers)
		{
			js.SetInstance(coId, ciId, parentCoId, parentCiId, fieldWrappers.ToArray());
			// The parent is also set separately after SetInstance.
			js.SetParent(parentCoId, parentCiId);
		}

		private IEnumerable<CustomView> GetVisibleClientViews(int coId)
		{
			var views = _customViewController.GetEntriesBy(coId);
			return FilterVisibleClientViews(views, coId);
		}

		private IEnumerable<CustomView> FilterVisibleClientViews(IList<CustomView> views, int coId)
		{
			var suitableViews = new List<CustomView>();

			// The environment is built for the object with no record, so view scripts are
			// evaluated without record data.
			using (var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId)))
			{
				foreach (var view in views ?? new List<CustomView>())
				{
					var isClientView = view.ViewType == CustomViewType.Client;

					// A view is kept only if it is a client view and both its condition script and
					// its visibility rule evaluate true.
					if (!isClientView || !js.CalculateFunction(view.ConditionScript, false) ||
						!js.CalculateFunction(view.ScriptVisibilityRule, false))
					{
						continue;
					}

					suitableViews.Add(view);
				}

				// The list is built in full before the environment is disposed; a lazily evaluated
				// sequence would run the scripts after disposal.
				return suitableViews;
			}
		}

		/// <summary>
		/// Gives the display name of the group a record falls into for the group-by field. Missing
		/// values fall back to "No group". A field type not listed here groups by its raw value.
		/// </summary>
		private string GetGroupName(ICustomField field, CustomDynamicParam dynParam)
		{
			// A record with no value for the group-by field goes into "No group".
			if (dynParam == null)
			{
				return NoGroup;
			}

			switch (field?.FieldType ?? 0)
			{
				case CustomFieldType.Text:
				case CustomFieldType.File:
				case CustomFieldType.LinkedInstance:
				case CustomFieldType.ParentLinkedInstance:
				case CustomFieldType.RelatedInstance:
				case CustomFieldType.GeoJson:
					return dynParam.Value ?? NoGroup;

				case CustomFieldType.Bool:
				{
					if (string.IsNullOrEmpty(dynParam.Value))
					{
						return NoGroup;
					}

					// Case-insensitive comparison with "true"; any other non-empty value groups as
					// "No".
					return dynParam.Value.ToLower().Equals("true") ? "Yes" : "No";
				}
				case CustomFieldType.DateTime:
				{
					if (string.IsNullOrEmpty(dynParam.Value))
					{
						return NoGroup;
					}

					try
					{
						// Any parse or format failure is logged and grouped as "No group".
						var date = dynParam.Value.ToDateTime();

						return ((field as ICustomFieldDateTime)?.OnlyDate ?? false) ?
							date.ToString(ShortDateMask, System.Globalization.CultureInfo.InvariantCulture) :
							date.ToString(FullDateMaskForVisualValue, System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (Exception ex)
					{
						Logger.Error(
							"DateTime type throw " + $"{ex.Message} {ex.StackTrace} for '{dynParam.Value}'",
							ex);
						return NoGroup;
					}
				}
				case CustomFieldType.Array:
				{
					// List-type arrays look up options of the int item type, and other subtypes
					// the string item type, by Id equal to the stored value; an unmatched value
					// gives "No group".
					bool isSimpleList = (field as ICustomFieldArray)?.SubType == CustomFieldArrayType.List;

					return isSimpleList ?
						(field as ICustomFieldArray)?.Options?
							.FirstOrDefault(x => (x as CustomFieldArrayItemType<int>)?.Id == dynParam.Value)?.Name ??
							NoGroup :
						(field as ICustomFieldArray)?.Options?
							.FirstOrDefault(x => (x as CustomFieldArrayItemType<string>)?.Id == dynParam.Value)?.Name ??
							NoGroup;
				}
				case CustomFieldType.Instance:
					// Instance fields group by the referenced default value's Text, integration
					// instances by its Name.
					return dynParam.DefaultValue?.Text ?? NoGroup;

				case CustomFieldType.IntegrationInstance:
					return dynParam.DefaultValue?.Name ?? NoGroup;

				case CustomFieldType.Chain:
					// Chains group by all names joined; two values named A and B give "A, B".
					return
						(dynParam.DefaultValues?.Count > 0) ?
							string.Join(", ", dynParam.DefaultValues.Select(x => x.Name).ToArray()) :
							NoGroup;

				case CustomFieldType.Number:
				case CustomFieldType.Signature:
				case CustomFieldType.SmartDocument:
					return dynParam.Value ?? NoGroup;

				default:
					return dynParam.Value ?? NoGroup;
			}
		}
		
		private string GetFilter(int coId, int id)
		{
			// Zero or negative ids mean no filter; a missing filter entry or a null condition also
			// gives an empty string, which matches everything.
			if (id <= 0)
			{
				return string.Empty;
			}

			return _customFilterController
				.GetEntryBy(coId, id)?.Condition ?? string.Empty;
		}

		private void AddRecordToRelatedViewIfNeed(CustomInstance instance, int coId, int ciId, int parentCoId,
			int parentCiId, int parentFieldId, int viewId)
		{
			// viewId is the view the record was created from; its related list is keyed by the
			// parent object, parent record and parent field.
			var view = _customViewController.GetEntryBy(coId, viewId);
			if (view?.Layout == null)
			{
				Logger.Debug($"Related view '{view?.Alias}', id: '{view?.Id}' is without layout, ignore it");
				return;
			}

			// Parent arguments are passed in record-then-object order, unlike this method's own
			// parameters.
			var instanceView = _customInstanceViewController.GetRelatedInstanceView(viewId, coId, parentCiId,
				parentCoId, parentFieldId);

			if (instanceView == null)
			{
				Logger.Debug($"Related instance view with id: '{viewId}' is missed locally");
				return;
			}

			var filter = GetFilter(coId, view.Filter?.Id ?? 0);

			// Uses IsSuit directly, so an exception during evaluation stops this method and
			// propagates to the caller.
			if (!IsSuit(filter, coId, ciId))
			{
				Logger.Debug($"Instance with ciId = {ciId} and coId = {coId} isn't suit " +
							$"for the related instance view with id = {view.Id}. Start remove it.");
				_customInstanceViewController.RemoveInstancesFromRelated(view.Id, coId, parentCiId, parentCoId,
					parentFieldId, new List<int> {ciId});
				return;
			}

			var layout = _customLayoutController.GetEntryBy(coId, view.Layout.Id);
			ICustomField groupByField = (layout?.IsGrouped ?? false)
				? _customFieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy)
				: null;
			var defaultGroupName = instanceView.ListGroups?.FirstOrDefault()?.Name ?? NoGroup;
			var groupName = defaultGroupName;
			if ((layout?.IsGrouped ?? false) && groupByField != null)
			{
				var dynParam = instance.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
				groupName = GetGroupName(groupByField, dynParam);
			}

			// Same group-name rule as the main view update, but the record goes into the related
			// list under its parent.
			_customInstanceViewController.AddInstancesToRelated(view.Id, coId, parentCiId, parentCoId, parentFieldId,
				new List<Tuple<string, int, long>> {Tuple.Create(groupName, ciId, instance.Time)});
		}

		private void OnInstanceChanged(object sender, IdsPairArgs args)
		{
			// Ids are queued before the flag check, so a change raised during an update is handled
			// by the drain loop already running.
			_ids.Push(args.Ids);

			// Reentrant calls return here; the outer call picks up their ids from the stack.
			if (_inProgress)
			{
				return;
			}

			_inProgress = true;

			UpdateInstanceViewsByStackInstances();

			// The flag is cleared only after the stack is empty.
			_inProgress = false;
		}

		private void UpdateInstanceViewsByStackInstances()
		{
			while (_ids.Count > 0)
			{
				// Updates can raise further change events, which push onto this same stack while
				// it is being drained.
				var entry = _ids.Pop();
				UpdateInstanceViewsByInstance(entry.CoId, entry.CiId);
			}
		}

		private void UpdateInstanceViewsByInstance(int coId, int ciId)
		{
			var instance = _customInstanceController.GetInstanceBy(coId, ciId);
			if (instance == null)
			{
				return;
			}

			try
			{
				// The record's own parent ids and creating view drive the related-view update;
				// exceptions are logged so that the remaining stacked changes are still processed.
				UpdateInstanceViewsByInstance(coId, instance.Id, instance.ParentCoId, instance.ParentCiId,
					instance.ParentFieldId, instance.CreatedViewId);
			}
			catch (Exception ex)
			{
				Logger.Error(
					"UpdateInstanceViewsByInstance throws " + ex.Message + " " +
					ex.StackTrace, ex);
			}
		}

		private bool IsSuitSafe(string filter, int coId, int ciId)
		{
			try
			{
				return IsSuit(filter, coId, ciId);
			}
			catch (Exception ex)
			{
				Logger.Error(
					"IsSuit throws " + ex.Message + " " + ex.StackTrace, ex);
			}

			// Reached only after an exception, making a failed evaluation count as a match.
			return true;
		}

		private string Simplify(string filter, IJsEnvironment js)
		{
			var substringDictionary = new Dictionary<int, string>();
			var input = ReplaceSubstringsAndQuotes(filter, substringDictionary).Trim();
			var result = SimplifyWithParenthesis(input, substringDictionary, js);

			substringDictionary.Clear();

			return result;
		}

		private string SimplifyWithParenthesis(string input, Dictionary<int, string> substringDictionary,
			IJsEnvironment js)
		{
			for (var innerExpression = FindNextParentheticalExpression(input);
				innerExpression != null;
				innerExpression = FindNextParentheticalExpression(input))
			{
				// Only groups that contain "js:" and an operator are simplified; all other groups
				// are passed through unchanged inside marker parentheses.
				if (innerExpression.Contains(JsPrefix) && IsExpression(innerExpression))
				{
					var instantResult = SimplifyWithParenthesis(innerExpression, substringDictionary, js);
					// The simplified text comes back with real quotes, so its literals are masked
					// again under new keys in the shared dictionary, keeping their contents out of
					// later parenthesis scans.
					var instantResultString = ReplaceSubstringsAndQuotes(instantResult, substringDictionary);

					// The simplified group keeps its parentheses, as markers, so it stays grouped
					// in the output and the scan does not revisit it.
					input = input.Replace(OpenParenthesisOriginal + innerExpression + CloseParenthesisOriginal,
						OpenParenthesisReplacement + instantResultString + CloseParenthesisReplacement);
				}
				else
				{
					input = input.Replace(OpenParenthesisOriginal + innerExpression + CloseParenthesisOriginal,
						OpenParenthesisReplacement + innerExpression + CloseParenthesisReplacement);
				}
			}

			var reversedReplacementString = ReverseAllReplacingOperations(input, substringDictionary);
			// The delegate receives the fully restored expression and does the actual
			// simplification.
			return _filterCalculationServiceDelegate.Simplify(reversedReplacementString, js);
		}

		#endregion
	}
}
