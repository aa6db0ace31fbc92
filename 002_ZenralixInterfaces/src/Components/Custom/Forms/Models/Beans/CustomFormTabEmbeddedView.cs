/*
 * A reference from a form column to an embedded view: a type read as a string and mapped to
 * CustomFormTabEmbeddedViewType, plus optional model and view ids. A hook converts the string to
 * the enum after deserialization, and another turns the enum back into its description before
 * serialization.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormTabEmbeddedView
    {
        private const string KeyType = "type";
        private const string KeyModelId = "model";
        private const string KeyViewId = "view";

        [DataMember(Name = KeyType)]
        private string _typeStr = null!;
        protected CustomFormTabEmbeddedViewType _type;

        /// <summary>
        /// Both ids are nullable, so an absent "model" or "view" key reads as null rather than 0.
        /// </summary>
        [DataMember(Name = KeyModelId)]
        protected int? _modelId;

        [DataMember(Name = KeyViewId)]
        protected int? _viewId;

        #region Custom Serialization

        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            try
            {
                // Any exception from the lookup sets the type to Unknown instead of ending
                // deserialization.
                _type = _typeStr.GetValueFromDescription<CustomFormTabEmbeddedViewType>();
            }
            catch (System.Exception)
            {
                _type = CustomFormTabEmbeddedViewType.Unknown;
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // When the enum value yields no description, Unknown's description is written instead.
            _typeStr = _type.GetDescription() ?? CustomFormTabEmbeddedViewType.Unknown.GetDescription()!;
        }

        #endregion

        #region Properties

        public CustomFormTabEmbeddedViewType Type
        {
            get => _type;
            set => throw new System.InvalidOperationException();
        }

        public int? ModelId
        {
            get => _modelId;
            set => throw new System.InvalidOperationException();
        }

        public int? ViewId
        {
            get => _viewId;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
