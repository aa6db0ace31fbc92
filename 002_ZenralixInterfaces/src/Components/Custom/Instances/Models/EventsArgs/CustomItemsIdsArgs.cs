/*
 * Immutable event data naming one item by its co_id and item id, both fixed at construction.
 */
using System;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;

public class CustomItemsIdsArgs : EventArgs
{
    public int CoId { get; }
    public int ItemId { get; }

    public CustomItemsIdsArgs(int coId, int itemId)
    {
        CoId = coId;
        ItemId = itemId;
    }
}
