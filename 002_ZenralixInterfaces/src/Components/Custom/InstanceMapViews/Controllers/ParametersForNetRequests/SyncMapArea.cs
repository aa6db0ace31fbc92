/*
 * Request parameters for syncing one map view over a rectangular area. They carry the view id and
 * CoId, the south-west and north-east corners, filter conditions, the layer selection, a hash, a
 * search string and paging values. The private fields hold the DataMember attributes and the
 * public properties only pass through to them. The constant on each field sets its wire key, and
 * several of those keys differ from the property names.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers.ParametersForNetRequests
{
    /// <summary>
    /// Параметры запроса
    /// </summary>
    [DataContract]
    public class SyncMapArea
    {
        private const string KeyId         = "id";
        private const string KeyCoId       = "co_id";
        private const string KeyLeftBottom = "left_bottom";
        private const string KeyRightTop   = "right_top";
        private const string KeyConditions = "conditions";
        private const string KeyMapLayers  = "sysdef_maplayers";
        private const string KeyHash       = "hash";
        private const string KeyLayers     = "layers";
        private const string KeyQuery      = "search";
        private const string KeyLimit      = "limit";
        private const string KeyOffset     = "offset";

        /// <summary>
        /// ViewId is sent under the plain key "id", not under a key that names the view.
        /// </summary>
        [DataMember(Name = KeyId)]
        private int _viewId;

        [DataMember(Name = KeyCoId)]
        private int _coId;

        /// <summary>
        /// SouthWest goes out as left_bottom and NorthEast as right_top. Both corners are
        /// MapPointParams, so each is serialized as a nested latitude and longitude pair.
        /// </summary>
        [DataMember(Name = KeyLeftBottom)]
        private MapPointParams _southWest;

        [DataMember(Name = KeyRightTop)]
        private MapPointParams _northEast;

        [DataMember(Name = KeyConditions)]
        private string _conditions;

        /// <summary>
        /// MapLayers is a single string under sysdef_maplayers. It is kept apart from the
        /// structured Layers list.
        /// </summary>
        [DataMember(Name = KeyMapLayers)]
        private string _mapLayers;

        [DataMember(Name = KeyHash)]
        private string _hash;

        [DataMember(Name = KeyLayers)]
        private IList<SelectedMapGroup> _layers;

        /// <summary>
        /// Query is sent under the key "search".
        /// </summary>
        [DataMember(Name = KeyQuery)]
        private string _query;
        
        /// <summary>
        /// Limit is a plain int and goes out as 0 when not set. Offset is nullable, so an unset
        /// offset stays distinct from 0.
        /// </summary>
        [DataMember(Name = KeyLimit)]
        private int _limit;
        
        [DataMember(Name = KeyOffset)]
        private int? _offset;

        public int ViewId
        {
            get => _viewId;
            set => _viewId = value;
        }

        public int CoId
        {
            get => _coId;
            set => _coId = value;
        }

        public MapPointParams SouthWest
        {
            get => _southWest;
            set => _southWest = value;
        }

        public MapPointParams NorthEast
        {
            get => _northEast;
            set => _northEast = value;
        }

        public string Conditions
        {
            get => _conditions;
            set => _conditions = value;
        }

        public string MapLayers
        {
            get => _mapLayers;
            set => _mapLayers = value;
        }

        public string Hash
        {
            get => _hash;
            set => _hash = value;
        }

        public IList<SelectedMapGroup> Layers
        {
            get => _layers;
            set => _layers = value;
        }

        public string Query
        {
            get => _query;
            set => _query = value;
        }

        public int Limit
        {
            get => _limit;
            set => _limit = value;
        }

        public int? Offset
        {
            get => _offset;
            set => _offset = value;
        }
    }
}
