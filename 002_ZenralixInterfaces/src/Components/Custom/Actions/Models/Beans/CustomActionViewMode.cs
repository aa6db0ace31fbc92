/*
 * A set of seven independent flags naming the views an action appears in, each read from its own
 * boolean key. ToString reports one flag by priority. Contains checks that all of another mode's
 * flags are present here. Equals checks for any shared flag, not for identical flags.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
  [DataContract]
  public class CustomActionViewMode
  {
    private const string KeyRtl = "rtl";
    private const string KeyMainView = "main_view";
    private const string KeyRelatedView = "related_view";
    private const string KeyEmbeddedView = "embedded_view";
    private const string KeyAttachmentView = "attachment_view";
    private const string KeyReferenceView = "reference_view";
    private const string KeyGlobalReferenceView = "global_reference_view";

    [DataMember(Name = KeyRtl)]
    public bool Rtl;

    [DataMember(Name = KeyMainView)]
    public bool MainView;
    
    [DataMember(Name = KeyRelatedView)]
    public bool RelatedView;
    
    [DataMember(Name = KeyEmbeddedView)]
    public bool EmbeddedView;

    [DataMember(Name = KeyAttachmentView)]
    public bool AttachmentView;

    [DataMember(Name = KeyReferenceView)]
    public bool ReferenceView;

    [DataMember(Name = KeyGlobalReferenceView)]
    public bool GlobalReferenceView;

    /// <summary>
    /// Returns the key of the first set flag in declaration order, so a mode with both MainView and
    /// EmbeddedView set prints "main_view"; with no flag set it returns an empty string.
    /// </summary>
    public override string ToString()
    {
      if (Rtl)
        return KeyRtl;
      if (MainView)
        return KeyMainView;
      if (RelatedView)
        return KeyRelatedView;
      if (EmbeddedView)
        return KeyEmbeddedView;
      if (AttachmentView)
        return KeyAttachmentView;
      if (ReferenceView)
        return KeyReferenceView;
      if (GlobalReferenceView)
        return KeyGlobalReferenceView;
      return string.Empty;
    }

    /// <summary>
    /// True when every flag set in other is also set here; a null other counts as contained.
    /// Example: this has MainView and RelatedView and other has RelatedView, giving true; if other
    /// has Rtl, the result is false.
    /// </summary>
    public bool Contains(CustomActionViewMode other)
    {
      if (other == null)
        return true;
      if (other.Rtl && !Rtl)
        return false;
      if (other.MainView && !MainView)
        return false;
      if (other.RelatedView && !RelatedView)
        return false;
      if (other.EmbeddedView && !EmbeddedView)
        return false;
      if (other.AttachmentView && !AttachmentView)
        return false;
      if (other.ReferenceView && !ReferenceView)
        return false;
      if (other.GlobalReferenceView && !GlobalReferenceView)
        return false;
      return true;
    }

    /// <summary>
    /// Equality here means overlap: two modes are equal when at least one flag is set in both.
    /// MainView against MainView plus Rtl gives true, and a mode with no flags set equals nothing,
    /// itself included.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (!(obj is CustomActionViewMode))
        return false;

      var other = (CustomActionViewMode) obj;

      if (Rtl && other.Rtl)
        return true;
      if (MainView && other.MainView)
        return true;
      if (RelatedView && other.RelatedView)
        return true;
      if (EmbeddedView && other.EmbeddedView)
        return true;
      if (AttachmentView && other.AttachmentView)
        return true;
      if (ReferenceView && other.ReferenceView)
        return true;
      if (GlobalReferenceView && other.GlobalReferenceView)
        return true;
      return false;
    }
  }
}
