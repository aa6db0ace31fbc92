/*
 * Names one layer group and the layer names chosen in it. SyncMapArea sends a list of these as its
 * layers. The private fields hold the DataMember attributes and the properties only pass through
 * to them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map
{
    [DataContract]
    public class SelectedMapGroup
    {
        private const string KeyGroup  = "group";
        private const string KeyLayers = "layers";
        
        [DataMember(Name = KeyGroup)]
        private string _group;
        
        [DataMember(Name = KeyLayers)]
        private IList<string> _layers;

        public string Group
        {
            get => _group;
            set => _group = value;
        }

        public IList<string> Layers
        {
            get => _layers;
            set => _layers = value;
        }
    }
}
