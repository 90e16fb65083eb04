/*
 * Code-behind for a WPF explorer grid that MvvmCross binds one way to an ExplorerViewModel's
 * Repository and ContentType. Column setup waits on two one-shot gates: the ContentType setter
 * opens one and the grid's first non-zero width opens the other. Once both are open, the persisted
 * column settings for the current viewName are loaded, and their widths, order and visibility are
 * applied on the dispatcher. Ctrl, Shift and checkbox clicks build multiSelectItems, and each
 * change is pushed to the model through setSelectedItemsCommand. Plain clicks select the row after
 * a short cancellable delay, so a drag can start first. Column resizes, reorders and window
 * resizes keep the last visible column filling the remaining width, then save widths and order
 * under viewName.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Converters;
using Dratanor.ConnectionManager.Wpf.Extensions;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.UserControls;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Localization;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Wpf.Views
{
	[TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", ContextTab = true, OpenNewTab = false)]
	public partial class ExplorerView : MvxWpfView, IColumnFilter
	{
		/// <summary>
		/// Resolved once for the type from the MvvmCross IoC container; every text here is read
		/// from the "ExplorerViewModel" section.
		/// </summary>
		private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

		private readonly TaskCompletionSource<bool> layoutUpdatedTask = new TaskCompletionSource<bool>();
		/// <summary>
		/// One-shot gate completed by the first ContentType assignment that sets a viewName.
		/// Callers check Status before SetResult, because completing a TaskCompletionSource twice
		/// throws.
		/// </summary>
		private readonly TaskCompletionSource<bool> contentTypeSetted = new TaskCompletionSource<bool>();
		/// <summary>
		/// One-shot gate completed by the first grid SizeChanged with a positive ActualWidth.
		/// Together with contentTypeSetted it releases InitializeColumns.
		/// </summary>
		private readonly TaskCompletionSource<bool> dataGridSizeSetted = new TaskCompletionSource<bool>();
		private readonly TaskCompletionSource<bool> bindingEnded = new TaskCompletionSource<bool>();
		/// <summary>
		/// Row index of the previous Shift/Ctrl click, used to grow or shrink a Shift range; -1
		/// means there is no previous end.
		/// </summary>
		private int prevIndex = -1;
		/// <summary>
		/// True until an anchor row exists. The first Shift-click then only sets the anchor.
		/// UnselectAllMultiselect sets it back to true.
		/// </summary>
		private bool isFirstShift = true;
		/// <summary>
		/// Key under which column settings are loaded and saved. It stays empty until ContentType
		/// picks LocalStorage, SecretServer or Root.
		/// </summary>
		private string viewName = "";
		/// <summary>
		/// Recorded by UpdateColumnsSize together with prevLastColumn, so a reload of the same view
		/// can tell which column was previously the star-sized last one.
		/// </summary>
		private string prevViewName;
		private string prevLastColumn;
		private ExplorerContentType contentType = ExplorerContentType.None;
		private DateTime lastChanged = DateTime.Now;
		private IColumnDefinitionManager columnDefinitionManager;
		private RepositoryViewModel repository;
		private MvxObservableCollection<RepositoryEntityViewModel> contentCollection;
		/// <summary>
		/// Set by the view's SizeChanged and consumed by the grid's SizeChanged, so widths are
		/// re-adjusted and saved only when the whole view was resized.
		/// </summary>
		private bool mainWindowSizeChanged = false;
		private double prevWidth;
		/// <summary>
		/// Interaction and command wrappers are all created in ExplorerGrid_Loaded and stay null
		/// before it. Only loadMoreCommand and filterChangedCommand are null-checked where they are
		/// used.
		/// </summary>
		private FocusChangedInteraction<ExplorerView, ExplorerViewModel> focusChangedInteraction;
		private ModelToViewInteraction<ExplorerView, ExplorerViewModel, ResetGridSortAndSelectionSettingsRequest> resetSettingsInteraction;
		private ModelToViewInteraction<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel> selectItemInteraction;
		private ViewToModelSimpleCommand<ExplorerView, ExplorerViewModel> loadMoreCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, string> filterChangedCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, UpdateModelSortingRequest> setSortingCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel> selectCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, List<RepositoryEntityViewModel>> setSelectedItemsCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel> addFavoriteCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel> removeFavoriteCommand;
		private ViewToModelCommand<ExplorerView, ExplorerViewModel, object> moveToSelectedCommand;

		/// <summary>
		/// The item the view treats as singly selected. It can be set before
		/// ExplorerGrid.SelectedItem, as in the delayed click path, and it decides whether drag and
		/// reset act on a single item.
		/// </summary>
		private object selectedItem;
		/// <summary>
		/// Becomes true only in ExplorerGrid_Loaded when the grid has no current item and nothing
		/// is selected. Until then SelectionChanged always takes its fallback branch.
		/// </summary>
		private bool canSelect;
		/// <summary>
		/// Window-relative mouse position recorded on the first move with the left button down. It
		/// is null whenever the button is up or a drag is already running.
		/// </summary>
		private Point? startPoint;
		/// <summary>
		/// Blocks PreviewMouseMove from starting a drag. It is set by StartDrag, by the delayed
		/// selection task and by the click that follows a context menu; every row left mouse-down
		/// clears it.
		/// </summary>
		private bool isDragging;
		/// <summary>
		/// ScrollViewer taken from the Decorator that is the grid's first visual child. SelectItem
		/// scrolls with it.
		/// </summary>
		private ScrollViewer scroll;

		private List<RepositoryEntityViewModel> multiSelectItems;
		/// <summary>
		/// Anchor row index for Shift ranges. Ctrl and checkbox toggles move it as well.
		/// </summary>
		private int initialShiftIndexSelection;
		/// <summary>
		/// Set when a row context menu opens. The next plain left click on a row clears it and
		/// passes through without selecting.
		/// </summary>
		private bool isContextMenuOpen;
		/// <summary>
		/// Cancels the pending 200 ms delayed selection of a clicked row. A new click or the start
		/// of a drag triggers the cancel.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Starts at the enum's default value, so a first ContentType equal to that default is
		/// ignored by the setter.
		/// </summary>
		private ExplorerContentType prevType;

		/// <summary>
		/// Together with lastClickTime, detects double clicks by hand: a second click on the same
		/// row within 300 ms.
		/// </summary>
		private CustomDataGridRow lastClicked;
		private DateTime? lastClickTime;


		/// <summary>
		/// Binding is applied before the texts are set. The Repository setter can then substitute
		/// the repository name into those texts. InitializeColumns is started without awaiting, and
		/// its work runs only once both gates complete.
		/// </summary>
		public ExplorerView()
		{
			InitializeComponent();
			MvxFluentBindingDescriptionSet<ExplorerView, ExplorerViewModel> set = this.CreateBindingSet<ExplorerView, ExplorerViewModel>();
			set.Bind(this).For(view => view.Repository).To(model => model.Repository).OneWay();
			set.Bind(this).For(view => view.ContentType).To(model => model.ContentType).OneWay();
			set.Apply();
			// The Repository setter fills any "{0}" placeholder in these texts with the repository
			// name.
			tbxPressConnect.Text = localization.GetText("ExplorerViewModel", "TextBlock_PressConnect");
			tbxConnecting.Text = localization.GetText("ExplorerViewModel", "TextBlock_Connecting");
			TextSource = localization.GetTextSource("ExplorerViewModel");
			InitializeColumns();
		}

		/// <summary>
		/// Waits until both the content type is known and the grid has a real width, then loads and
		/// applies the column settings. Settings must be read under the right viewName, and the
		/// widths depend on ActualWidth.
		/// </summary>
		private async Task InitializeColumns()
		{
			// The continuation runs InitColumns once both gate tasks have completed. It is not
			// guaranteed to run on the UI thread.
			await Task.WhenAll(contentTypeSetted.Task, dataGridSizeSetted.Task)
					  .ContinueWith(x => {
						  InitColumns();
					  });
		}

		/// <summary>
		/// Replaces ColumnDefinitionsFilterList with the settings stored under viewName, then
		/// applies them to the grid columns on the UI dispatcher.
		/// </summary>
		private async void InitColumns()
		{
			if (ColumnDefinitionsFilterList == null)
			{
				ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();
			}
			if (columnDefinitionManager == null)
			{
				// Resolved lazily from IoC on first use. SaveExistingColumnsSize relies on it
				// being set.
				columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
			}
			ColumnDefinitionsFilterList = columnDefinitionManager.LoadColumnSettings(viewName);
			// Column widths and visibility are dependency properties owned by the UI thread. The
			// call is therefore marshalled through the dispatcher, because this method can run on
			// a pool thread from the ContinueWith.
			await Application.Current.Dispatcher.InvokeAsync(() =>
			{
				UpdateColumnsSize();
			});
		}

		public IMvxLanguageBinder TextSource { get; set; }

		/// <summary>
		/// Applies a new column selection from ColumnDefinitionsFilterList. It snapshots the
		/// visible order, hides all columns except the one at DisplayIndex 0, and re-shows each
		/// selected entry. Columns that were already visible keep their index; newly selected ones
		/// are appended. The indices are then renumbered, the last column is made to fill, the
		/// popup is closed, and the sizes are saved.
		/// </summary>
		public void UpdateColumns()
		{
			var existingOrder = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
				.OrderBy(c => c.DisplayIndex)
				.Select(c => c).ToList();
			// Making the current last column star-sized marks it. The loop below detects IsStar
			// and gives that column a fixed width, because it may no longer be last.
			ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
				.OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
			var initialColumnsCount = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).ToList().Count;
			var selectedCount = ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();
			var lastDisplayIndex = existingOrder.LastOrDefault().DisplayIndex;
			// Only the column currently at DisplayIndex 0 keeps its visibility. Every other column
			// is hidden and is re-shown only if its entry is selected.
			ExplorerGrid.Columns.Where(c => c.DisplayIndex != 0).ToList().ForEach(c =>
				 {
					 c.Visibility = Visibility.Collapsed;
				 });

			ColumnDefinitionsFilterList.Where(c => c.IsSelected).ToList().ForEach(f =>
			{
				// Columns are matched to entries by SortMemberPath equal to UnequalName. Each
				// selected entry needs a matching grid column.
				var columnToShow = ExplorerGrid.Columns.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).FirstOrDefault();
				columnToShow.Visibility = Visibility.Collapsed;
				if (existingOrder.Exists(c => c.SortMemberPath == f.ColumnDefinition.UnequalName))
				{
					columnToShow.DisplayIndex = existingOrder.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).FirstOrDefault().DisplayIndex;//is there
					columnToShow.Visibility = Visibility.Visible;
					if (columnToShow.Width.IsStar)
					{
						// A previous star column gets MinColumnWidth, or 1.5 times it when the
						// column cannot be hidden. For example, a minimum of 100 gives 150.
						columnToShow.Width = f.ColumnDefinition.CanBeHidden ? (DataGridLength)f.ColumnDefinition.MinColumnWidth : (DataGridLength)(f.ColumnDefinition.MinColumnWidth * 1.5);
					}
					else
					{
						columnToShow.Width = (DataGridLength)f.ColumnDefinition.DefaultColumnWidth;
					}
				}
				else
				{
					columnToShow.Visibility = Visibility.Visible;
					// Newly selected columns go after the highest previously visible index and
					// start at their minimum width.
					columnToShow.DisplayIndex = ++lastDisplayIndex;//is not there
					columnToShow.Width = (DataGridLength)f.ColumnDefinition.MinColumnWidth;
				}
			});

			int displayIndex = 0;
			// Hidden columns leave gaps in DisplayIndex. Renumbering the visible columns in order
			// makes them 0..n-1.
			ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
				.OrderBy(c => c.DisplayIndex).ToList().ForEach(c => c.DisplayIndex = displayIndex++);//reinit correct index
			AdjustLastColumn();
			ColumnFilterMenuPopup.IsOpen = false;
			SaveExistingColumnsSize();
			// Exposes the visible columns, in display order, to the header automation element.
			automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
		}

		/// <summary>
		/// Runs on each Loaded. It creates the view-to-model and model-to-view wrappers, installs
		/// the paging callback, finds the ScrollViewer and starts a fresh multiSelectItems list.
		/// </summary>
		private void ExplorerGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// Selection handling is enabled only when the grid starts with no current item and the
			// view holds no selected item.
			if (sender is DataGrid dataGrid && dataGrid.CurrentItem == null && selectedItem == null)
			{
				ExplorerGrid.UnselectAll();
				canSelect = true;
			}

			focusChangedInteraction = new FocusChangedInteraction<ExplorerView, ExplorerViewModel>(this, viewModel => viewModel.FocusChangedCommand);
			resetSettingsInteraction = new ModelToViewInteraction<ExplorerView, ExplorerViewModel, ResetGridSortAndSelectionSettingsRequest>(this, viewModel => viewModel.ResetGridSortAndSelectionSettingsInteraction, ResetGridSettings);
			selectItemInteraction = new ModelToViewInteraction<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, viewModel => viewModel.SelectItemInteraction, SelectItem);
			loadMoreCommand = new ViewToModelSimpleCommand<ExplorerView, ExplorerViewModel>(this, viewModel => viewModel.LoadMoreCommand);
			setSortingCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, UpdateModelSortingRequest>(this, viewModel => viewModel.SetSortingCommand);
			selectCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, viewModel => viewModel.ItemSelectedCommand);
			setSelectedItemsCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, List<RepositoryEntityViewModel>>(this, viewModel => viewModel.SetSelectedItemsCommand);
			moveToSelectedCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, object>(this, viewModel => viewModel.MoveToSelectedCommand);
			filterChangedCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, string>(this, viewModel => viewModel.FilterChangedCommand);
			addFavoriteCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, viewModel => viewModel.AddFavoriteCommand);
			removeFavoriteCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, viewModel => viewModel.RemoveFavoriteCommand);
			// Gives the grid LoadPage as its paging callback. SelectItem clears it temporarily,
			// and RestorePaging puts it back.
			ExplorerGrid.ScrollPagingAction = new Action(LoadPage);
			if (VisualChildrenCount != 0)
			{
				// Lookup failures are swallowed, which leaves scroll as it was.
				try
				{
					if (VisualTreeHelper.GetChildrenCount(ExplorerGrid) > 0)
					{
						var child = VisualTreeHelper.GetChild(ExplorerGrid, 0);
						if (child is Decorator border)
						{
							scroll = border.Child as ScrollViewer;
						}
					}
				}
				catch { }
			}
			multiSelectItems = new List<RepositoryEntityViewModel>();
		}

		private void ExplorerGrid_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Stores the bound repository and inserts its name into the status texts.
		/// </summary>
		public RepositoryViewModel Repository
		{
			get => repository;
			set
			{
				repository = value;
				if (repository != null)
				{
					// The replacement edits the text currently shown.
					tbxPressConnect.Text = tbxPressConnect.Text.Replace("{0}", repository.Name);
					tbxConnecting.Text = tbxConnecting.Text.Replace("{0}", repository.Name);
				}
			}
		}

		/// <summary>
		/// Reacts only when the value differs from prevType. It picks the settings key, sets which
		/// toolbar buttons are visible, and opens the contentTypeSetted gate for the three known
		/// types.
		/// </summary>
		public ExplorerContentType ContentType
		{
			get => contentType;
			set
			{
				contentType = value;
				if (prevType != contentType)
				{
					prevType = contentType;

					switch (contentType)
					{
						case ExplorerContentType.LocalStore:
							viewName = "LocalStorage";
							templateSelector.Visibility = Visibility.Collapsed;
							if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
							{
								contentTypeSetted.SetResult(true);
							}
							// With the gates already complete, a list holding exactly one entry
							// causes the columns to be loaded again under the LocalStorage key.
							if (ColumnDefinitionsFilterList?.Count == 1)
							{
								InitializeColumns();
							}
							btnColumnFilter.Visibility = Visibility.Visible;
							btn_RefreshFolder.Visibility = Visibility.Collapsed;
							break;

						case ExplorerContentType.SecretServer:
							viewName = "SecretServer";
							templateSelector.Visibility = Visibility.Visible;
							if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
							{
								contentTypeSetted.SetResult(true);
							}
							btnColumnFilter.Visibility = Visibility.Visible;
							btn_RefreshFolder.Visibility = Visibility.Visible;
							break;

						// Root shows neither the column filter nor the refresh button, but it
						// still opens the gate, so the column settings load under "Root".
						case ExplorerContentType.Root:
							viewName = "Root";
							templateSelector.Visibility = Visibility.Collapsed;
							btnColumnFilter.Visibility = Visibility.Collapsed;
							btn_RefreshFolder.Visibility = Visibility.Collapsed;
							if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
							{
								contentTypeSetted.SetResult(true);
							}
							break;
					}
				}
			}
		}

		public MvxObservableCollection<RepositoryEntityViewModel> ContentCollection
		{
			get => contentCollection;
			set
			{
				contentCollection = value;
			}
		}

		/// <summary>
		/// Null until InitColumns runs, and replaced whole by the loader. Entry [0] is treated as
		/// the pinned first column by ExplorerGrid_ColumnReordered.
		/// </summary>
		public MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList { get; set; }
		public MvxObservableCollection<ColumnDefinitionFilter> FilterList { get; set; }

		/// <summary>
		/// Marking RequestBringIntoView as handled stops the element from being scrolled into view
		/// automatically.
		/// </summary>
		private void BlockScrolling(object sender, RequestBringIntoViewEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Handler for the model's SelectItemInteraction. It selects the model in the grid, scrolls
		/// to its index with paging suspended, notifies the model, and restores paging. A null
		/// model clears the selection on both sides.
		/// </summary>
		private void SelectItem(RepositoryEntityViewModel model)
		{
			if (model != null)
			{
				ExplorerGrid.SelectedItem = model;
				try
				{
					// The paging callback is removed during the jump scroll and restored by
					// RestorePaging 1.5 s later.
					ExplorerGrid.ScrollPagingAction = null;
					var index = ExplorerGrid.Items.IndexOf(model);
					if (VisualChildrenCount != 0)
					{
						// Both throws only abort the ScrollViewer lookup. They are caught right
						// here, so the previously found scroll stays in use.
						try
						{
							var border = VisualTreeHelper.GetChild(ExplorerGrid, 0) as Decorator;
							if (border == null)
							{
								throw new Exception("Failed to find explorer scroll control");
							}

							scroll = border.Child as ScrollViewer;
							if (scroll == null)
							{
								throw new Exception("Failed to find explorer scroll control");
							}
						}
						catch { }

					}
					// Under item-based scrolling, a vertical offset counts rows, so index 42 puts
					// row 42 at the top. If scroll is still null, the outer catch skips the
					// command and the paging restore.
					scroll.ScrollToVerticalOffset(index);
					selectCommand.Execute(model);
					_ = RestorePaging();
				}
				catch { }
			}
			else
			{
				selectCommand.Execute(null);
				ExplorerGrid.SelectedItem = null;
			}
		}

		/// <summary>
		/// ConfigureAwait(false) lets the delay resume on a pool thread, so the grid property is
		/// set back through the dispatcher.
		/// </summary>
		private async Task RestorePaging()
		{
			await Task.Delay(1500).ConfigureAwait(false);
			await Application.Current.Dispatcher.InvokeAsync(() =>
			{
				ExplorerGrid.ScrollPagingAction = new Action(LoadPage);
			});
		}

		/// <summary>
		/// Invoked through the grid's ScrollPagingAction. It does nothing until Loaded has created
		/// loadMoreCommand.
		/// </summary>
		private void LoadPage()
		{
			if (loadMoreCommand != null)
			{
				loadMoreCommand.Execute();
			}
		}

		/// <summary>
		/// Depth-first search of the visual tree. It descends into a child's subtree before moving
		/// to the next sibling and returns the first FrameworkElement of type T whose Name matches
		/// exactly, or null. Children that are not FrameworkElements are skipped along with their
		/// subtrees.
		/// </summary>
		public T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
		{
			T childElementFound = null;


			int count = VisualTreeHelper.GetChildrenCount(element);
			for (var i = 0; i < count; i++)
			{
				// Get a child at a particular index
				var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

				if (child == null)
				{
					continue;
				}

				// This is the element we want
				if (child is T && child.Name.Equals(sChildName))
				{
					childElementFound = (T)child;
					break;
				}

				// Find the element recursively and break out of the loop if found
				childElementFound = FindElementByName<T>(child, sChildName);
				if (childElementFound != null)
				{
					break;
				}
			}

			return childElementFound;
		}

		/// <summary>
		/// Clears the grid selection when the view holds one, shows Name ascending as the sort
		/// indicator, and drops any multi-selection.
		/// </summary>
		private void ResetGridSettings(ResetGridSortAndSelectionSettingsRequest obj = null)
		{
			if (selectedItem != null)
			{
				ExplorerGrid.SelectedItem = null;
			}

			SetDefaultSorting();
			UnselectAllMultiselect();
		}

		/// <summary>
		/// Accepts a new single selection only when selection is enabled and the item is not a
		/// repository. Otherwise the grid is brought back in line with the model's SelectedItem, or
		/// the selection is cleared. The final command runs for an accepted selection and for a
		/// clear, passing null in the clear case.
		/// </summary>
		private void ExplorerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ExplorerGrid.SelectedItem != null && canSelect && !(ExplorerGrid.SelectedItem is RepositoryViewModel))
			{
				selectedItem = ExplorerGrid.SelectedItem;
				ShowProperties();
				UnselectAllMultiselect();
				focusChangedInteraction.Command.Execute(true);
			}
			else
			{
				// When the model still has a selection, the grid is re-synced to it and the method
				// returns early, skipping the final selectCommand. Assigning SelectedItem here
				// raises SelectionChanged again.
				var vm = DataContext as ExplorerViewModel;
				if (vm != null && vm.SelectedItem != null)
				{
					RepositoryViewModel repository = vm.SelectedItem as RepositoryViewModel;

					if (repository != null)
					{
						HideProperties();
						selectCommand.Execute(repository);
					}
					else
					{
						ShowProperties();
						ExplorerGrid.SelectedItem = vm.SelectedItem;
					}
					return;
				}
				selectedItem = null;
				HideProperties();
				focusChangedInteraction.Command.Execute(false);
			}

			selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
		}

		/// <summary>
		/// Keeps selectedItem and the properties panel in step with whatever the grid has selected
		/// at mouse-down.
		/// </summary>
		private void ExplorerGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (ExplorerGrid.SelectedItem != null)
			{
				ShowProperties();
				selectedItem = ExplorerGrid.SelectedItem;
			}
			else
			{
				selectedItem = null;
				HideProperties();
			}
		}

		/// <summary>
		/// Walks parents from source until it reaches a T. It uses the visual parent for Visual and
		/// Visual3D nodes and falls back to the logical parent otherwise, for example for text
		/// content elements. Returns source itself if it is a T, and null if the root is reached.
		/// </summary>
		private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
		{
			DependencyObject returnVal = source;

			while (returnVal != null && !(returnVal is T))
			{
				DependencyObject tempReturnVal = null;
				if (returnVal is Visual || returnVal is System.Windows.Media.Media3D.Visual3D)
				{
					tempReturnVal = VisualTreeHelper.GetParent(returnVal);
				}
				if (tempReturnVal == null)
				{
					returnVal = LogicalTreeHelper.GetParent(returnVal);
				}
				else returnVal = tempReturnVal;
			}

			return returnVal as T;
		}

		/// <summary>
		/// Right button down on the grid is swallowed. Row selection for right clicks happens in
		/// ExplorerGrid_PreviewMouseRightButtonUp.
		/// </summary>
		private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Toggles the clicked column's arrow: Ascending becomes Descending, and null or Descending
		/// becomes Ascending, so the first click on an unsorted column sorts ascending. The model
		/// does the sorting. Handled is set so the DataGrid does not sort its items itself. Arrows
		/// on other columns are not reset here.
		/// </summary>
		private void ExplorerGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			if (e.Column.SortDirection == ListSortDirection.Ascending)
			{
				e.Column.SortDirection = ListSortDirection.Descending;
			}
			else
			{
				e.Column.SortDirection = ListSortDirection.Ascending;
			}

			ListSortDirection? direction = e.Column.SortDirection;
			string column = e.Column.SortMemberPath;
			setSortingCommand.Execute(new UpdateModelSortingRequest { SortDirection = direction.Value, SortColumn = column });

			UnselectAllMultiselect();

			e.Handled = true;
		}

		/// <summary>
		/// Only resets the header arrows: Name ascending, every other column none. No request is
		/// sent to the model.
		/// </summary>
		private void SetDefaultSorting()
		{
			foreach (var column in ExplorerGrid.Columns)
			{
				if (column.SortMemberPath == "Name")
				{
					column.SortDirection = ListSortDirection.Ascending;
				}
				else
				{
					column.SortDirection = null;
				}
			}
		}

		/// <summary>
		/// Starts a drag once the mouse has moved more than the system drag distance from where
		/// movement with the left button down began. Releasing the button, or an ongoing drag,
		/// clears startPoint.
		/// </summary>
		private void ExplorerGrid_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
			{
				var position = e.GetPosition(null);
				if (startPoint is null)
				{
					startPoint = position;
				}

				if (Math.Abs(position.X - startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(position.Y - startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					if (!isDragging)
					{
						StartDrag(e);
					}
				}
			}
			else
			{
				startPoint = null;
			}
		}

		/// <summary>
		/// Cancels any pending delayed row selection, then drags a single item, and only in a local
		/// repository. A one-item multi-selection goes as a List payload; otherwise the single
		/// selectedItem goes as itself. A Thumb source, such as a resize gripper, starts no drag.
		/// DoDragDrop blocks until the drop finishes.
		/// </summary>
		private void StartDrag(MouseEventArgs e)
		{
			isDragging = true;
			cancellationTokenSource?.Cancel();
			var vm = DataContext as ExplorerViewModel;
			if (vm != null)
			{
				if (vm.Repository != null && vm.Repository.IsLocalRepository)
				{
					cancellationTokenSource?.Cancel();
					if (selectedItem != null || multiSelectItems.Count == 1)
					{
						if (!(e.OriginalSource is System.Windows.Controls.Primitives.Thumb))
						{
							if (multiSelectItems.Count == 1)
							{
								var items = new List<RepositoryEntityViewModel>(multiSelectItems);
								DragDrop.DoDragDrop(ExplorerGrid, items, DragDropEffects.Move);
							}
							else if (selectedItem != null && multiSelectItems.Count == 0)
							{
								DragDrop.DoDragDrop(ExplorerGrid, selectedItem, DragDropEffects.Move);
							}
						}
					};
				}
			}
		}

		/// <summary>
		/// Opens the button's context menu to its right using the shared application template.
		/// TryFindResource yields null when the resource is missing.
		/// </summary>
		private void Bt_AddConnection_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;

			button.ContextMenu.Visibility = Visibility.Visible;
			ContextMenu contextMenu = button.ContextMenu as ContextMenu;
			{
				contextMenu.Template = Application.Current.TryFindResource("ContextMenuControlTemplate") as ControlTemplate;
				contextMenu.PlacementTarget = button;
				contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
				contextMenu.IsOpen = true;
				contextMenu.StaysOpen = true;
			}


		}


		/// <summary>
		/// Enter sends the filter text to the model and clears multi-selection and the properties
		/// panel. Before Loaded, the null-conditional call does nothing.
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			var textBox = e.OriginalSource as TextBox;
			if (e.Key == Key.Return)
			{
				filterChangedCommand?.Execute(textBox.Text);
				UnselectAllMultiselect();
				HideProperties();
			}
		}

		private void BlockAutoScrolling(object sender, RequestBringIntoViewEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Right-clicking the button is consumed and its menu hidden, so only the left-click
		/// handler opens it.
		/// </summary>
		private void Bt_AddConnection_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			Button button = sender as Button;

			button.ContextMenu.Visibility = Visibility.Hidden;
			ContextMenu contextMenu = button.ContextMenu as ContextMenu;
		}

		private void BtnAddFavorite_MouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Marked handled in the preview phase, so the press is not processed further as a row
		/// click. The target entity comes from the button's Tag.
		/// </summary>
		private void ButtonAddFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			ExplorerGrid.InputHitTest(e.GetPosition(null));
			object item = (sender as Button).Tag;
			addFavoriteCommand.Execute(item as RepositoryEntityViewModel);
		}

		private void ButtonRemoveFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			ExplorerGrid.InputHitTest(e.GetPosition(null));

			object item = (sender as Button).Tag;
			removeFavoriteCommand.Execute(item as RepositoryEntityViewModel);
		}

		/// <summary>
		/// The payload is chosen in order: folder, then secret, then a non-empty entity list.
		/// Dropping on a folder row moves the payload into that folder. Dropping on a secret row
		/// moves it into the model's current Folder. A drop whose payload path equals the target
		/// folder's path does nothing; for a list, only the first item's path is compared.
		/// </summary>
		private void ExplorerGrid_Drop(object sender, DragEventArgs e)
		{
			var folder = e.Data.GetData(typeof(FolderViewModel));
			var secret = e.Data.GetData(typeof(SecretViewModel));
			var items = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));
			object data = null;
			if (folder is FolderViewModel folderVM)
			{
				data = folderVM;
			}
			else if (secret is SecretViewModel secretVM)
			{
				data = secretVM;
			}
			else if ((items as List<RepositoryEntityViewModel>)?.Count > 0)
			{
				data = items;
			}
			// The drop target is the DataContext of the element under the pointer, which is the
			// row's entity.
			var target = (e.OriginalSource as FrameworkElement)?.DataContext;

			if (data != null)
			{
				if (target is FolderViewModel targetFolder)
				{
					if (data is RepositoryEntityViewModel entity)
					{
						if (entity.FullPath.Equals(targetFolder.FullPath))
						{
							return;
						}
					}
					else if (data is List<RepositoryEntityViewModel> items1 && items1.FirstOrDefault().FullPath.Equals(targetFolder.FullPath))
					{
						return;
					}
					selectCommand.Execute(targetFolder);
					moveToSelectedCommand.Execute(data);
				}
				else if (target is SecretViewModel)
				{
					// A secret row is not a container, so its parent is taken to be the folder the
					// model currently shows.
					targetFolder = (ExplorerGrid?.DataContext as ExplorerViewModel).Folder;
					if (targetFolder != null)
					{
						if (data is RepositoryEntityViewModel entity)
						{
							if (entity.FullPath.Equals(targetFolder.FullPath))
							{
								return;
							}
						}
						else if (data is List<RepositoryEntityViewModel> items1 && items1.FirstOrDefault().FullPath.Equals(targetFolder.FullPath))
						{
							return;
						}
						selectCommand.Execute(targetFolder);
						moveToSelectedCommand.Execute(data);
					}
				}
			}
		}

		/// <summary>
		/// Dropping on the empty background moves the payload into the model's current Folder,
		/// without the same-path check used for row drops.
		/// </summary>
		private void BackgroundBorder_Drop(object sender, DragEventArgs e)
		{
			var folder = e.Data.GetData(typeof(FolderViewModel));
			var secret = e.Data.GetData(typeof(SecretViewModel));
			var items = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));
			object data = null;
			if (folder is FolderViewModel folderVM)
			{
				data = folderVM;
			}
			else if (secret is SecretViewModel secretVM)
			{
				data = secretVM;
			}
			else if ((items as List<RepositoryEntityViewModel>)?.Count > 0)
			{
				data = items;
			}
			var targetFolder = ((ExplorerGrid?.DataContext as ExplorerViewModel).Folder);
			if (data != null && targetFolder != null)
			{
				var target = (FolderViewModel)targetFolder;
				selectCommand.Execute(target);
				moveToSelectedCommand.Execute(data);
			}
		}

		/// <summary>
		/// Handles left clicks on rows for every selection mode. Ctrl toggles one item. Shift grows
		/// or shrinks a range around the anchor. A checkbox toggles multi-selection. A plain click
		/// either opens the item, on a hand-detected double click, or selects it after a 200 ms
		/// cancellable delay. Each entry resets isDragging so a new drag can start.
		/// </summary>
		private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isDragging = false;

			// Ctrl toggles membership. Adding leaves the anchor and prevIndex at this row;
			// removing moves the anchor but sets prevIndex to -1.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				if (sender is CustomDataGridRow row)
				{
					if (row.DataContext is RepositoryEntityViewModel item)
					{
						if (ExplorerGrid.SelectedItem != null)
						{
							selectCommand.Execute(null);
							ExplorerGrid.SelectedItem = null;
						}
						if (!multiSelectItems.Contains(item))
						{
							multiSelectItems.Add(item);
							setSelectedItemsCommand.Execute(multiSelectItems);
							item.IsMultiSelected = true;
							isFirstShift = false;
							initialShiftIndexSelection = row.GetIndex();
							prevIndex = initialShiftIndexSelection;
						}
						else
						{
							multiSelectItems.Remove(item);
							setSelectedItemsCommand.Execute(multiSelectItems);
							item.IsMultiSelected = false;
							isFirstShift = false;
							initialShiftIndexSelection = row.GetIndex();
							prevIndex = -1;
						}
					}
				}
				e.Handled = true;
			}
			else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (sender is CustomDataGridRow row)
				{
					var curIndex = row.GetIndex();
					if (row.DataContext is RepositoryEntityViewModel item)
					{
						if (ExplorerGrid.SelectedItem != null)
						{
							selectCommand.Execute(null);
							ExplorerGrid.SelectedItem = null;
						}
						// Example: the first Shift-click on row 3 sets anchor=3. A click on 6
						// selects 3..6. A later click on 4 (below prevIndex 6) unselects 5..6. A
						// click on 1 (below the anchor) unselects 3..4 and then selects 1..3,
						// leaving rows 1–3.
						if (isFirstShift)
						{
							isFirstShift = false;
							initialShiftIndexSelection = row.GetIndex();
							if (!multiSelectItems.Contains(item))
							{
								multiSelectItems.Add(item);
								item.IsMultiSelected = true;
								setSelectedItemsCommand.Execute(multiSelectItems);
							}
						}
						else
						{
							if (curIndex > initialShiftIndexSelection)
							{
								//Если полученный больше, поэтому либо плюсуем события выделения, либо убавляем
								if (curIndex > prevIndex)
								{
									// Coming back across the anchor from below: rows from
									// prevIndex up to the anchor are dropped before the range
									// above is selected.
									if (prevIndex < initialShiftIndexSelection && prevIndex >= 0)
									{
										UnselectRangeDataGridRow(prevIndex, initialShiftIndexSelection);
									}
									SelectRangeDataGridRow(initialShiftIndexSelection, curIndex);
								}
								else
								{
									UnselectRangeDataGridRow(curIndex + 1, prevIndex);
								}
							}
							else
							{
								//Полученный индекс меньше исходного
								if (curIndex < prevIndex && prevIndex >= 0)
								{
									UnselectRangeDataGridRow(initialShiftIndexSelection, prevIndex);
									SelectRangeDataGridRow(curIndex, initialShiftIndexSelection);
								}
								else if (curIndex > prevIndex && prevIndex >= 0)
								{
									// Moving back up toward the anchor: the rows passed over are
									// dropped. A previous position above the anchor instead
									// selects curIndex..prevIndex.
									if (prevIndex <= initialShiftIndexSelection)
									{
										UnselectRangeDataGridRow(prevIndex, curIndex - 1);
									}
									else
									{
										SelectRangeDataGridRow(curIndex, prevIndex);
									}
								}
								else
								{
									// Reached when prevIndex is -1, for example after a Ctrl
									// removal, or when curIndex equals prevIndex.
									SelectRangeDataGridRow(curIndex, initialShiftIndexSelection);
								}
							}
						}

						// Each Shift-click becomes the reference point for the next one.
						prevIndex = curIndex;
					}
				}
				e.Handled = true;
			}
			else if (sender is CustomDataGridRow row)
			{
				// The element directly under the mouse decides whether the click landed in a row
				// checkbox.
				var source = Mouse.DirectlyOver as DependencyObject;
				System.Windows.Controls.CheckBox checkBox = VisualUpwardSearch<CheckBox>(source);

				if (lastClickTime.HasValue && checkBox is null)
				{
					// A second click on the same row within 300 ms, outside a checkbox, counts as
					// a double click. Clearing lastClickTime makes a third click start a new pair.
					if ((DateTime.Now - lastClickTime.Value).TotalMilliseconds <= 300 && sender as CustomDataGridRow == lastClicked)
					{
						lastClickTime = null;
						e.Handled = false;
						ProcessDoubleClick(row);
						return;
					}
				}

				lastClicked = sender as CustomDataGridRow;
				lastClickTime = DateTime.Now;

				if (e.ClickCount == 1)
				{
					var some = row.DataContext;
					if (some as RepositoryEntityViewModel is RepositoryEntityViewModel item)
					{
						// A checkbox click toggles the item's flag and clears any single
						// selection. multiSelectItems is then rebuilt from every flagged item in
						// grid order, so it holds only items the grid currently contains.
						if (checkBox != null)
						{
							if (!item.IsMultiSelected)
							{
								ExplorerViewModel vm = DataContext as ExplorerViewModel;
								if (vm != null)
								{
									vm.SelectedItem = null;
								}
								selectedItem = null;
								HideProperties();
							}

							if (ExplorerGrid.SelectedItem != null)
							{
								ExplorerViewModel explorerViewModel = DataContext as ExplorerViewModel;
								if (explorerViewModel != null)
								{
									explorerViewModel.SelectedItem = null;
								}
								ExplorerGrid.SelectedItem = null;
							}

							item.IsMultiSelected = !item.IsMultiSelected;
							List<RepositoryEntityViewModel> localList = new List<RepositoryEntityViewModel>();

							foreach (var kek in ExplorerGrid.Items)
							{
								var itemCheck = kek as RepositoryEntityViewModel;
								if (itemCheck != null && itemCheck.IsMultiSelected)
								{
									var customRow = ExplorerGrid.ItemContainerGenerator.ContainerFromItem(itemCheck) as CustomDataGridRow;
									isFirstShift = false;
									initialShiftIndexSelection = row.GetIndex();
									localList.Add(itemCheck);
									if (!multiSelectItems.Contains(itemCheck))
									{
										multiSelectItems.Add(itemCheck);
									}
								}
							}
							multiSelectItems = localList;
							setSelectedItemsCommand.Execute(localList);

							e.Handled = true;
							return;
						}
						// Clicks on an Image or Grid element are passed to normal processing.
						if (source is System.Windows.Controls.Image || source is System.Windows.Controls.Grid)
						{
							e.Handled = false;
							return;
						}
						// Clicking the already selected row is consumed, so nothing is reselected.
						if (ExplorerGrid.SelectedItem == item)
						{
							e.Handled = true;
							return;
						}
						// The first click after a row context menu only closes it. Setting
						// isDragging blocks a drag from that press.
						if (isContextMenuOpen)
						{
							isContextMenuOpen = false;
							isDragging = true;
							e.Handled = false;
							return;
						}
						// A newer click replaces any pending delayed selection.
						if (cancellationTokenSource != null)
						{
							cancellationTokenSource.Cancel();
							cancellationTokenSource = null;
						}
						cancellationTokenSource = new CancellationTokenSource();
						var token = cancellationTokenSource.Token;
						selectedItem = item;
						// Selection is applied 200 ms later on the dispatcher at Input priority. A
						// drag start or another click within that time cancels it through the
						// token. On cancellation no row is selected, and isDragging is set so this
						// press cannot start another drag.
						_ = Task.Run(async () =>
						{
							try
							{
								await Task.Delay(200, token);
								await Application.Current.Dispatcher.InvokeAsync(delegate
								{
									UnselectAllMultiselect();
									ExplorerGrid.SelectedItem = item;
									isDragging = true;
									e.Handled = true;
								}, System.Windows.Threading.DispatcherPriority.Input, token);
							}
							catch (OperationCanceledException)
							{
								isDragging = true;
								e.Handled = true;
							}
						});
						// Handled at once so the DataGrid does not select the row itself;
						// selection comes only from the delayed task.
						e.Handled = true;
						return;
					}
				}
				else if (sender as CustomDataGridRow is CustomDataGridRow row1 && checkBox == null && e.ClickCount == 2)
				{
					if (row1.DataContext is RepositoryEntityViewModel temp)
					{
						ExplorerGrid.SelectedItem = temp;
						e.Handled = false;
						return;
					}
				}
			}
			e.Handled = false;
		}

		/// <summary>
		/// A secret-server repository row whose unlock command can run gets unlocked. Any other row
		/// is selected and FolderDoubleClickCommand runs, and the properties panel is hidden for
		/// folders. A repository row that is not unlocked falls through to the entity check.
		/// </summary>
		private void ProcessDoubleClick(CustomDataGridRow row)
		{
			var vm = ExplorerGrid.DataContext as ExplorerViewModel;
			if (vm != null)
			{
				if (row.DataContext is RepositoryViewModel repository)
				{
					HideProperties();
					ExplorerGrid.SelectedItem = repository;
					selectCommand.Execute(repository);
					if (repository.IsSecretServerRepository && vm.UnlockRepositoryCommand.CanExecute())
					{
						vm.UnlockRepositoryCommand.Execute();
						return;
					}
				}
				if (row.DataContext is RepositoryEntityViewModel context)
				{
					ExplorerGrid.SelectedItem = context;
					vm.FolderDoubleClickCommand.Execute();

					if (context.IsFolder)
					{
						HideProperties();
					}
				}
			}
		}

		/// <summary>
		/// Adds rows startIndex..stopIndex, both inclusive, to multiSelectItems and flags them. It
		/// skips items already present and sends the list once at the end. Both indices must be
		/// valid grid item indices.
		/// </summary>
		private void SelectRangeDataGridRow(int startIndex, int stopIndex)
		{
			for (int index = startIndex; index <= stopIndex; index++)
			{
				var item = ExplorerGrid.Items[index] as RepositoryEntityViewModel;
				if (!multiSelectItems.Contains(item))
				{
					multiSelectItems.Add(item);
					item.IsMultiSelected = true;
				}
			}
			setSelectedItemsCommand.Execute(multiSelectItems);
		}

		/// <summary>
		/// Inclusive counterpart of SelectRangeDataGridRow. It removes and unflags rows
		/// startIndex..stopIndex that are present, then sends the list once.
		/// </summary>
		private void UnselectRangeDataGridRow(int startIndex, int stopIndex)
		{
			for (var index = startIndex; index <= stopIndex; index++)
			{
				var item = ExplorerGrid.Items[index] as RepositoryEntityViewModel;
				if (multiSelectItems.Contains(item))
				{
					multiSelectItems.Remove(item);
					item.IsMultiSelected = false;
				}
			}
			setSelectedItemsCommand.Execute(multiSelectItems);
		}

		/// <summary>
		/// Item flags are cleared only when the three-state button is visible or items are held.
		/// The Shift anchor reset, the empty list sent to the model, and
		/// NeedToSelectLoadingItems=false happen on every call.
		/// </summary>
		private void UnselectAllMultiselect()
		{
			if (Selection3StateButton.Visibility == Visibility.Visible || multiSelectItems.Count > 0)
			{
				foreach (var obj in ExplorerGrid.Items)
				{
					var item = obj as RepositoryEntityViewModel;
					if (item != null)
					{
						item.IsMultiSelected = false;
					}
				}
				multiSelectItems.Clear();
			}

			isFirstShift = true;
			initialShiftIndexSelection = 0;
			prevIndex = -1;
			setSelectedItemsCommand.Execute(new List<RepositoryEntityViewModel>());
			var vm = ExplorerGrid.DataContext as ExplorerViewModel;
			if (vm != null)
			{
				vm.NeedToSelectLoadingItems = false;
			}
		}

		/// <summary>
		/// Escape inside the grid drops the multi-selection; the view-level handler below does the
		/// same for the whole view.
		/// </summary>
		private void ExplorerGrid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				UnselectAllMultiselect();
			}
		}

		private void MvxWpfView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				UnselectAllMultiselect();
			}
		}

		/// <summary>
		/// Any change to the filter text invalidates the multi-selection and the shown properties.
		/// </summary>
		private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			UnselectAllMultiselect();
			HideProperties();
		}

		/// <summary>
		/// Toggles multi-selection for the checkbox's Tag item and rebuilds multiSelectItems from
		/// the flagged grid items. The anchor ends at the index of the last flagged row that has a
		/// realized container. For example, with rows 2 and 7 flagged, the anchor becomes 7.
		/// </summary>
		private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			ExplorerGrid.InputHitTest(e.GetPosition(null));
			RepositoryEntityViewModel item = (sender as System.Windows.Controls.CheckBox).Tag as RepositoryEntityViewModel;
			if (!item.IsMultiSelected)
			{
				selectedItem = null;
				HideProperties();
			}

			if (ExplorerGrid.SelectedItem != null)
			{
				ExplorerGrid.SelectedItem = null;
			}

			item.IsMultiSelected = !item.IsMultiSelected;
			List<RepositoryEntityViewModel> localList = new List<RepositoryEntityViewModel>();

			foreach (var kek in ExplorerGrid.Items)
			{
				var itemCheck = kek as RepositoryEntityViewModel;
				if (itemCheck != null && itemCheck.IsMultiSelected)
				{
					var customRow = ExplorerGrid.ItemContainerGenerator.ContainerFromItem(itemCheck) as CustomDataGridRow;
					if (customRow != null)
					{
						isFirstShift = false;
						initialShiftIndexSelection = customRow.GetIndex();
					}
					localList.Add(itemCheck);
					if (!multiSelectItems.Contains(itemCheck))
					{
						multiSelectItems.Add(itemCheck);
					}
				}
			}
			multiSelectItems = localList;
			setSelectedItemsCommand.Execute(localList);
		}

		/// <summary>
		/// Indeterminate stops selecting newly loaded items and empties the list. Checked adds
		/// every loaded entity to the list and asks the model to select items loaded later.
		/// </summary>
		private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton toggleButton = sender as ToggleButton;
			var vm = ExplorerGrid.DataContext as ExplorerViewModel;
			if (vm != null)
			{
				isFirstShift = true;

				if (!toggleButton.IsChecked.HasValue)
				{
					vm.NeedToSelectLoadingItems = false;
					multiSelectItems.Clear();
				}
				else
				{
					if (toggleButton.IsChecked.Value)
					{
						vm.NeedToSelectLoadingItems = true;
						HideProperties();
						foreach (var obj in ExplorerGrid.Items)
						{
							var item = obj as RepositoryEntityViewModel;
							if (item != null && !multiSelectItems.Contains(item))
							{
								multiSelectItems.Add(item);
							}
						}
					}
					else
					{
						vm.NeedToSelectLoadingItems = !toggleButton.IsChecked.Value;
					}
				}
			}
		}

		/// <summary>
		/// After a 100 ms wait, which resumes on the UI thread, opens the cell border's context
		/// menu at the mouse position with the shared template.
		/// </summary>
		private async void BorderCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			await Task.Delay(100);
			Border border = sender as Border;

			if (border != null)
			{
				border.ContextMenu.Visibility = Visibility.Visible;
				ContextMenu contextMenu = border.ContextMenu as ContextMenu;
				{
					contextMenu.Template = Application.Current.TryFindResource("ContextMenuControlTemplate") as ControlTemplate;
					contextMenu.PlacementTarget = border;
					contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
					contextMenu.IsOpen = true;
					contextMenu.StaysOpen = true;
				}
			}
			e.Handled = false;
		}

		/// <summary>
		/// Chooses the row under the pointer before opening its context menu. With several rows
		/// selected, a click outside the selection collapses it to this row; a click inside keeps
		/// it. With a single selection, a different row is selected and the model told, followed by
		/// a 150 or 200 ms wait before the menu opens. Right-clicking the same item, compared by
		/// Id, opens the menu at once.
		/// </summary>
		private async void ExplorerGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs evt)
		{
			var source = Mouse.DirectlyOver as DependencyObject;
			// ShowContextMenu uses this nearest Border ancestor of the element under the mouse, so
			// a row click expects one.
			Border border = VisualUpwardSearch<Border>(source);
			CustomDataGridRow row = VisualUpwardSearch<CustomDataGridRow>(evt.OriginalSource as DependencyObject);
			if (row != null)
			{

				// The visibility of tbSelected serves as the test for an active multi-selection.
				if (tbSelected.Visibility == Visibility.Visible)//if selected multiple rows
				{
					if (!row.IsMultiSelected)
					{
						UnselectAllMultiselect();
						row.IsSelected = true;
						ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
						await Task.Delay(150);
						ShowContextMenu(border);
					}
					else
					{
						ShowContextMenu(border);
					}
				}
				else
				{
					if (ExplorerGrid.SelectedItem == null)
					{
						row.IsSelected = true;
						ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
						selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
						await Task.Delay(150);
						ShowContextMenu(border);
					}
					else
					{
						RepositoryEntityViewModel entityContext = ExplorerGrid.SelectedItem as RepositoryEntityViewModel;
						if (entityContext != null)
						{
							RepositoryEntityViewModel model = row.DataContext as RepositoryEntityViewModel;
							if (model != null)
							{
								if (model.Id == entityContext.Id)
								{
									ShowContextMenu(border);
								}
								else
								{
									row.IsSelected = true;
									ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
									selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
									await Task.Delay(200);
									ShowContextMenu(border);
								}
							}
						}
					}
				}
				evt.Handled = true;
			}
		}

		/// <summary>
		/// Opens the border's context menu at the mouse and sets isContextMenuOpen. The next plain
		/// row click consumes that flag.
		/// </summary>
		private void ShowContextMenu(Border border)
		{
			ContextMenu contextMenu = border.ContextMenu;

			if (contextMenu != null)
			{
				contextMenu.Template = Application.Current.TryFindResource("ContextMenuControlTemplate") as ControlTemplate;
				contextMenu.PlacementTarget = border;
				contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
				contextMenu.IsOpen = true;
				contextMenu.StaysOpen = true;
				isContextMenuOpen = true;
			}
		}

		/// <summary>
		/// Every drag over the grid is offered as a move, whatever the payload; ExplorerGrid_Drop
		/// decides what to do with it.
		/// </summary>
		private void ExplorerGrid_DragEnter(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.Move;
			e.Handled = true;
		}

		private void ExplorerGrid_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.Move;
			e.Handled = true;
		}

		/// <summary>
		/// While the pointer is over the config button the popup stays open. Leaving restores the
		/// default of closing on outside clicks.
		/// </summary>
		private void BtnConfig_MouseEnter(object sender, MouseEventArgs e)
		{
			ColumnFilterMenuPopup.StaysOpen = true;
		}

		private void BtnConfig_MouseLeave(object sender, MouseEventArgs e)
		{
			ColumnFilterMenuPopup.StaysOpen = false;
		}

		/// <summary>
		/// A right click on the empty background clears the selection in both the model and the
		/// grid.
		/// </summary>
		private void BackgroundBorder_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			var vm = DataContext as ExplorerViewModel;
			if (vm != null)
			{
				if (vm.SelectedItem != null)
				{
					vm.SelectedItem = null;
				}
			}
			ExplorerGrid.SelectedItem = null;
			HideProperties();
		}

		private void PART_LeftHeaderGripper_DragStarted(object sender, DragStartedEventArgs e)
		{
			if (e.HorizontalOffset > 0)
			{
				var last = ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex).Where(c => c.Visibility == Visibility.Visible).LastOrDefault();
			}
		}

		/// <summary>
		/// Keeps the last column reachable while another column is resized. Widening with room left
		/// grows a last column at or below its minimum by 20 px. Narrowing while the columns
		/// overflow shrinks it by 1/100 of the change if it is above its minimum; for example, -50
		/// turns 200 into 199.5. Narrowing while they fit makes it fill.
		/// </summary>
		private void PART_LeftHeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
		{
			var lastColumn = ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex).Where(c => c.Visibility == Visibility.Visible).LastOrDefault();
			// The last visible column needs a filter entry whose UnequalName equals its
			// SortMemberPath.
			var minColumnLastColumnWidth = ColumnDefinitionsFilterList.Where(c => c.ColumnDefinition.UnequalName == lastColumn.SortMemberPath).FirstOrDefault().ColumnDefinition.MinColumnWidth;
			var currentWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
			if (e.HorizontalChange > 0)//increasing
			{
				if (ExplorerGrid.ActualWidth >= currentWidth && lastColumn.ActualWidth <= minColumnLastColumnWidth)
				{
					lastColumn.Width = lastColumn.ActualWidth + 20;//Подпираем последний столбец
				}
			}
			else
			{
				if (ExplorerGrid.ActualWidth < currentWidth)
				{
					lastColumn.Width = lastColumn.ActualWidth > minColumnLastColumnWidth ? lastColumn.ActualWidth + e.HorizontalChange / 100 : lastColumn.ActualWidth;
				}
				else
				{
					lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
			}
		}

		/// <summary>
		/// When a resize ends, the last column is refitted and the new widths are saved.
		/// </summary>
		private void PART_LeftHeaderGripper_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			var lastColumn = ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex).Where(c => c.Visibility == Visibility.Visible).LastOrDefault();
			var currentWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
			AdjustLastColumn();
			SaveExistingColumnsSize();
		}

		/// <summary>
		/// The first positive width opens the dataGridSizeSetted gate. After that, width changes
		/// are acted on only when the view itself was resized, as flagged by
		/// MvxWpfView_SizeChanged.
		/// </summary>
		private void ExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (ExplorerGrid.ActualWidth > 0)
			{
				if (dataGridSizeSetted.Task.Status != TaskStatus.RanToCompletion)
				{
					dataGridSizeSetted.SetResult(true);
				}
				if (ExplorerGrid.ActualWidth != prevWidth)
				{
					if (mainWindowSizeChanged)
					{
						mainWindowSizeChanged = false;
						prevWidth = ExplorerGrid.ActualWidth;
						AdjustLastColumn();
						SaveExistingColumnsSize();
					}
				}
			}
		}

		/// <summary>
		/// Applies loaded settings to the grid. For each column in display order it finds the
		/// matching entry and sets width, stored DisplayIndex, MinWidth, visibility, sortability
		/// and an upper-cased header. The visible columns are then renumbered and the last one made
		/// to fill when the columns fit. With no settings, only the last visible column is made to
		/// fill.
		/// </summary>
		private void UpdateColumnsSize()
		{
			if (ColumnDefinitionsFilterList?.Count > 0)
			{
				var minColumnWidth = ColumnDefinitionsFilterList.Where(c => c.IsSelected).FirstOrDefault();
				var selectedCount = ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();
				var lastVisual = ColumnDefinitionsFilterList.Where(c => c.IsSelected).LastOrDefault();
				foreach (var obj in ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex))
				{
					foreach (var col in ColumnDefinitionsFilterList)
					{
						if (obj.SortMemberPath == col.ColumnDefinition.UnequalName)
						{
							if (col.IsSelected)
							{
								// A star column that is neither the first nor the last selected
								// entry gets its stored width. If the same view is reloaded and
								// this column was last before, it gets 1.5 times its minimum
								// instead, for example 100 gives 150.
								if (obj.Width.IsStar && !obj.SortMemberPath.Equals(lastVisual.ColumnDefinition.UnequalName) && !obj.SortMemberPath.Equals(minColumnWidth.ColumnDefinition.UnequalName))
								{
									obj.Width = (DataGridLength)col.ColumnDefinition.DefaultColumnWidth;
									if (prevViewName == viewName && prevLastColumn == obj.SortMemberPath)
									{
										obj.Width = (DataGridLength)(col.ColumnDefinition.MinColumnWidth * 1.5);
									}
								}
								else
								{

									obj.Width = (DataGridLength)col.ColumnDefinition.DefaultColumnWidth;
								}
								// A negative stored DisplayIndex means no position was saved, so
								// the column keeps its current one.
								if (col.ColumnDefinition.DisplayIndex >= 0)
								{
									obj.DisplayIndex = col.ColumnDefinition.DisplayIndex;
								}
							}
							obj.MinWidth = col.ColumnDefinition.MinColumnWidth;
							obj.Visibility = col.IsSelected ? Visibility.Visible : Visibility.Collapsed;
							obj.CanUserSort = col.ColumnDefinition.CanBeSorted;
							obj.Header = col.ColumnDefinition.DisplayName.ToUpperInvariant();
						}
					}
				}
				int displayIndex = 0;
				ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
					  .OrderBy(c => c.DisplayIndex)
					  .ToList().ForEach(c => c.DisplayIndex = displayIndex++);

				var currentWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
				// Filling is applied only when the grid has a width and main_grid is at least as
				// wide as the visible columns. UpdateLayout is called first so their ActualWidths
				// are current.
				if (ExplorerGrid.ActualWidth > 0 && main_grid.ActualWidth >= currentWidth)
				{
					ExplorerGrid.UpdateLayout();
					ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
						  .OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
				prevLastColumn = lastVisual.ColumnDefinition.UnequalName;
				prevViewName = viewName;

				// A single selected column always fills the grid.
				if (selectedCount == 1)
				{
					ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
						  .OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				}
				automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
			}
			else
			{
				ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
						  .OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
			}
		}

		/// <summary>
		/// The filter popup gets this view as DataContext and a copy of the entries, so the list it
		/// holds is separate from ColumnDefinitionsFilterList.
		/// </summary>
		private void ColumnFilterMenuPopup_Opened(object sender, EventArgs e)
		{
			ColumnFilter.DataContext = this;
			ColumnFilter.SetColumnsList(ColumnDefinitionsFilterList.ToList());
		}

		private void ExplorerGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
		{//when order changed
			// Keeps the column of entry [0] first. If another column was dropped in front of it,
			// every other visible column shifts one place right, but never past the column count,
			// and the pinned column returns to 0.
			if (ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault().SortMemberPath !=
				ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName)
			{
				foreach (var col in ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible))
				{
					if (!col.SortMemberPath.Equals(ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName))
					{
						if (col.DisplayIndex + 1 < ExplorerGrid.Columns.Count)
						{
							col.DisplayIndex++;//Двигаем его ниже
						}
					}
					else
					{
						col.DisplayIndex = 0;
					}
				}
			}
			AdjustLastColumn();
			SaveExistingColumnsSize();
		}

		/// <summary>
		/// If the visible columns fit in the grid, the last one is star-sized to fill the rest.
		/// Otherwise it is frozen at its actual width. For example, with a grid of 800, a sum of
		/// 700 fills and a sum of 900 freezes. A single visible column always fills.
		/// </summary>
		private void AdjustLastColumn()
		{
			var currentWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
			var lastColumn = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
												 .OrderBy(c => c.DisplayIndex).LastOrDefault();
			if (ExplorerGrid.ActualWidth >= currentWidth)
			{
				lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
			}
			else
			{
				lastColumn.Width = lastColumn.ActualWidth;
			}
			if (ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Count() == 1)
			{
				lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
			}
		}

		/// <summary>
		/// Copies each selected column's actual width and DisplayIndex into its entry and persists
		/// all entries under viewName. Widths are truncated to int, so 123.7 is saved as 123.
		/// </summary>
		private void SaveExistingColumnsSize()
		{
			foreach (var obj in ExplorerGrid.Columns)
			{
				foreach (var col in ColumnDefinitionsFilterList)
				{
					if (col.ColumnDefinition.UnequalName == obj.SortMemberPath)
					{
						if (col.IsSelected)
						{
							col.ColumnDefinition.DefaultColumnWidth = (int)obj.ActualWidth;
							col.ColumnDefinition.DisplayIndex = obj.DisplayIndex;
						}
					}
				}
			}
			columnDefinitionManager.SaveColumnDefinitionSettings(viewName, ColumnDefinitionsFilterList);
		}

		/// <summary>
		/// Only flags the change once the grid has its first size. ExplorerGrid_SizeChanged does
		/// the adjusting.
		/// </summary>
		private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (ActualWidth > 0 && dataGridSizeSetted.Task.Status == TaskStatus.RanToCompletion)
			{
				mainWindowSizeChanged = true;
			}
		}

		/// <summary>
		/// The properties panel starts hidden when the view appears with nothing current or
		/// selected.
		/// </summary>
		private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
		{
			if (ActualWidth > 0 && ActualHeight > 0 && ExplorerGrid != null && ExplorerGrid.CurrentItem == null && selectedItem == null)
			{
				HideProperties();
			}
		}

		/// <summary>
		/// UpdateLayout forces the layout pass after the panel hides, so AdjustLastColumn measures
		/// the new widths.
		/// </summary>
		private void HideProperties()
		{
			PropertiesPanel.HidePropertiesPanel();
			ExplorerGrid.UpdateLayout();
			AdjustLastColumn();
		}

		private void ShowProperties()
		{
			PropertiesPanel.ShowPropertiesPanel();
		}
	}
}
