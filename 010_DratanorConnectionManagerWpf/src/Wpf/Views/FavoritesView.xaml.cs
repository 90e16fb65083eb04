/*
 * Shows the favorites list in a WPF DataGrid (ExplorerGrid) and connects it through MvvmCross to
 * FavoritesViewModel. User actions such as sorting, single and multi-selection, filter text,
 * paging and adding or removing favorites go to view-model commands through wrapper objects, which
 * ExplorerGrid_Loaded creates. The view model calls back through a select-item interaction. Column
 * layout is restored from the column definition manager only after three one-shot signals have
 * completed: the grid has a width, content has arrived and layout has run. Widths and display
 * order are saved again after reorders, resizes and column-filter changes. A Ctrl/Shift/checkbox
 * multi-selection list is kept apart from the grid's single SelectedItem and pushed to the view
 * model after each change.
 */
namespace Dratanor.ConnectionManager.Wpf.Views
{
    using Dratanor.ConnectionManager.Core.Interactions;
    using Dratanor.ConnectionManager.Core.Localization;
    using Dratanor.ConnectionManager.Core.Models;
    using Dratanor.ConnectionManager.Core.ViewModels;
    using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
    using Dratanor.ConnectionManager.Wpf.Attributes;
    using Dratanor.ConnectionManager.Wpf.Interactions;
    using Dratanor.ConnectionManager.Wpf.Managers;
    using Dratanor.ConnectionManager.Wpf.Models;
    using Dratanor.ConnectionManager.Wpf.UserControls;
    using MvvmCross;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Localization;
    using MvvmCross.Platforms.Wpf.Views;
    using MvvmCross.ViewModels;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for Favorites View.
    /// </summary>
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", ContextTab = true, OpenNewTab = false)]
    public partial class FavoritesView : MvxWpfView, IColumnFilter
    {
        /// <summary>
        /// Resolved from the MvvmCross IoC container when the type is first used, so ILocalization
        /// must already be registered by then; the constructor only uses it to build TextSource.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        /// <summary>
        /// Loads and saves column settings keyed by viewName. It is resolved in the constructor,
        /// and InitColumns resolves it again if it is null.
        /// </summary>
        private IColumnDefinitionManager columnDefinitionManager;
        /// <summary>
        /// The command wrappers below and selectItemInteraction stay null until ExplorerGrid_Loaded
        /// builds them. Handlers that call them without a null check must therefore only run after
        /// the grid has loaded.
        /// </summary>
        private ViewToModelSimpleCommand<FavoritesView, FavoritesViewModel> loadMoreCommand;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, UpdateModelSortingRequest> setSortingCommand;
        private ModelToViewInteraction<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel> selectItemInteraction;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel> selectCommand;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, string> filterChangedCommand;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, List<RepositoryEntityViewModel>> setSelectedItemsCommand;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel> addFavoriteCommand;
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel> removeFavoriteCommand;
        /// <summary>
        /// Backing store for ContentCollection, filled by the one-way binding to the view model's
        /// Content.
        /// </summary>
        private MvxObservableCollection<RepositoryEntityViewModel> contentCollection;
        /// <summary>
        /// The single selection last accepted by the selection handlers, or null when none.
        /// ExplorerGrid_Loaded and ResetGridSettings read it.
        /// </summary>
        private object selectedItem;
        /// <summary>
        /// Set to true only by ExplorerGrid_Loaded when the grid loads with no current or selected
        /// item. Until then, ExplorerGrid_SelectionChanged never stores a selection or shows the
        /// properties panel.
        /// </summary>
        private bool canSelect;
        /// <summary>
        /// Items picked with Ctrl, Shift or row checkboxes. ExplorerGrid_Loaded replaces it with a
        /// fresh list, and setSelectedItemsCommand sends it to the view model after each change.
        /// </summary>
        private List<RepositoryEntityViewModel> multiSelectItems;
        /// <summary>
        /// Anchor row index for Shift ranges; Ctrl clicks and checkbox clicks also move it.
        /// </summary>
        private int initialShiftIndexSelection;
        /// <summary>
        /// The view name and last selected column recorded at the end of UpdateColumnsSize. On the
        /// next pass for the same view, a star-width column that was the previous last column gets
        /// its minimum width instead of its default.
        /// </summary>
        private string prevViewName;
        private string prevLastColumn;
        /// <summary>
        /// Raised by MvxWpfView_SizeChanged once the grid has a width, and consumed by
        /// ExplorerGrid_SizeChanged so that only resizes of the view itself trigger a column adjust
        /// and save.
        /// </summary>
        private bool mainWindowSizeChanged;
        /// <summary>
        /// ScrollViewer found as the Child of the grid's first visual child when that child is a
        /// Decorator; it stays null otherwise.
        /// </summary>
        private ScrollViewer scroll;
        /// <summary>
        /// Grid width at the last resize-driven column adjustment, compared to skip repeated work
        /// for an unchanged width.
        /// </summary>
        private double prevWidth;
        /// <summary>
        /// True means the next Shift click sets the anchor instead of extending a range.
        /// </summary>
        private bool isFirstShift = true;
        /// <summary>
        /// Row index of the previous Shift or Ctrl click, used as the far end of the current range;
        /// -1 means there is none.
        /// </summary>
        private int prevIndex = -1;
        /// <summary>
        /// Key for LoadColumnSettings and SaveColumnDefinitionSettings, also compared with
        /// prevViewName.
        /// </summary>
        private string viewName = "Favorits";

        /// <summary>
        /// Initializes a new instance of the <see cref="FavoritesView"/> class.
        /// </summary>
        public FavoritesView()
        {
            // Must run first, because every later step and handler touches elements named in the
            // markup.
            this.InitializeComponent();
            this.TextSource = localization.GetTextSource(nameof(FavoritesViewModel));

            // ContentCollection follows the view model's Content one way. The binding only becomes
            // live when set.Apply() runs below.
            var set = this.CreateBindingSet<FavoritesView, FavoritesViewModel>();
            _ = set.Bind(this).For(view => view.ContentCollection).To(model => model.Content).OneWay();

            // Gives the list a non-null value before the grid loads; InitColumns later replaces it
            // with the saved settings.
            this.ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();
            this.columnDefinitionManager = MvvmCross.Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            set.Apply();
        }

