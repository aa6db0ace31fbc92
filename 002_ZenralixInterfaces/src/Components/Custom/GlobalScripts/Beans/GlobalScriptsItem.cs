using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans
{
    /// <summary>
    /// A global script entry filled only from JSON; every public setter throws, so the values can
    /// change only through the protected fields.
    /// </summary>
    [DataContract]
    public class GlobalScriptsItem
    {
        private const string KeyId           = "id";
        private const string KeyActive       = "active";
        private const string KeyName         = "name";
        private const string KeyLoadOnDemand = "load_on_demand";
        private const string KeyNeedsInclude = "needs_include";
        private const string KeyDescription  = "description";
        private const string KeyScript       = "script";
         
        [DataMember(Name = KeyId)]
        protected int _id;
        
        [DataMember(Name = KeyActive)]
        protected bool _active;

        [DataMember(Name = KeyName)]
        protected string _name;

        /// <summary>
        /// Это поле должен писать SDK
        /// </summary>
        [DataMember(Name = KeyLoadOnDemand)]
        protected bool? _loadOnDemand;
        
        /// <summary>
        /// Это поле должен выставлять Broker
        /// </summary>
        [DataMember(Name = KeyNeedsInclude)]
        protected bool? _needsInclude;

        [DataMember(Name = KeyDescription)]
        protected string _description;

        [DataMember(Name = KeyScript)]
        protected string _script;
        
        public int Id
        {
            get => _id;
            //Этот идентификатор приходит клиенту из JSON-массива, и это проперти используется 
            //только при десериализации.
            //Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }

        public bool Active
        {
            get => _active;
            //Это проперти используется только при десериализации. Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }

        public string Name
        {
            get => _name;
            //Это проперти используется только при десериализации. Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }

        public bool LoadOnDemand
        {
            // needs_include wins over load_on_demand when both are present; when neither comes,
            // the result is true. For example, needs_include=false with load_on_demand=true gives
            // false.
            get => _needsInclude ?? _loadOnDemand ?? true;
            //Это проперти используется только при десериализации. Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }

        public string Description
        {
            get => _description;
            //Это проперти используется только при десериализации. Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }

        public string Script
        {
            get => _script;
            //Это проперти используется только при десериализации. Но сеттер, тем не менее, должен быть. 
            set => throw new InvalidOperationException();
        }
    }
}
