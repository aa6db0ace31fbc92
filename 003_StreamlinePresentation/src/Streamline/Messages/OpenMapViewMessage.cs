using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Streamline.Messages;

/// <summary>
/// Asks for a map view of an object to be opened with the given conditions, layers and mode,
/// centred on a record when MapRecord is set, and opening forms in the given mode.
/// </summary>
public class OpenMapViewMessage(int coId, int viewId, string conditions, string mapLayers, string mapMode, int mapRecord, FormModes formMode)
{
    public int CoId { get; } = coId;

    public int ViewId { get; } = viewId;

    public string Conditions { get; } = conditions;

    public string MapLayers { get; } = mapLayers;

    public string MapMode { get; } = mapMode;

    public int MapRecord { get; } = mapRecord;

    public FormModes FormMode { get; } = formMode;
}