        /// <summary>
        /// Each source is completed once by its own event handler: grid size, first non-empty
        /// content, and first real layout. Every SetResult call is guarded by a Status check,
        /// because completing a TaskCompletionSource twice throws InvalidOperationException.
        /// </summary>
        private readonly TaskCompletionSource<bool> dataGridSizeSetted = new ();
        private readonly TaskCompletionSource<bool> contentTypeSetted = new ();
        private readonly TaskCompletionSource<bool> gridLayoutUpdated = new ();

        /// <summary>
        /// Initialize Columns.
        /// </summary>
        /// <returns> Task.</returns>
        private async Task InitializeColumns()
        {
            // InitColumns runs only after all three signals have completed. On any later Loaded
            // the tasks are already complete, so the settings are reloaded at once. ContinueWith
            // uses the current task scheduler and is not tied to the UI thread, so InitColumns
            // applies the grid changes through the application dispatcher.
            await Task.WhenAll(new Task<bool>[] { this.dataGridSizeSetted.Task, this.contentTypeSetted.Task, this.gridLayoutUpdated.Task }).ContinueWith(
                x =>
                {
                    this.InitColumns();
                });
        }

        /// <summary>
        /// Gets or sets text source
        /// </summary>
        public IMvxLanguageBinder TextSource { get; set; }

        /// <summary>
        /// Handles on the explorer grid loaded event.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void ExplorerGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // A grid that loads with no current item and no remembered selection starts with
            // nothing highlighted. Only this case enables canSelect.
            if (sender is DataGrid grid && grid.CurrentItem == null && this.selectedItem == null)
            {
                this.ExplorerGrid.UnselectAll();
                this.canSelect = true;
            }

            // Lets the view model drive the grid: raising its SelectItemInteraction calls
            // SelectItem with the requested entity.
            this.selectItemInteraction = new ModelToViewInteraction<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(
                this,
                viewModel => viewModel.SelectItemInteraction,
                this.SelectItem);

            // Each wrapper below pairs this view with a selector for one view-model command, so
            // Execute calls reach the command on the bound FavoritesViewModel.
            this.loadMoreCommand = new ViewToModelSimpleCommand<FavoritesView, FavoritesViewModel>(
                this,
                viewModel => viewModel.LoadMoreCommand);

            this.setSortingCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, UpdateModelSortingRequest>(
                this,
                viewModel => viewModel.SetSortingCommand);

            this.selectCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(
                this,
                viewModel => viewModel.ItemSelectedCommand);

            this.filterChangedCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, string>(
                this,
                viewModel => viewModel.FilterChangedCommand);

            this.setSelectedItemsCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, List<RepositoryEntityViewModel>>(
                this,
                viewModel => viewModel.SetSelectedItemsCommand);

            this.addFavoriteCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(
                this,
                viewModel => viewModel.AddFavoriteCommand);

            this.removeFavoriteCommand = new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(
                this,
                viewModel => viewModel.RemoveFavoriteCommand);

            // The grid calls ScrollPagingAction when scrolling asks for another page. SelectItem
            // clears it for a while so that programmatic scrolling does not load more pages.
            this.ExplorerGrid.ScrollPagingAction = this.LoadPage;

            // Walks the grid's template to find its ScrollViewer, which SelectItem uses to scroll
            // to a chosen row.
            if (this.VisualChildrenCount != 0)
            {
                if (VisualTreeHelper.GetChildrenCount(this.ExplorerGrid) > 0)
                {
                    var child = VisualTreeHelper.GetChild(this.ExplorerGrid, 0);
                    if (child is Decorator border)
                    {
                        this.scroll = border.Child as ScrollViewer;
                    }
                }
            }

            // Each load starts with an empty multi-selection list.
            this.multiSelectItems = new List<RepositoryEntityViewModel>();

            // Fire and forget: the task waits on the three signals, so it returns immediately
            // here.
            _ = this.InitializeColumns();
            // ExplorerGrid_Unloaded removes this handler, so repeated Loaded/Unloaded cycles keep
            // one subscription.
            this.ContentCollection.CollectionChanged += this.ContentCollection_CollectionChanged;
        }

