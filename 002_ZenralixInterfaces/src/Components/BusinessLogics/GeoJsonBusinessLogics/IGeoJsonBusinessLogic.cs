/*
 * Drives editing of GeoJSON map objects. The logic loads a GeoJSON by id, works on a current
 * selection and the feature collections, and runs associate, remove, move, break and merge
 * operations. Results go back through a contract object set with SetContract. That contract's
 * methods receive confirmation requests, failures, cancellations and the updated feature
 * collections. The Beans namespace holds the kinds of map-object action and the end-joining modes
 * used when merging lines.
 */
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics
{
    public interface IGeoJsonBusinessLogic
    {
        int GeoJsonId { get; }

        IList<FeatureCollection> FeatureCollections { get; }

        /// <summary>
        /// Sets the receiver for the outcome callbacks below. The void methods that act on the
        /// selection report through it rather than through return values.
        /// </summary>
        void SetContract(IGeoJsonBusinessLogicContract contract);

        /// <summary>
        /// Takes the GeoJSON id plus the parent coId, record id and field id, and returns a
        /// ResourceOperationResult for the caller to check.
        /// </summary>
        ResourceOperationResult LoadGeoJson(int geoJsonId, int parentCoId, int parentCiId, int parentFieldId);
        
        IList<GeoJsonElement> Select(GeoJsonElement geoJsonElement);

        void AssociateSelectedWith(AssociatableRecord record);

        void RemoveAssociationForSelected();

        void RemoveSelectedFromMap();

        void Move(IList<GeoJsonElement> geoJsonElements);

        void BreakSelectedLine(Coordinates coordinates);

        void MergeSelectedWith(GeoJsonElement geoJsonElement, MergeWay mergeWay);

        /// <summary>
        /// subPointIndex is -1, the default, when no sub-point index is passed.
        /// </summary>
        IList<GeoObjectActionInfo> BuildActionsForSelected(Coordinates coordinates, GeoJsonElement subGeoJsonElement, int subPointIndex = -1);

        /// <summary>
        /// Returns an int and reports problems through the out OperationError, so callers must
        /// check that argument as well as the result.
        /// </summary>
        int CreateAssociationForm(int coId, int fieldId, out OperationError operationError);
    }

    public interface IGeoJsonBusinessLogicContract
    {
        /// <summary>
        /// These delegate properties are filled by the receiving side, and the logic invokes them
        /// to open forms and associations. OpenForm's third argument is an Action handed to the
        /// receiver.
        /// </summary>
        Action<int, int, Action> OpenForm { set; get; }

        Action<int, GeoJson.Net.GeoJSONObjectType, bool> OpenAssociation { set; get; }

        Action<int, int> OpenQuickAssociation { set; get; }

        Action<int, int, int> OpenAssociationForm { set; get; }

        /// <summary>
        /// Each Confirm method passes an Action&lt;bool&gt; onConfirm, so the user's decision comes
        /// back through that callback rather than as a return value.
        /// </summary>
        void ConfirmForceAssociate(string message, Action<bool> onConfirm);

        /// <summary>
        /// Associate, remove-association, remove-from-map and merge each have failed, cancelled and
        /// success callbacks, while move and break have only failed and success callbacks. Success
        /// callbacks receive the updated feature collections.
        /// </summary>
        void AssociationFailed(string errorMsg);

        void AssociationCancelled();

        void Associated(IList<FeatureCollection> featureCollection);

        void ConfirmRemoveAssociation(string question, Action<bool> onConfirm);

        void RemoveAssociationFailed(string errorMsg);

        void RemoveAssociationCancelled();

        void AssociationRemoved(IList<FeatureCollection> featureCollections);

        void ConfirmRemoveFromMap(string question, Action<bool> onConfirm);

        void RemoveFromMapFailed(string errorMsg);

        void RemoveFromMapCancelled();

        void RemovedFromMap(IList<FeatureCollection> featureCollections);

        void MoveFailed(string errorMsg);

        void Moved(IList<FeatureCollection> featureCollections);

        void BreakFailed(string errorMsg);

        void Broken(IList<FeatureCollection> featureCollections);

        void ShowError(string errorMessage);

        void ConfirmMerge(string question, Action<bool> onConfirm);

        void MergeFailed(string errorMessage);

        void MergeCancelled();

        void Merged(IList<FeatureCollection> featureCollections);

        public void SyncedGeoJson();
    }

    namespace Beans
    {
        /// <summary>
        /// Kinds of map-object action, stored as bytes. NotDefined is 0, so an unset value reads as
        /// NotDefined.
        /// </summary>
        public enum GeoObjectActionType : byte
        {
            [System.ComponentModel.Description("Not Defined")]
            NotDefined = 0,

            [System.ComponentModel.Description("Add New")]
            AddNew = 1,

            [System.ComponentModel.Description("Associate")]
            Associate = 2,

            [System.ComponentModel.Description("Re-associate")]
            Reassociate = 3,

            [System.ComponentModel.Description("Remove Association")]
            RemoveAssociation = 4,

            [System.ComponentModel.Description("Remove From Map")]
            RemoveFromMap = 5,

            [System.ComponentModel.Description("Break")]
            Break = 6,

            [System.ComponentModel.Description("Custom")]
            Custom = 7,

            [System.ComponentModel.Description("Show Details")]
            ShowDetails = 8,

            [System.ComponentModel.Description("Merge")]
            Merge = 9,

            [System.ComponentModel.Description("Attribute Editor")]
            AttributeEditor = 10,

            // Older spellings; each repeats its target's Description.
            [System.ComponentModel.Description("Not Defined")]
            None = NotDefined,

            [System.ComponentModel.Description("Re-associate")]
            ReAssociate = Reassociate,

            [System.ComponentModel.Description("Show Details")]
            Detail = ShowDetails
        }

        /// <summary>
        /// IMergeOperation.Merge uses None as its default way when no way is given, alongside a
        /// null candidate.
        /// </summary>
        public enum MergeWay : byte
        {
            [System.ComponentModel.Description("None")]
            None = 0,

            [System.ComponentModel.Description("Start with start")]
            StartStart = 1,

            [System.ComponentModel.Description("Start with end")]
            StartEnd = 2,

            [System.ComponentModel.Description("End with start")]
            EndStart = 3,

            [System.ComponentModel.Description("End with end")]
            EndEnd = 4,

            // Older spellings; each repeats its target's Description.
            [System.ComponentModel.Description("None")]
            Undefined = None,

            // Named from the selected line's side and the candidate ("this") line's side.
            [System.ComponentModel.Description("Start with start")]
            StartOfSelectedToStartsOfThis = StartStart,

            [System.ComponentModel.Description("Start with end")]
            StartOfSelectedToEndsOfThis = StartEnd,

            [System.ComponentModel.Description("End with start")]
            EndOfSelectedToStartsOfThis = EndStart,

            [System.ComponentModel.Description("End with end")]
            EndOfSelectedToEndsOfThis = EndEnd,

            // Junction = the selected line's end that is joined (Left = first point, Right = last
            // point); Element = the candidate's end that is joined (Left = first, Right = last).
            [System.ComponentModel.Description("Start with start")]
            LeftJunctionLeftElement = StartStart,

            [System.ComponentModel.Description("Start with end")]
            LeftJunctionRightElement = StartEnd,

            [System.ComponentModel.Description("End with start")]
            RightJunctionLeftElement = EndStart,

            [System.ComponentModel.Description("End with end")]
            RightJunctionRightElement = EndEnd
        }
    }
}
