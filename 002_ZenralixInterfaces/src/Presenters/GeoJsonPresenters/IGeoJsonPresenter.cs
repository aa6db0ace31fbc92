/*
 * Presents the GeoJSON map objects of one record field, loaded by RequestGeoJsonObjects. The view
 * assigns callbacks to draw, update and remove objects, build the legend and hover tools, and show
 * context views, popups and confirmations. Further callbacks open association, quick association
 * and form screens. Taps, long presses, drags and legend switches come back through HandleTap,
 * HandleLongPress, OnDrag and OnLegendItemsSwitched. Geometry comes from the view through the Func
 * properties: a touch diameter in meters at a coordinate, a distance from a coordinate list to a
 * point, and the closest point of such a list.
 */
using System;
using System.Collections.Generic;

using GeoJson.Net;

using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters
{
	public interface IGeoJsonPresenter
	{
		bool CanEditGeoObject { get; }
		
		Action StartLoading { get; set; }
		Action StopLoading { get; set; }
		Action<string> ShowInfoToast { get; set; }
		Action<IList<GeoObject>> DrawGeoJsonObjects { get; set; }
		Action<IList<GeoObject>> UpdateGeoJsonObjects { get; set; }
		Action<GeoObject> RemoveGeoJsonObject { get; set; }
		Action<IList<GeoLegendItem>> BuildLegendItems { get; set; }
		Action<IList<HoverToolsItem>> BuildHoverTools { get; set; }
		Action<GeoObjectContextItem> ShowContextView { get; set; }
		Action HideContextView { get; set; }
		Action<string, Action, Action> ConfirmAction { get; set; }

		Action<Coordinates, IList<GeoObjectContextActionItem>> ShowPopup { get; set; }
		Action<int, GeoJSONObjectType, bool> OpenAssociation { get; set; }
		Action<int, int> OpenQuickAssociation { get; set; }
		Action<int, int, int> OpenAssociationForm { get; set; }
		Action<int, int, Action> OpenForm { get; set; }
		Func<Coordinates, double> TouchDiameterInMetersFrom { get; set; }
		Func<IList<Coordinates>, Coordinates, double> DistanceToPoint { get; set; }
		Func<IList<Coordinates>, Coordinates, Coordinates> ClosestPointToPoint { get; set; }
		
		void RequestGeoJsonObjects(int id, int coId, int ciId, int fieldId, bool isReadOnly);
		void OnLegendItemsSwitched(IList<GeoLegendItem> legendItems);
		void HandleTap(Coordinates tap);
		void HandleLongPress(Coordinates coordinates);
		void OnDrag(IList<GeoObject> geoObjects);
	}
}
