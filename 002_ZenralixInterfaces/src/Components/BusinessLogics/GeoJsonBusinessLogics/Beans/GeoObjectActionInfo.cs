/*
 * Describes one action for a map object: its title, action type, optional callback and numeric id.
 */
using System;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

public class GeoObjectActionInfo
{
    public string Title { get; set; }
    public GeoObjectActionType Type { get; set; }
    public Action? Action { get; set; }
    public int ActionId { get; set; }
}
