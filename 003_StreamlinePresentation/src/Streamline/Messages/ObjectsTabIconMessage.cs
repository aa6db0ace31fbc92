using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Streamline.Messages;

/// <summary>
/// Asks for the objects tab to show the FontAwesome icon of the object being opened; null gives
/// the tab its own icon back.
/// </summary>
public class ObjectsTabIconMessage(string? faIcon) : ValueChangedMessage<string?>(faIcon);