        private void ContentCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The first change that leaves the collection non-empty completes the content signal.
            // Later changes only check Status, and clearing the collection never resets it.
            if(this.ContentCollection.Count > 0 && this.contentTypeSetted.Task.Status != TaskStatus.RanToCompletion )
            {
                this.contentTypeSetted.SetResult(true);
            }
        }

        /// <summary>
        /// Inits the columns.
        /// </summary>
        private async void InitColumns()
        {
            // Guards for the case where the fields were cleared after construction, so
            // LoadColumnSettings always has a manager.
            if (this.ColumnDefinitionsFilterList == null)
            {
                this.ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();
            }

            if (this.columnDefinitionManager == null)
            {
                this.columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            }

            // Replaces the whole list with the saved settings for this view. Objects the column
            // filter received earlier are not updated.
            this.ColumnDefinitionsFilterList = this.columnDefinitionManager.LoadColumnSettings(this.viewName);
            // Column widths, order and visibility are grid properties, so UpdateColumnsSize must
            // run on the dispatcher thread.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateColumnsSize();
            }).Task;
        }

        /// <summary>
        /// Update Columns.
        /// </summary>
        public void UpdateColumns()
        {
            // Snapshot of the visible columns in display order, taken before everything is
            // collapsed, so that columns already shown keep their positions. It expects at least
            // one visible column.
            var existingOrder = this.ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).Select(c => c).ToList();
            // Marks the current last column as star width. The loop below sees IsStar and gives
            // that column its minimum width instead of its saved default.
            this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            // Hides every column; only filters with IsSelected bring theirs back.
            this.ExplorerGrid.Columns.ToList().ForEach(c => c.Visibility = Visibility.Collapsed);
            var count = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();
            // Newly selected columns are numbered after the former last visible one. For example,
            // with visible indexes 0 to 2, two added columns get 3 and 4.
            int displayIndex = existingOrder.LastOrDefault().DisplayIndex;
            this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).ToList().ForEach(
                f =>
                {
                    // Filters and grid columns are matched by SortMemberPath equal to the
                    // definition's UnequalName, so every selected filter needs a grid column with
                    // that path.
                    var column = this.ExplorerGrid.Columns.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).FirstOrDefault();
                    column.Visibility = Visibility.Collapsed;
                    if (existingOrder.Exists(c => c.SortMemberPath == f.ColumnDefinition.UnequalName))
                    {
                        column.DisplayIndex = existingOrder.FirstOrDefault(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).DisplayIndex;
                        // Columns that cannot be hidden get one and a half times the configured
                        // minimum; for example, a minimum of 80 becomes 120.
                        column.MinWidth = f.ColumnDefinition.CanBeHidden ? f.ColumnDefinition.MinColumnWidth : f.ColumnDefinition.MinColumnWidth * 1.5;
                        column.Visibility = Visibility.Visible;

                        if (column.Width.IsStar)
                        {
                            column.Width = f.ColumnDefinition.CanBeHidden ? f.ColumnDefinition.MinColumnWidth : f.ColumnDefinition.MinColumnWidth * 1.5;
                        }
                        else
                        {
                            column.Width = f.ColumnDefinition.DefaultColumnWidth;
                        }
                    }
                    else
                    {
                        // A column that was not visible before is appended at the end with its
                        // minimum width.
                        column.Visibility = Visibility.Visible;
                        column.DisplayIndex = ++displayIndex;
                        column.Width = f.ColumnDefinition.MinColumnWidth;
                    }

                    // Keeps the header list used for UI automation in the same order as the
                    // visible columns.
                    this.automationExplorerHeaders.ItemsSource = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
                });

            // Renumbers the visible columns from 0 to close the gaps left by hidden ones; for
            // example, indexes 0, 2 and 5 become 0, 1 and 2.
            displayIndex = 0;
            this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList().ForEach(c =>
            {
                c.DisplayIndex = displayIndex++;
            });

            // The last column is fitted first, so the widths saved below match what is shown; the
            // filter popup is closed as well.
            this.AdjustLastColumn();
            this.ColumnFilterMenuPopup.IsOpen = false;
            this.SaveExistingColumnsSize();
        }

        /// <summary>
        /// Gets or sets the content collection.
        /// </summary>
        public MvxObservableCollection<RepositoryEntityViewModel> ContentCollection {
            get
            {
                // A plain field with no change notification; the binding set in the constructor
                // assigns it.
                return this.contentCollection;
            }
            set
            {
                this.contentCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets the column definitions filter list.
        /// </summary>
        public MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList { get; set; }

        /// <summary>
        /// Sets the scrolling action for the data grid in the view model.
        /// </summary>
        private void LoadPage()
        {
            // Does nothing until ExplorerGrid_Loaded has created the wrapper.
            this.loadMoreCommand?.Execute();
        }

        /// <summary>
        /// Blocks auto scrolling for datagrid in the view model.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void BlockScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the bring-into-view request handled stops it from reaching the scroll host,
            // so the grid does not scroll to reveal the element that raised it.
            e.Handled = true;
        }

        /// <summary>
        /// Selects the item in the view model.
        /// </summary>
        /// <param name="model"> The model.</param>
        private void SelectItem(RepositoryEntityViewModel model)
        {
            // Runs when the view model raises SelectItemInteraction. It selects the row, stops
            // paging, scrolls to the item, reports the selection and restores paging later.
            if (model != null)
            {
                this.ExplorerGrid.SelectedItem = model;
                // Cleared so that the scroll below cannot trigger LoadMoreCommand; RestorePaging
                // puts the action back.
                this.ExplorerGrid.ScrollPagingAction = null;
                var pos = this.ExplorerGrid.Items.IndexOf(model);
                if (this.VisualChildrenCount != 0)
                {
                    // Looks up the ScrollViewer again, in case the template was rebuilt after
                    // load; failures here are ignored and the earlier value is kept.
                    try
                    {
                        if (VisualTreeHelper.GetChildrenCount(this.ExplorerGrid) > 0)
                        {
                            var child = VisualTreeHelper.GetChild(this.ExplorerGrid, 0);
                            if (child is Decorator border)
                            {
                                this.scroll = border.Child as ScrollViewer;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Uses the item index as the vertical offset. This lines up with item-based
                // scrolling, where one offset unit is one row, so index 25 brings row 25 to the
                // top.
                this.scroll.ScrollToVerticalOffset(pos);
                this.selectCommand.Execute(model);
                _ = this.RestorePaging();
            }
            else
            {
                // A null request clears the selection in both the view model and the grid.
                this.selectCommand.Execute(null);
                this.ExplorerGrid.SelectedItem = null;
            }
        }

        async private Task RestorePaging()
        {
            // Waits 1.5 seconds without holding the UI thread, then reattaches paging on the
            // dispatcher. Paging scrolls during that window are ignored.
            await Task.Delay(1500).ConfigureAwait(false);
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.ExplorerGrid.ScrollPagingAction = this.LoadPage;
            }).Task;
        }

        /// <summary>
        /// Finds the UI element by name in the view model.
        /// </summary>
        /// <typeparam name="T">Specified type.</typeparam>
        /// <param name="element">The framework UI element.</param>
        /// <param name="sChildName">The specified framework UI element name.</param>
        /// <returns>The specified child element.</returns>
        public T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
        {
            // Depth-first search of the visual tree for the first element of type T whose Name
            // matches exactly, using case-sensitive ordinal comparison. It returns null when none
            // matches. Children that are not FrameworkElement are skipped together with their
            // subtrees.
            T childElement = null;

            var nChildCount = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < nChildCount; i++)
            {
                if (!(VisualTreeHelper.GetChild(element, i) is FrameworkElement child))
                {
                    continue;
                }

                if (child is T && child.Name.Equals(sChildName))
                {
                    childElement = (T)child;
                    break;
                }

                childElement = this.FindElementByName<T>(child, sChildName);

                if (childElement != null)
                {
                    break;
                }
            }

            return childElement;
        }

        private void ResetGridSettings(ResetGridSortAndSelectionSettingsRequest obj = null)
        {
            // Grid selection is cleared only when this view has a remembered selection; the sort
            // glyphs are reset in either case.
            if (this.selectedItem != null)
            {
                this.ExplorerGrid.SelectedItem = null;
            }

            this.SetDefaultSorting();
        }

        private void ExplorerGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            // Only a left double-click does anything; other buttons are swallowed.
            if (e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            // When a row other than the first is selected and the pointer is not over it, the
            // double-click is ignored, so it cannot act on a row the user is not pointing at.
            if (this.ExplorerGrid.SelectedIndex > 0 &&
                this.ExplorerGrid.ItemContainerGenerator.ContainerFromIndex(this.ExplorerGrid.SelectedIndex) is DataGridRow row &&
                !row.IsMouseOver)
            {
                e.Handled = true;
                return;
            }

            // Climbs from the clicked element to the cell or header that contains it; clicks
            // outside both end with null and are left alone.
            while (originalSource != null && !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null)
            {
                return;
            }

            // A header double-click is marked handled but still goes through the checks below.
            if (originalSource is DataGridColumnHeader)
            {
                e.Handled = true;
            }

            // For a repository row, the unlock command runs only when the flag checked here is set
            // and the command can execute; other repositories do nothing.
            if (this.ExplorerGrid.SelectedItem is RepositoryViewModel repository)
            {
                if (this.ExplorerGrid.DataContext is FavoritesViewModel model)
                {
                    if (repository.IsSecretServerRepository && model.UnlockRepositoryCommand.CanExecute())
                    {
                        model.UnlockRepositoryCommand.Execute();
                        return;
                    }
                }
            }
            else if (originalSource is DataGridCell && this.ExplorerGrid.DataContext is FavoritesViewModel favorites)
            {
                favorites.FolderDoubleClickCommand.Execute();
            }
        }

        private void ExplorerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A single pick is remembered and shown in the properties panel only after canSelect
            // is enabled and when it is not a repository. A single pick also clears any
            // multi-selection.
            if (this.ExplorerGrid.SelectedItem != null && this.canSelect && !(this.ExplorerGrid.SelectedItem is RepositoryViewModel))
            {
                this.selectedItem = this.ExplorerGrid.SelectedItem;
                this.ShowProperties();
                this.UnselectAllMultiselect();
            }
            else
            {
                this.selectedItem = null;
                this.HideProperties();
            }

            // The view model is told about every selection change. A null or non-entity selection
            // is sent as null.
            this.selectCommand.Execute(this.ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
        }

        private void ExplorerGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the grid shows or hides the properties panel based on the current
            // selection, without notifying the view model.
            if (this.ExplorerGrid.SelectedItem != null)
            {
                this.ShowProperties();
                this.selectedItem = this.ExplorerGrid.SelectedItem;
            }
            else
            {
                this.selectedItem = null;
                this.HideProperties();
            }
        }

        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            // Returns the nearest ancestor of type T, or source itself when it matches. It steps
            // through visual parents and falls back to the logical parent when an element is not a
            // Visual or Visual3D, or has no visual parent. It returns null at the root.
            DependencyObject parent = source;
            while ((parent != null) && !(parent is T))
            {
                DependencyObject newparent = null;
                if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D)
                {
                    newparent = VisualTreeHelper.GetParent(parent);
                }

                if (newparent == null)
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                else
                {
                    parent = newparent;
                }
            }

            return parent as T;
        }

        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Swallows right-button down so the grid does not change selection; the context menu
            // is handled on button up.
            e.Handled = true;
        }

        private void ExplorerGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Toggles the direction itself: Ascending becomes Descending, and Descending or no
            // sort becomes Ascending.
            if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
            {
                e.Column.SortDirection = ListSortDirection.Descending;
            }
            else
            {
                e.Column.SortDirection = ListSortDirection.Ascending;
            }

            var sortDirection = e.Column.SortDirection;
            var sortColumn = e.Column.SortMemberPath;

            // The view model performs the sort, so the event is marked handled below and the
            // DataGrid does not sort its own view. SortDirection always has a value here because
            // it was just set.
            this.setSortingCommand.Execute(new UpdateModelSortingRequest
            {
                SortDirection = sortDirection.Value,
                SortColumn = sortColumn,
            });
            // Sorting moves rows, so the multi-selection and Shift anchor indexes are dropped.
            this.UnselectAllMultiselect();
            e.Handled = true;
        }

        private void SetDefaultSorting()
        {
            // Only the sort glyphs change: the column bound to "Name" shows ascending and all
            // others show none; the view model is not told.
            foreach (var column in this.ExplorerGrid.Columns)
            {
                if (column.SortMemberPath == "Name")
                {
                    column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    continue;
                }

                column.SortDirection = null;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The filter is sent only on Enter. TbFilter_TextChanged still clears the
            // multi-selection on every keystroke.
            if (e.Key == Key.Return)
            {
                this.filterChangedCommand?.Execute((e.OriginalSource as TextBox).Text);
            }
        }

        private void BlockAutoScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void Bt_AddConnection_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The right-click is swallowed and the button's context menu is hidden, so
            // right-clicking the button shows no menu.
            e.Handled = true;
            var control = sender as Button;
            control.ContextMenu.Visibility = Visibility.Hidden;
            var cntMenu = control.ContextMenu;
        }

        private void ButtonRemoveFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled so the row under the button does not also process the click and change
            // selection. The button's Tag carries the row's entity, and a Tag of another type is
            // sent as null.
            e.Handled = true;

            var position = e.GetPosition(null);
            var target = this.ExplorerGrid.InputHitTest(position);
            var type = (sender as Button).Tag;
            this.removeFavoriteCommand.Execute(type as RepositoryEntityViewModel);
        }

        private void ButtonAddFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same pattern as removal: the Tag entity goes to AddFavoriteCommand, and the click
            // does not reach the row.
            e.Handled = true;

            var position = e.GetPosition(null);
            var target = this.ExplorerGrid.InputHitTest(position);
            var type = (sender as Button).Tag;
            this.addFavoriteCommand.Execute(type as RepositoryEntityViewModel);
        }

        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ctrl+click toggles one row in the multi-selection and clears the grid's single
            // selection. The clicked row becomes the anchor: it sets prevIndex when added and
            // resets it to -1 when removed.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (sender is CustomDataGridRow row)
                {
                    if (row.DataContext is RepositoryEntityViewModel item)
                    {
                        if (this.ExplorerGrid.SelectedItem != null)
                        {
                            this.ExplorerGrid.SelectedItem = null;
                        }

                        if (!this.multiSelectItems.Contains(item))
                        {
                            this.multiSelectItems.Add(item);
                            this.setSelectedItemsCommand.Execute(this.multiSelectItems);
                            item.IsMultiSelected = true;
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = row.GetIndex();
                            this.prevIndex = this.initialShiftIndexSelection;
                        }
                        else
                        {
                            this.multiSelectItems.Remove(item);
                            this.setSelectedItemsCommand.Execute(this.multiSelectItems);
                            item.IsMultiSelected = false;
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = row.GetIndex();
                            this.prevIndex = -1;
                        }
                    }
                }

                // Handled so the grid does not apply its own selection for the click.
                e.Handled = true;
                return;
            }

            // Shift+click extends a range from the anchor (initialShiftIndexSelection) to the
            // clicked row, using prevIndex as the previous far end to decide which rows to drop
            // and which to add.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (sender is CustomDataGridRow row)
                {
                    var curIndex = row.GetIndex();
                    if (row.DataContext is RepositoryEntityViewModel item)
                    {
                        if (this.ExplorerGrid.SelectedItem != null)
                        {
                            this.ExplorerGrid.SelectedItem = null;
                        }

                        // The first Shift click only sets the anchor and selects that one row.
                        if (this.isFirstShift)
                        {
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = row.GetIndex();
                            if (!this.multiSelectItems.Contains(item))
                            {
                                this.multiSelectItems.Add(item);
                                item.IsMultiSelected = true;
                                this.setSelectedItemsCommand.Execute(this.multiSelectItems);
                            }
                        }
                        else
                        {
                            // Worked case with anchor 3 and prevIndex 3. Clicking 7 selects rows 3
                            // to 7. Clicking 5 after that falls to the branch below and unselects
                            // 6 to 7.
                            if (curIndex > this.initialShiftIndexSelection)
                            {
                                if (curIndex > this.prevIndex)
                                {
                                    if (this.prevIndex < this.initialShiftIndexSelection && this.prevIndex >= 0)
                                    {
                                        this.UnselectRangeDataGridRow(this.prevIndex, this.initialShiftIndexSelection);
                                    }

                                    this.SelectRangeDataGridRow(this.initialShiftIndexSelection, curIndex);
                                }
                                else
                                {
                                    this.UnselectRangeDataGridRow(curIndex + 1, this.prevIndex);
                                }
                            }
                            else
                            {
                                // Continuing the example, clicking 1 after 5 unselects 3 to 5 and
                                // then selects 1 to 3, so the anchor is added back. Clicking 2
                                // after that unselects row 1 only, leaving 2 to 3.
                                if (curIndex < this.prevIndex && this.prevIndex >= 0)
                                {
                                    this.UnselectRangeDataGridRow(this.initialShiftIndexSelection, this.prevIndex);
                                    this.SelectRangeDataGridRow(curIndex, this.initialShiftIndexSelection);
                                }
                                else if (curIndex > this.prevIndex && this.prevIndex >= 0)
                                {
                                    if (this.prevIndex <= this.initialShiftIndexSelection)
                                    {
                                        this.UnselectRangeDataGridRow(this.prevIndex, curIndex - 1);
                                    }
                                    else
                                    {
                                        this.SelectRangeDataGridRow(curIndex, this.prevIndex);
                                    }
                                }
                                else
                                {
                                    // With no previous end (prevIndex -1), rows from the click up
                                    // to the anchor are selected.
                                    this.SelectRangeDataGridRow(curIndex, this.initialShiftIndexSelection);
                                }
                            }
                        }

                        // The clicked row becomes the far end for the next Shift click.
                        this.prevIndex = curIndex;
                    }
                }

                e.Handled = true;
                return;
            }

            // A plain single click on a row's checkbox hides the properties panel when the row is
            // not yet multi-selected and clears the grid's single selection. The click itself is
            // left for normal handling.
            if (sender is CustomDataGridRow shiftRow && (e.ClickCount == 1))
            {
                if ((shiftRow.DataContext is RepositoryEntityViewModel item) && (VisualUpwardSearch<CheckBox>(Mouse.DirectlyOver as DependencyObject) != null))
                {
                    // Checkbox has been clicked
                    if (item.IsMultiSelected != true)
                    {
                        this.selectedItem = null;
                        this.HideProperties();
                    }

                    // DataGrid STILL has SelectedItem set, unset it
                    if (this.ExplorerGrid.SelectedItem != null)
                    {
                        this.ExplorerGrid.SelectedItem = null;
                    }
                }
            }

            e.Handled = false;
        }

        private void SelectRangeDataGridRow(int startIndex, int stopIndex)
        {
            // Both bounds are inclusive and index into the grid's Items. Rows already in the list
            // are skipped, and the list is sent to the view model once after the loop.
            for (int i = startIndex; i <= stopIndex; i++)
            {
                if (this.ExplorerGrid.Items[i] is RepositoryEntityViewModel item)
                {
                    if (!this.multiSelectItems.Contains(item))
                    {
                        this.multiSelectItems.Add(item);
                        item.IsMultiSelected = true;
                    }
                }
            }

            this.setSelectedItemsCommand.Execute(this.multiSelectItems);
        }

        private void UnselectRangeDataGridRow(int startIndex, int stopIndex)
        {
            // Inclusive on both ends like SelectRangeDataGridRow; rows not in the list are
            // skipped.
            for (int i = startIndex; i <= stopIndex; i++)
            {
                if (this.ExplorerGrid.Items[i] is RepositoryEntityViewModel item)
                {
                    if (this.multiSelectItems.Contains(item))
                    {
                        this.multiSelectItems.Remove(item);
                        item.IsMultiSelected = false;
                    }
                }
            }

            this.setSelectedItemsCommand.Execute(this.multiSelectItems);
        }

        private void UnselectAllMultiselect()
        {
            // Row flags are cleared only when the three-state button has a definite value or the
            // list is non-empty; the Shift state is always reset.
            if (this.Selection3StateButton.IsChecked.HasValue || this.multiSelectItems.Count > 0)
            {
                foreach (var row in this.ExplorerGrid.Items)
                {
                    if (row is RepositoryEntityViewModel item)
                    {
                        item.IsMultiSelected = false;
                    }
                }

                this.multiSelectItems.Clear();
            }

            this.isFirstShift = true;
            this.initialShiftIndexSelection = 0;
            this.prevIndex = -1;
            // The view model receives a new empty list rather than the field.
            this.setSelectedItemsCommand.Execute(new List<RepositoryEntityViewModel>());

            // The loading-selection flag is reset only when the grid's data context is an
            // ExplorerViewModel.
            if (this.ExplorerGrid.DataContext is ExplorerViewModel model)
            {
                model.NeedToSelectLoadingItems = false;
            }
        }

        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled so the checkbox does not toggle itself; the entity in its Tag is toggled
            // manually below.
            e.Handled = true;

            var position = e.GetPosition(null);
            _ = this.ExplorerGrid.InputHitTest(position);
            if ((sender as CheckBox).Tag is RepositoryEntityViewModel item)
            {
                if (item.IsMultiSelected != true)
                {
                    this.selectedItem = null;
                    this.HideProperties();
                }

                if (this.ExplorerGrid.SelectedItem != null)
                {
                    this.ExplorerGrid.SelectedItem = null;
                }

                item.IsMultiSelected = !item.IsMultiSelected;
                var tempItems = new List<RepositoryEntityViewModel>();
                // Rebuilds the selection in grid order from every row whose flag is set. The
                // anchor ends at the last such row that has a generated container; for example,
                // with rows 2 and 5 checked, the anchor is 5.
                foreach (var rowItem in this.ExplorerGrid.Items)
                {
                    if ((rowItem is RepositoryEntityViewModel row) && row.IsMultiSelected)
                    {
                        if (this.ExplorerGrid.ItemContainerGenerator.ContainerFromItem(row) is CustomDataGridRow cusRow)
                        {
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = cusRow.GetIndex();
                        }

                        tempItems.Add(row);
                        if (!this.multiSelectItems.Contains(row))
                        {
                            this.multiSelectItems.Add(row);
                        }
                    }
                }

                // The rebuilt list replaces the field and is what the view model receives.
                this.multiSelectItems = tempItems;

                this.setSelectedItemsCommand.Execute(tempItems);
            }
        }

        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as ToggleButton;
            if (this.ExplorerGrid.DataContext is FavoritesViewModel model)
            {
                this.isFirstShift = true;
                // The toggle has three states. Indeterminate clears the list and turns off
                // NeedToSelectLoadingItems, and checked adds every loaded row and turns the flag
                // on. Unchecked also ends up setting the flag to true.
                if (!button.IsChecked.HasValue)
                {
                    model.NeedToSelectLoadingItems = false;
                    this.multiSelectItems.Clear();
                }
                else if (button.IsChecked.Value)
                {
                    model.NeedToSelectLoadingItems = true;
                    this.HideProperties();
                    foreach (var row in this.ExplorerGrid.Items)
                    {
                        if (row is RepositoryEntityViewModel item)
                        {
                            if (!this.multiSelectItems.Contains(item))
                            {
                                this.multiSelectItems.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    model.NeedToSelectLoadingItems = !button.IsChecked.Value;
                }
            }
        }

        private void MvxWpfView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape drops the whole multi-selection.
            if (e.Key == Key.Escape)
            {
                this.UnselectAllMultiselect();
            }
        }

        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UnselectAllMultiselect();
        }

        private async void BorderCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu opens 150 ms after the press, and the call does not wait for any further
            // input.
            await Task.Delay(150);

            var border = sender as Border;
            this.ShowContextMenu(border);
            e.Handled = false;
        }

        private async void ExplorerGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // The border under the pointer is found before any await, so later pointer movement
            // does not change which menu opens.
            var mouseElement = Mouse.DirectlyOver as DependencyObject;
            var border = VisualUpwardSearch<Border>(mouseElement);

            // While tbSelected is visible, right-clicking a row that is not multi-selected
            // replaces the multi-selection with that single row before showing the menu.
            // Right-clicking a multi-selected row keeps the group.
            if (this.tbSelected.Visibility == Visibility.Visible)
            {
                if (e.OriginalSource is DependencyObject original && VisualUpwardSearch<CustomDataGridRow>(original) is CustomDataGridRow row)
                {
                    if (row.IsMultiSelected != true)
                    {
                        this.UnselectAllMultiselect();
                        row.IsSelected = true;
                        this.ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
                        // Delays the menu by 100 ms after the selection change.
                        // ConfigureAwait(true) resumes on the UI thread, which ShowContextMenu
                        // needs.
                        await Task.Delay(100).ConfigureAwait(true);
                        this.ShowContextMenu(border);
                    }
                    else
                    {
                        this.ShowContextMenu(border);
                    }
                }
            }
            else
            {
                if (e.OriginalSource is DependencyObject original && VisualUpwardSearch<CustomDataGridRow>(original) is CustomDataGridRow row)
                {
                    // With nothing selected, the row under the pointer is selected first.
                    // Right-clicking the already selected entity, compared by Id, opens the menu
                    // at once. Any other row is selected and waits 200 ms.
                    if (this.ExplorerGrid.SelectedItem == null)
                    {
                        row.IsSelected = true;
                        this.ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
                        await Task.Delay(100).ConfigureAwait(true);
                        this.ShowContextMenu(border);
                    }
                    else
                    {
                        if (this.ExplorerGrid.SelectedItem is RepositoryEntityViewModel selectedItem)
                        {
                            if (row.DataContext is RepositoryEntityViewModel dataContext)
                            {
                                if (dataContext.Id == selectedItem.Id)
                                {
                                    this.ShowContextMenu(border);
                                }
                                else
                                {
                                    row.IsSelected = true;
                                    this.ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
                                    await Task.Delay(200).ConfigureAwait(true);
                                    this.ShowContextMenu(border);
                                }
                            }
                        }
                    }
                }

                e.Handled = true;
            }
        }

        private void ShowContextMenu(Border border)
        {
            // Expects a non-null border, because the search above can return null. It uses the
            // border's own ContextMenu, applies the shared "ContextMenuControlTemplate" resource,
            // or a null template if the resource is missing, and opens it at the pointer.
            var cntMenu = border.ContextMenu;
            if (cntMenu != null)
            {
                var cntMenuTemplate = Application.Current.TryFindResource("ContextMenuControlTemplate");
                cntMenu.Template = (ControlTemplate)cntMenuTemplate;
                cntMenu.PlacementTarget = border;
                cntMenu.Placement = PlacementMode.MousePoint;
                cntMenu.IsOpen = true;
                cntMenu.StaysOpen = true;
            }
        }

        private void BtnConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the pointer is over the config button, the column popup does not close on
            // outside clicks; leaving the button restores that behaviour.
            this.ColumnFilterMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ColumnFilterMenuPopup.StaysOpen = false;
        }

        private void BtnColumnFilter_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void PART_LeftHeaderGripper_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if (e.HorizontalOffset > 0)
            {
                var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            }
        }

        private void PART_LeftHeaderGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Keeps the last visible column filling the grid while a header is dragged. Its
            // minimum width comes from the filter whose UnequalName matches its SortMemberPath, so
            // such a filter must exist.
            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            var lastColumnMinColumnWidth = this.ColumnDefinitionsFilterList.Where(c => c.ColumnDefinition.UnequalName == lastColumn.SortMemberPath).FirstOrDefault().ColumnDefinition.MinColumnWidth;

            double widthSum = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            // Dragging right while the columns still fit and the last column is at or below its
            // minimum grows that column by 20 px.
            if (e.HorizontalChange > 0f)
            {
                if (this.ExplorerGrid.ActualWidth >= widthSum && lastColumn.ActualWidth <= lastColumnMinColumnWidth)
                {
                    lastColumn.Width = lastColumn.ActualWidth + 20;
                }
            }
            else
            {
                // Dragging left while the columns overflow shrinks the last column by a hundredth
                // of the change when it is above its minimum; for example, -50 px takes 0.5 px
                // off. When the columns fit, the last column goes back to star width.
                if(this.ExplorerGrid.ActualWidth < widthSum)
                {
                    lastColumn.Width = lastColumn.ActualWidth > lastColumnMinColumnWidth ? (lastColumn.ActualWidth + (e.HorizontalChange / 100)) : lastColumn.ActualWidth;
                }
                else
                {
                    lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
        }

        private void PART_LeftHeaderGripper_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            double sum = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
            // After a drag, the last column is fitted and the new widths and order are saved.
            this.AdjustLastColumn();
            this.SaveExistingColumnsSize();
        }

        /// <summary>
        /// Handles the explorer size changed event.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void ExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first nonzero width completes the size signal for InitializeColumns.
            if (this.ExplorerGrid.ActualWidth > 0)
            {
                if (this.dataGridSizeSetted.Task.Status != TaskStatus.RanToCompletion)
                {
                    this.dataGridSizeSetted.SetResult(true);
                }

                // Later width changes adjust and save only after the view itself has been resized
                // and the width really differs. Width changes that come from inside the view, such
                // as the properties panel, are not saved here.
                if (this.ExplorerGrid.ActualWidth != this.prevWidth && this.mainWindowSizeChanged)
                {
                    this.mainWindowSizeChanged = false;
                    this.prevWidth = this.ExplorerGrid.ActualWidth;

                    this.AdjustLastColumn();
                    this.SaveExistingColumnsSize();
                }
            }
        }

        /// <summary>
        /// Updates the columns size.
        /// </summary>
        private void UpdateColumnsSize()
        {
            // Applies the loaded settings to the grid and runs only when there is at least one
            // filter. It expects at least one selected filter, because the first and last selected
            // entries are dereferenced below.
            if (this.ColumnDefinitionsFilterList.Count > 0)
            {
                var firstSelectedColumn = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).FirstOrDefault();

                _ = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();
                // "Last" means last in list order, not in display order.
                var lastColumn = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).LastOrDefault();

                foreach (var column in this.ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex))
                {
                    foreach (var filter in this.ColumnDefinitionsFilterList)
                    {
                        if (column.SortMemberPath == filter.ColumnDefinition.UnequalName)
                        {
                            if (filter.IsSelected)
                            {
                                // Star-width columns other than the first and last selected get
                                // their saved default width. If one was the previous last column
                                // in the same view, it gets its minimum width instead.
                                if (column.Width.IsStar && !column.SortMemberPath.Equals(lastColumn.ColumnDefinition.UnequalName) && !column.SortMemberPath.Equals(firstSelectedColumn.ColumnDefinition.UnequalName))
                                {
                                    column.Width = filter.ColumnDefinition.DefaultColumnWidth;
                                    if (this.prevViewName == this.viewName && this.prevLastColumn == column.SortMemberPath)
                                    {
                                        column.Width = filter.ColumnDefinition.MinColumnWidth;
                                    }
                                }
                                else
                                {
                                    // Every other selected column gets its default width and a
                                    // minimum width; columns that cannot be hidden get one and a
                                    // half times the minimum.
                                    if (filter.ColumnDefinition.CanBeHidden)
                                    {
                                        column.Width = filter.ColumnDefinition.DefaultColumnWidth;
                                        column.MinWidth = filter.ColumnDefinition.MinColumnWidth;
                                    }
                                    else
                                    {
                                        column.Width = filter.ColumnDefinition.DefaultColumnWidth;
                                        column.MinWidth = filter.ColumnDefinition.MinColumnWidth * 1.5;
                                    }
                                }

                                // A negative saved DisplayIndex means there is no stored position,
                                // so the current one is kept.
                                if (filter.ColumnDefinition.DisplayIndex >= 0)
                                {
                                    column.DisplayIndex = filter.ColumnDefinition.DisplayIndex;
                                }
                            }

                            // Visibility, sorting permission and an invariant upper-case header
                            // are set for each matched column, whether selected or not.
                            column.Visibility = filter.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                                column.CanUserSort = filter.ColumnDefinition.CanBeSorted;
                                column.Header = filter.ColumnDefinition.DisplayName.ToUpperInvariant();
                        }
                    }
                }

                // Renumbers the visible columns from 0 so that saved indexes with gaps or
                // duplicates become one contiguous order.
                int displayIndex = 0;
                this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList().ForEach(c => {
                    c.DisplayIndex = displayIndex++; 
                });

                // If the columns don't fill the grid, set the last column to star size
                double sumColumns = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
                if (ExplorerGrid.ActualWidth > 0 && this.main_grid.ActualWidth >= sumColumns)
                {
                    this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }

                // Remembered for the next pass (see the fields prevViewName and prevLastColumn).
                this.prevLastColumn = lastColumn.ColumnDefinition.UnequalName;
                this.prevViewName = this.viewName;

                this.automationExplorerHeaders.ItemsSource = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
            }
        }
        /// <summary>
        /// Handles the column filter menu popup opened event.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void ColumnFilterMenuPopup_Opened(object sender, System.EventArgs e)
        {
            // The column filter control gets this view as its DataContext and a new list that
            // holds the same filter objects, so changes to the objects reach this view.
            this.ColumnFilter.DataContext = this;
            this.ColumnFilter.SetColumnsList(this.ColumnDefinitionsFilterList.ToList());
        }

        /// <summary>
        /// Handles the explorer column reordered event.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void ExplorerGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // Keeps the column of the first filter in the list fixed in first place. If a reorder
            // put another column first, the other visible columns move up by one, without going
            // past the column count, and the pinned column is set back to index 0.
            if (this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault().SortMemberPath !=
                this.ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName)
            {
                foreach (var column in this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible))
                {
                    if (!column.SortMemberPath.Equals(this.ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName))
                    {
                        if (column.DisplayIndex + 1 < ExplorerGrid.Columns.Count)
                            column.DisplayIndex++;
                    }
                    else
                    {
                        column.DisplayIndex = 0;
                    }
                }
            }

            this.AdjustLastColumn();
            this.SaveExistingColumnsSize();
        }

        /// <summary>
        /// Adjust last column width to star
        /// </summary>
        private void AdjustLastColumn()
        {
            // When the visible columns fit inside the grid, the last one is set to star width to
            // fill the space. Otherwise it is frozen at its current pixel width. It expects at
            // least one visible column.
            double sum = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            var lastDisplayIndexColumnBeforeReorder = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            if (ExplorerGrid.ActualWidth >= sum)
            {
                lastDisplayIndexColumnBeforeReorder.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            else
            {
                lastDisplayIndexColumnBeforeReorder.Width = new DataGridLength(lastDisplayIndexColumnBeforeReorder.ActualWidth);
            }

            // A single visible column is always star width.
            if (this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Count() == 1)
            {
                lastDisplayIndexColumnBeforeReorder.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Saves the existing columns size.
        /// </summary>
        private void SaveExistingColumnsSize()
        {
            // Only selected filters are updated: the width is stored as a truncated int (143.7
            // becomes 143) together with the display index. The whole list, including unselected
            // entries, is then saved under viewName.
            foreach (var column in this.ExplorerGrid.Columns)
            {
                foreach (var filter in this.ColumnDefinitionsFilterList)
                {
                    if (filter.ColumnDefinition.UnequalName == column.SortMemberPath && filter.IsSelected)
                    {
                        filter.ColumnDefinition.DefaultColumnWidth = (int)column.ActualWidth;
                        filter.ColumnDefinition.DisplayIndex = column.DisplayIndex;
                    }
                }
            }

            this.columnDefinitionManager.SaveColumnDefinitionSettings(this.viewName, this.ColumnDefinitionsFilterList);
        }
        /// <summary>
        /// Handles the explorer unloaded event.
        /// </summary>
        /// <param name="sender"> The object.</param>
        /// <param name="e"> The event.</param>
        private void ExplorerGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Matches the subscription made in ExplorerGrid_Loaded.
            this.ContentCollection.CollectionChanged -= this.ContentCollection_CollectionChanged;
        }

        private void ExplorerGrid_LayoutUpdated(object sender, System.EventArgs e)
        {
            // LayoutUpdated fires often. The signal is completed the first time the grid is
            // visible with a nonzero size, and later calls only check Status.
            if (this.ExplorerGrid.ActualHeight > 0 && this.ExplorerGrid.ActualWidth > 0 &&
                this.ExplorerGrid.Visibility == Visibility.Visible && this.gridLayoutUpdated.Task.Status != TaskStatus.RanToCompletion)
            {
                this.gridLayoutUpdated.SetResult(true);
            }
        }

        private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualWidth > 0)
            {
                // Resizes before the grid first has a width are ignored, so the initial layout
                // does not trigger a save.
                if (this.dataGridSizeSetted.Task.Status == TaskStatus.RanToCompletion)
                {
                    this.mainWindowSizeChanged = true;
                }
            }
        }

        private void HideProperties()
        {
            this.PropertiesPanel.HidePropertiesPanel();
            // Forces a synchronous layout pass, so the column ActualWidth values include the space
            // freed by the panel before AdjustLastColumn adds them up.
            this.ExplorerGrid.UpdateLayout();

            this.AdjustLastColumn();
        }

        private void ShowProperties()
        {
            // Showing the panel does not refit the last column.
            this.PropertiesPanel.ShowPropertiesPanel();
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel starts hidden once the view has a real size.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                this.HideProperties();
            }
        }
    }
}
