/*
 * Declares a map presenter that, after Load with object, view, embedded object, record and parent
 * form ids, sends map content as a raw string plus a flag through DrawGeoJsonRaw. It drives the
 * legend, hover tools, loading, messages and navigation through settable delegates. Gesture
 * handlers bring taps, long presses and drag ends back in. The line handlers address a feature's
 * vertices and midpoints by index, so line editing can be done on the map.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters
{
    public interface IMapCo2PresenterOptimized
    {
        bool InDrawingMode { get; }
        bool CanShowContextMenu { get; }

        Action<string, bool> DrawGeoJsonRaw { get; set; }
        Action<IList<GeoLegendSection>> DrawLegend { get; set; }
        Action<BoundingBox> ShowInitialPosition { get; set; }
        Action<string, string, bool> UpdateTitle { get; set; }
        Action<string> StartLoading { get; set; }
        Action StopLoading { get; set; }
        Action<string> ShowError { get; set; }
        Action<string> ShowInfo { get; set; }
        Action<Coordinates, IList<MapActionItemContext>> ShowPopup { get; set; }
        Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; }
        Action<int, int, int, CustomInstance> OpenForm { get; set; }
        Action<int, int, string> OpenView { get; set; }
        Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }

        Action<AppearanceOptions> ApplyAppearanceOptions { get; set; }
        /// <summary>
        /// Hover tools arrive as a list of lists, so the host receives them already grouped.
        /// </summary>
        Action<IList<IList<HoverToolsItem>>> BuildHoverTools { get; set; }

        /// <summary>
        /// The cursor, snapping and selection delegates let the presenter set the map's editing
        /// state directly.
        /// </summary>
        Action<double, double> ShowLineDrawingCursor { get; set; }
        Action HideLineDrawingCursor { get; set; }
        Action<bool> SetSnappingEnabled { get; set; }
        Action<string> SelectMapFeature { get; set; }
        Action DeselectMapFeature { get; set; }

        Action GoBack { get; set; }
        Action CancelCurrentAction { get; set; }

        void Load(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId);
        
        void HandleTap(string id, Coordinates coordinates);
        void HandleTap(Coordinates coordinates);
        
        void HandleLongPress(string id, Coordinates coordinates);
        
        void HandleDragEnd(string id, Coordinates coordinates);

        void HandleLineVertexTap(string featureId, int vertexIndex, Coordinates coordinates);

        void HandleLineMidpointTap(string featureId, int midpointIndex, Coordinates coordinates);

        void HandleLineVertexDragEnd(string featureId, int vertexIndex, Coordinates coordinates);

        /// <summary>
        /// Unlike the vertex handlers, this passes the feature's whole new coordinate list instead
        /// of one index and point.
        /// </summary>
        void HandleLineMidpointDragEnd(string featureId, IList<Coordinates> newCoords);
    }
}
