using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Streamline.Messages;

/// <summary>
/// Sent after the interface language setting changed; carries the new language acronym.
/// </summary>
public class LanguageChangedMessage(string newLanguage) : ValueChangedMessage<string>(newLanguage)
{
    public string NewLanguage => Value;
}
