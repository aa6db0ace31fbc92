/*
 * Subclasses Entry with an empty constructor and adds no members of its own.
 */
namespace Streamline.Presentation.UI.Controls;

public class SecureEntry : Entry {
    public SecureEntry() {
    }
}
