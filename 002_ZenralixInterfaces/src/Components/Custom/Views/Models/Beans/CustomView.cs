using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
    {
    /// <summary>
    /// Класс представлений и его опций.
    /// </summary>
    [DataContract]
    public class CustomView : CustomResource
        {
        #region Constant

        /// <summary>
        /// Ключ названия.
        /// </summary>
        protected const string KeyName = "name";
        /// <summary>
        /// Ключ для алиаса.
        /// </summary>
        protected const string KeyAlias = "alias";
        /// <summary>
        /// Ключ Макета.
        /// </summary>
        protected const string KeyLayout = "layout";
        /// <summary>
        /// Ключ Фильтра.
        /// </summary>
        protected const string KeyFilter = "filter";
        /// <summary>
        /// Ключ Правила видимости.
        /// </summary>
        protected const string KeyVisibilityRule = "visibility_rule";
        /// <summary>
        /// Ключ Отображения.
        /// </summary>
        protected const string KeyVisible = "visible";

        /// <summary>
        /// Ключ Условия активности.
        /// </summary>
        protected const string KeyConditionScript = "condition_script";

        /// <summary>
        /// Ключ Типа.
        /// </summary>
        protected const string KeyType = "type";

        /// <summary>
        /// Ключ Порядка.
        /// </summary>
        protected const string KeyOrder = "order";

        /// <summary>
        /// Ключ Флага Быстрые легенды.
        /// </summary>
        protected const string KeyQuickLegend = "quick_legend";

        /// <summary>
        /// Ключ Наличия на карте.
        /// </summary>
        protected const string KeySearchOnMap = "search_on_map";

        //User Appearance
        protected const string KeyAppearance = "appearance";
        /// <summary>
        /// Keys without a doc comment follow the same rule: each is the JSON name of the field with
        /// the same suffix.
        /// </summary>
        protected const string KeyEditable = "editable";
        protected const string KeyCellEditEnabled = "cell_edit_enabled";
        protected const string KeyDisplayEditIcon = "display_edit_icon";
        //For view cards upon click on a site or an activity.
        protected const string KeyCanOpenForm = "can_open_form";

        protected const string KeyReportAlias = "report_alias";

        protected const string KeyShowActionsOnGrid = "show_actions_on_grid";

        protected const string KeyDefaultView = "default_view";

        /// <summary>
        /// Дополнительные представления, которые отображаются как дочерние.
        /// </summary>
        protected const string KeyChildViews = "child_views";

        #endregion Constant

        #region Fields

        /// <summary>
        /// Наименование представления.
        /// </summary>
        [DataMember(Name = KeyName)]
        protected string _name;
        /// <summary>
        /// Алиас.
        /// </summary>
        [DataMember(Name = KeyAlias)]
        protected string _alias;
        /// <summary>
        /// Ключ Макета.
        /// </summary>
        [DataMember(Name = KeyLayout)]
        protected CustomViewLayout _layout;
        /// <summary>
        /// Ключ Фильтра.
        /// </summary>
        [DataMember(Name = KeyFilter)]
        protected CustomViewFilter _filter;
        /// <summary>
        /// Ключ скриптовой системы видимости.
        /// </summary>
        [DataMember(Name = KeyVisibilityRule)]
        protected string _scriptVisibilityRule;
        /// <summary>
        /// Ключ Отображения.
        /// </summary>
        [DataMember(Name = KeyVisible)]
        protected bool _visible;
        /// <summary>
        /// Ключ Условия активности.
        /// </summary>
        [DataMember(Name = KeyConditionScript)]
        protected string _conditionScript;
        /// <summary>
        /// Ключ Типа.
        /// </summary>
        [DataMember(Name = KeyType)]
        protected CustomViewType _viewType;
        /// <summary>
        /// Ключ Порядка.
        /// </summary>
        [DataMember(Name = KeyOrder)]
        protected int _order;
        /// <summary>
        /// Ключ Флага Быстрые легенды.
        /// </summary>
        [DataMember(Name = KeyQuickLegend)]
        protected bool _quickLegend;
        /// <summary>
        /// Ключ Наличия на карте.
        /// </summary>
        [DataMember(Name = KeySearchOnMap)]
        protected SearchOnMapStates _searchOnMap;

        //User Appearance
        [DataMember(Name = KeyAppearance)]
        protected int _appearance;
        /// <summary>
        /// These appearance settings are filled only from serialized data; their setters throw.
        /// </summary>
        [DataMember(Name = KeyEditable)]
        protected bool _isEditable;
        [DataMember(Name = KeyCellEditEnabled)]
        protected string _cellEditCondition;
        [DataMember(Name = KeyDisplayEditIcon)]
        protected bool _displayEditIcon;
        //For user view cards upon click on a site or an activity.
        [DataMember(Name = KeyCanOpenForm)]
        protected bool? _canOpenForm;

        [DataMember(Name = KeyReportAlias)]
        protected string _reportAlias;

        [DataMember(Name = KeyShowActionsOnGrid)]
        protected bool _showActionsOnGrid;

        [DataMember(Name = KeyDefaultView)]
        protected string _defaultView;

        /// <summary>
        /// Ключ для цепочек дополнительных представлений.
        /// </summary>
        [DataMember(Name = KeyChildViews)]
        protected IList<CustomChildView> _childViews;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Like most properties here the setter throws; only Name is writable after
        /// deserialization.
        /// </summary>
        public string ScriptVisibilityRule
            {
            get { return _scriptVisibilityRule; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Макет.
        /// </summary>
        public CustomViewLayout Layout
            {
            get { return _layout; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Фильтр.
        /// </summary>
        public CustomViewFilter Filter
            {
            get { return _filter; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Наименование.
        /// </summary>
        public string Name
            {
            get { return _name; }
            // The only writable property in this class.
            set { _name = value; }
            }

        /// <summary>
        /// Reads and writes of _viewType through CustomViewTypeConverter use comma-separated
        /// descriptions, so combined flags are allowed.
        /// </summary>
        public CustomViewType ViewType
            {
            get { return _viewType; }
            set { throw new InvalidOperationException(); }
            }

        public bool Visible
            {
            get { return _visible; }
            set { throw new InvalidOperationException(); }
            }

        public string ConditionScript
            {
            get { return _conditionScript; }
            set { throw new InvalidOperationException(); }
            }

        public int Order
            {
            get { return _order; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Флаг быстрых легенд.
        /// </summary>
        public bool QuickLegend
            {
            get { return _quickLegend; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Необходимость в наличии на карте.
        /// </summary>
        public SearchOnMapStates SearchOnMap
            {
            get { return _searchOnMap; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Алиас.
        /// </summary>
        public string Alias
            {
            get { return _alias; }
            set { throw new InvalidOperationException(); }
            }

        //User Appearance
        public int Appearance
            {
            get { return _appearance; }
            set { throw new InvalidOperationException(); }
            }

        public bool IsEditable
            {
            get { return _isEditable; }
            set { throw new InvalidOperationException(); }
            }

        public string CellEditCondition
            {
            get { return _cellEditCondition; }
            set { throw new InvalidOperationException(); }
            }

        public bool DisplayEditIcon
            {
            get { return _displayEditIcon; }
            set { throw new InvalidOperationException(); }
            }

        //For user view cards upon click on a site or an activity.
        public bool CanOpenForm
            {
            // A missing can_open_form value counts as true, so forms open unless the data
            // explicitly disables them.
            get { return _canOpenForm ?? true; }
            set { throw new InvalidOperationException(); }
            }

        public string ReportAlias
            {
            get { return _reportAlias; }
            set { throw new InvalidOperationException(); }
            }

        public bool ShowActionsOnGrid
            {
            get { return _showActionsOnGrid; }
            set { throw new InvalidOperationException(); }
            }

        public string DefaultView
            {
            get { return _defaultView; }
            set { throw new InvalidOperationException(); }
            }

        public IList<CustomChildView> ChildViews
            {
            // May be null when the data has no child_views key; callers must check before
            // iterating.
            get { return _childViews; }
            set { throw new InvalidOperationException(); }
            }
        #endregion Properties
        }
    }
