/*
 * Declares a map presenter. Load receives object, view, embedded object, record and parent form
 * ids. The presenter then works the map through settable delegates that draw, add, remove or
 * highlight geo objects, build the legend and hover tools, report loading and messages, and open
 * forms or views. Tap, long-press, selection and move calls bring the user's gestures back in,
 * keyed by a geo object id where the gesture hit an object. Geometry helpers are delegates too, so
 * the host's map code supplies touch size, distances and polygon containment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters
{
    public interface IMapCo2Presenter
    {
        bool InDrawingMode { get; }
        bool CanShowContextMenu { get; }

        Action<IList<GeoObject>> DrawGeoJsonObjects { get; set; }
        Action<GeoObject> AddGeoJsonObject { get; set; }
        Action<GeoObject> RemoveGeoJsonObject { get; set; }
        Action<GeoObject> UpdateHighlightedObject { get; set; }
        Action<IList<GeoLegendSection>> DrawLegend { get; set; }
        Action<IList<HoverToolsItem>> BuildHoverTools { get; set; }
        Action<BoundingBox> ShowInitialPosition { get; set; }
        Action<string, string, bool> UpdateTitle { get; set; }
        Action StartLoading { get; set; }
        Action StopLoading { get; set; }
        Action<string> ShowError { get; set; }
        Action<string> ShowInfo { get; set; }
        Action<Coordinates, IList<MapActionItemContext>> ShowPopup { get; set; }
        /// <summary>
        /// Returns a diameter in meters for a given point; the host computes it.
        /// </summary>
        Func<Coordinates, double> TouchDiameterInMetersFrom { get; set; }
        /// <summary>
        /// Takes a vertex list and a point and returns a double with a Coordinates, bundled in one
        /// Tuple.
        /// </summary>
        Func<IList<Coordinates>, Coordinates, Tuple<double, Coordinates>> DistanceToPoint { get; set; }
        Func<IList<Coordinates>, Coordinates, bool> IsPointInsidePolygon { get; set; }

        Action<int, int, int, CustomInstance> OpenForm { get; set; }
        Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; }
        Action<int, int, string> OpenView { get; set; }
        Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
        Action<AppearanceOptions> ApplyAppearanceOptions { get; set; }
        Action GoBack { get; set; }
        Action CancelCurrentAction { get; set; }

        void Load(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId);

        void SetSelected(IList<Tuple<string, bool>> geoObjectIds, bool isSelected);

        void SetSelectedGeoObjectVertex(string geoObjectId, int vertexIndex, Coordinates vertexCoordinates);
        
        /// <summary>
        /// points is a params collection, so callers may pass coordinates one by one or as a list;
        /// the updated GeoObject comes back as an awaited result.
        /// </summary>
        Task<GeoObject> MoveGeoObject(string id, params IList<Coordinates> points);

        void HandleTap(Coordinates coordinates);
        /// <summary>
        /// The overload with an id is for gestures on a known geo object; the one with only
        /// coordinates is for empty map space.
        /// </summary>
        void HandleTap(string id, Coordinates coordinates);

        void HandleLongPress(Coordinates coordinates);
        void HandleLongPress(string id, Coordinates coordinates);
    }
}
