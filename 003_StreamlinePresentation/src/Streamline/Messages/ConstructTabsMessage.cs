/*
 * A messenger message whose boolean value defaults to true when no argument is given.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Streamline.Messages;

public class ConstructTabsMessage(bool needShowStartPage = true) : ValueChangedMessage<bool>(needShowStartPage);
