/*
 * Names the two view kinds, each with its display name as a Description.
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

public enum CustomInstanceViewType
{
    [Description("Grid")] Grid,
    [Description("Related")] Related //Вью-ссылка
}
