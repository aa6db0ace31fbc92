/*
 * Loads grid data through a dispatcher-backed command whenever the navigation value coId changes,
 * stores the result and rebinds the page to a GridViewModel built from it. The CoId setter starts
 * the load without awaiting it. When the result arrives, the LoadedData setter replaces
 * BindingContext, so later bindings resolve against the view model rather than the page.
 */
using Streamline.Application.UseCases.GridView;
using Streamline.Application.UseCases.TableSelection;
using Streamline.Presentation.Application.RequestDispatcher;
using Streamline.Presentation.Commands;
using Streamline.Presentation.Interfaces;
using Streamline.Presentation.UI.Utils;
using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages
{
	[QueryProperty(nameof(CoId), "coId")]
	public partial class GridViewPage : ContentPage
	{
		public GridViewPage(LoadGridDataCommand loadGridDataCommand, IRequestDispatcher dispatcher)
		{
			InitializeComponent();
			LoadDataCommand = loadGridDataCommand;
			_dispatcher = dispatcher;

			BindingContext = this;

			LoadDataCommand = new LoadGridDataCommand(dispatcher);
			LoadTableCommand = new LoadTableCommand(dispatcher);

			// Navigation applies "coId" after construction and the CoId setter loads then; here a
			// load runs only if CoId already holds a value.
			if (!string.IsNullOrEmpty(CoId))
				_ = LoadDataAsync(HideCode, Session, TableType, CoId);
		}

		private readonly IRequestDispatcher _dispatcher;

		public LoadGridDataCommand LoadDataCommand { get; }
		public LoadTableCommand LoadTableCommand { get; }
		public string TableType
		{
			// A null table type reads as empty, so the query and the heading never receive null.
			get => _tableType ?? string.Empty;
			set => _tableType = value;
		}

		public GridDataUseCaseResult? LoadedData
		{
			get => _loadedData;
			set
			{
				_loadedData = value;
				// Every assignment, including null, builds a new view model and rebinds the page.
				UpdateViewModel();
			}
		}
		public async Task<GridDataUseCaseResult?> LoadDataAsync(bool hideCode, string sessionId, string? tableTypeName, string coId)
		{
			var query = new GridDataUseCaseQuery(HideCode, Session, TableType, CoId);
			// The result is stored through LoadedData, which rebinds the page before the heading
			// text is set.
			LoadedData = await LoadDataCommand.ExecuteAsync(query);
			GridNameText.Text = $"Вы выбрали {TableType}";
			return LoadedData;
		}
		public Task LoadTableAsync(string? tableType)
		{
			return Task.CompletedTask;
		}

		public string CoId
		{
			get => _coId;
			set
			{
				// Assigning the same value again is ignored, so a repeated coId does not reload.
				if (_coId != value)
				{
					// The field is set before the load because LoadDataAsync reads CoId back from
					// the property. Both tasks are started without awaiting, so the setter returns
					// at once.
					_coId = value;

					// Вызов при изменении параметра CoId
					_ = LoadDataAsync(HideCode, Session, TableType, CoId);
					_ = LoadTableAsync(TableType);
				}
			}
		}

		private void UpdateViewModel()
		{
			var viewModel = new GridViewModel(LoadedData);
			BindingContext = viewModel;
		}
	}
}
