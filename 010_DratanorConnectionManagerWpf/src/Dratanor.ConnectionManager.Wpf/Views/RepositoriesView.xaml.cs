/*
 * Code-behind for the repositories tree shown in the main window grid. When the tree loads, it
 * connects interaction objects to the view model: the view model can then ask the view to select
 * or expand a node by passing that node's chain of parents, and the view reports that it has
 * loaded. Left-button handling detects double-clicks by hand and delays single-click selection, so
 * a second click or a drag can cancel it. Drags start only from folders of local repositories, and
 * only soon after a click. Drops are accepted only over folder or repository nodes of local
 * repositories, and the dropped payload goes to the view model's move command.
 */
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Converters;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Win32;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [GridPresentation(ShowInMainWindow = true, Grid = nameof(MainWindowGrids.Repositories))]
    public partial class RepositoriesView
    {
        /// <summary>
        /// Created in ReposTree_Loaded; the left-button handler uses it without a null check, so
        /// that handler relies on Loaded having run first.
        /// </summary>
        private FocusChangedInteraction<RepositoriesView, RepositoriesViewModel> focusChangedInteraction;
        /// <summary>
        /// Lets the view model ask the view to select a node; the request is carried out by
        /// SelectTreeViewNodeAction.
        /// </summary>
        private ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, SelectTreeViewNodeRequest> selectTreeViewNodeInteraction;
        /// <summary>
        /// Lets the view model ask the view to expand a node; the request is carried out by
        /// ExpandTreeViewNodeAction.
        /// </summary>
        private ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, ExpandTreeViewNodeRequest> expandTreeViewNodeInteraction;
        private ViewToModelSimpleCommand<RepositoriesView, RepositoriesViewModel> viewLoadedInteraction;

        /// <summary>
        /// Static, so it is resolved from the MvvmCross container once for the type. It is used to
        /// look up a folder's repository type by RepositoryId.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        // Drag-and-drop state
        private Point? startPoint;
        /// <summary>
        /// True while DoDragDrop runs; the delayed single-click checks it so that a drag does not
        /// also select the item.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Holds the pending delayed single-click; each new mouse-down cancels it and clears it to
        /// null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private TreeViewItem lastClicked;
        /// <summary>
        /// Time of the last tracked click. It drives double-click detection (200 ms) and also gates
        /// drag start (800 ms).
        /// </summary>
        private DateTime? lastClickTime;

        public RepositoriesView()
        {
            InitializeComponent();
            // The context menu is a resource rather than part of the visual tree, so it does not
            // inherit the DataContext. Each new DataContext is copied to it by hand.
            var localFolderContextMenu = (ContextMenu)ReposTree.Resources["LocalFolderContextMenu"];
            DataContextChanged += (sender, e) => localFolderContextMenu.DataContext = e.NewValue;
            // Hands the converter a static reference to the menu, so the converter can return it
            // for matching repository types.
            RepositoryTypeToContextMenuConverter.LocalFolderContextMenu = localFolderContextMenu;
        }

        /// <summary>
        /// Forwards the newly selected item to the view model; if the DataContext is not a
        /// RepositoriesViewModel, nothing happens.
        /// </summary>
        private void ReposTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (DataContext as RepositoriesViewModel)?.SelectNodeCommand.Execute(e.NewValue);
        }

        private void ReposTree_Loaded(object sender, RoutedEventArgs e)
        {
            // The interactions are built here rather than in the constructor. Each Loaded event
            // replaces them and runs ViewLoadedCommand again.
            focusChangedInteraction = new FocusChangedInteraction<RepositoriesView, RepositoriesViewModel>(this, viewModel => viewModel.FocusChangedCommand);
            selectTreeViewNodeInteraction = new ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, SelectTreeViewNodeRequest>(this, viewModel => viewModel.SelectTreeViewNodeInteraction, SelectTreeViewNodeAction);
            expandTreeViewNodeInteraction = new ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, ExpandTreeViewNodeRequest>(this, viewModel => viewModel.ExpandTreeViewNodeInteraction, ExpandTreeViewNodeAction);
            viewLoadedInteraction = new ViewToModelSimpleCommand<RepositoriesView, RepositoriesViewModel>(this, viewModel => viewModel.ViewLoadedCommand);
            viewLoadedInteraction.Execute();
        }

        /// <summary>
        /// With a parent stack, the method pops parents top first and expands each one. It then
        /// calls UpdateLayout so the child containers exist before the next lookup. For example,
        /// with repo on top and then folder A, it expands repo, then A, and finally finds the item
        /// among A's children. The stack is emptied in the process, and each parent needs a
        /// generated container. Without a stack, the lookup is delegated to WpfUtils.
        /// </summary>
        private static TreeViewItem ContainerFromItem(ItemsControl itemsControl, object item, Stack<object> parents)
        {
            if (parents != null)
            {
                while (parents.Count > 0)
                {
                    var parent = parents.Pop();
                    var container = itemsControl.ItemContainerGenerator.ContainerFromItem(parent) as TreeViewItem;
                    if (!container.IsExpanded)
                    {
                        container.IsExpanded = true;
                        container.UpdateLayout();
                    }
                    itemsControl = container;
                }
                return itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            }
            return WpfUtils.ContainerFromItem(itemsControl, item);
        }

        private void ExpandTreeViewNodeAction(ExpandTreeViewNodeRequest request)
        {
            // The container is null if the node cannot be found; in that case the request is
            // ignored.
            var treeViewItemControl = ContainerFromItem(this.ReposTree, request.NodeViewModel, request.ParentModels);
            if (treeViewItemControl != null)
            {
                treeViewItemControl.IsExpanded = true;
                treeViewItemControl.UpdateLayout();
            }
        }

        /// <summary>
        /// Sets request.FilePath only when the dialog returns true. A cancelled or closed dialog
        /// leaves FilePath unchanged.
        /// </summary>
        private void ImportEntityItemAction(ImportEntityItemRequest request)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "JSON Files (*.json)|*.json|All files (*.*)|*.*";

            var result = openFileDialog.ShowDialog();

            if (result == true)
            {
                var folderPath = openFileDialog.FileName;
                request.FilePath = folderPath;
            }
        }

        private void SelectTreeViewNodeAction(SelectTreeViewNodeRequest request)
        {
            var treeViewItemControl = ContainerFromItem(this.ReposTree, request.NodeViewModel, request.ParentModels);
            if (treeViewItemControl != null)
            {
                // ClearSelection set to true deselects the node instead of selecting it.
                treeViewItemControl.IsSelected = !request.ClearSelection;
            }
        }

        /// <summary>
        /// Selects the item under the right-click before any later right-button handling. Marking
        /// the event handled stops it from routing further.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = WpfUtils.VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                treeViewItem.IsSelected = true;
                treeViewItem.UpdateLayout();
                e.Handled = true;
            }
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling every bring-into-view request stops the tree from auto-scrolling when an
            // item gets focus or is selected.
            e.Handled = true;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Scrolls by the raw wheel delta. For example, at offset 300 a delta of 120 (wheel
            // rolled away from the user) gives 180, which scrolls up.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (int)e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// A hit whose element is itself an Image is treated as a click on the expand/collapse
        /// glyph.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element, out bool isExpandCollapseImage)
        {
            isExpandCollapseImage = element is Image;
            return GetNearestContainer(element);
        }

        /// <summary>
        /// Walks up visual parents until it finds a TreeViewItem. It returns null when it reaches
        /// the root or a parent that is not a UIElement.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element)
        {
            TreeViewItem container = element as TreeViewItem;

            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }

        /// <summary>
        /// Acts only on targets accepted by DragOverLocalStorageHandling. Payloads are tried in
        /// order: folder, then secret, then entity list. The first one present over a folder or
        /// repository node is moved, and the rest are skipped.
        /// </summary>
        private void ReposTree_Drop(object sender, DragEventArgs e)
        {
            if (DragOverLocalStorageHandling(e))
            {
                // Try to get any FolderViewModel data, which can include Shared Folder and Repository entity.
                Object data = e.Data.GetData(typeof(FolderViewModel));
                Object focusFolder = (e.OriginalSource as FrameworkElement)?.DataContext;
                if (data is FolderViewModel sourceFolder)
                {
                    // Dropping a folder onto a folder with the same FullPath is consumed and
                    // nothing moves.
                    if ((focusFolder is FolderViewModel targetFolder && targetFolder.FullPath.Equals(sourceFolder.FullPath)))
                    {
                        e.Handled = true;
                        return;
                    }

                    RepositoriesViewModel repoView = DataContext as RepositoriesViewModel;
                    if (repoView is not null)
                    {
                        // If no suitable target is found for a folder payload, control falls
                        // through to the secret check below.
                        TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement);
                        if (tvi != null)
                        {
                            if (tvi.DataContext is FolderViewModel || tvi.DataContext is RepositoryViewModel)
                            {
                                tvi.Focus();
                                tvi.IsSelected = true;
                                tvi.UpdateLayout();
                                // The command is passed only the payload, so the target node is
                                // focused and selected just before it runs.
                                repoView.MoveToSelectedCommand.Execute(sourceFolder);
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // Try to get any SecretViewModel data
                SecretViewModel secretVm = e.Data.GetData(typeof(SecretViewModel)) as SecretViewModel;
                // A secret payload follows the same target rules as a folder payload.
                if (secretVm != null)
                {
                    RepositoriesViewModel repoView = DataContext as RepositoriesViewModel;
                    if (repoView is not null)
                    {
                        TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement);
                        if (tvi != null)
                        {
                            if (tvi.DataContext is FolderViewModel || tvi.DataContext is RepositoryViewModel)
                            {
                                tvi.Focus();
                                tvi.IsSelected = true;
                                tvi.UpdateLayout();
                                repoView.MoveToSelectedCommand.Execute(secretVm);
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // Try to get any RepositoryEntityViewModel data
                List<RepositoryEntityViewModel> entityVms = e.Data.GetData(typeof(List<RepositoryEntityViewModel>)) as List<RepositoryEntityViewModel>;
                // An entity list is moved as a whole list in a single command call.
                if (entityVms != null)
                {
                    RepositoriesViewModel repoView = DataContext as RepositoriesViewModel;
                    if (repoView is not null)
                    {
                        TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement);
                        if (tvi != null)
                        {
                            if (tvi.DataContext is FolderViewModel || tvi.DataContext is RepositoryViewModel)
                            {
                                tvi.Focus();
                                tvi.IsSelected = true;
                                tvi.UpdateLayout();
                                repoView.MoveToSelectedCommand.Execute(entityVms);
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void ReposTree_DragEnter(object sender, DragEventArgs e)
        {
            // Sets the allowed effect as the drag enters, so the cursor reflects whether a drop is
            // allowed.
            DragOverLocalStorageHandling(e);
        }

        private void ReposTree_DragOver(object sender, DragEventArgs e)
        {
            // Re-evaluated on every move, because the node under the pointer changes.
            DragOverLocalStorageHandling(e);
        }

        /// <summary>
        /// Since drag and drop is a used as a Rich Internet Application duplicate RepositoriesView->ReposTree_DragOver, to enable drop for LocalStorageType
        /// </summary>
        /// <param name="e"></param>
        private bool DragOverLocalStorageHandling(DragEventArgs e)
        {
            // Every path marks the event handled. The method returns true with a Move effect only
            // over a folder or repository node of a local repository; in every other case it sets
            // None.
            if ((e.OriginalSource as FrameworkElement)?.DataContext != null)
            {
                TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement);
                FolderViewModel folderViewModel = tvi?.DataContext as FolderViewModel;
                if (folderViewModel is not null)
                {
                    // Folder nodes hold only a RepositoryId, so the repository type comes from the
                    // provider. Repository nodes below carry their repository directly.
                    var repo = repositoryProvider.GetRepository(folderViewModel.RepositoryId);
                    if (repo.Type == Common.Constants.SecretRepositoryType.Local)
                    {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                        return true;
                    }
                }

                RepositoryViewModel repositoryViewModel = tvi?.DataContext as RepositoryViewModel;
                if (repositoryViewModel is not null)
                {
                    if (repositoryViewModel.Repository.Type == Common.Constants.SecretRepositoryType.Local)
                    {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                        return true;
                    }
                }

                //No drop
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                // drop to No Entity node
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }

            return false;
        }

        /// <summary>
        /// Runs from the delayed single-click on the UI thread; a null container is ignored.
        /// </summary>
        private void ProcessClick(TreeViewItem tvi)
        {
            if (tvi != null)
            {
                tvi.IsSelected = true;
            }
        }

        private void ProcessDoubleClick(TreeViewItem tvi)
        {
            if (tvi == null) return;

            tvi.IsSelected = true;
            // A double-click toggles expansion and then unlocks the repository if the command
            // allows it.
            tvi.IsExpanded = !tvi.IsExpanded;

            RepositoriesViewModel repoView = DataContext as RepositoriesViewModel;
            if (repoView != null && repoView.UnlockRepositoryCommand.CanExecute())
                repoView.UnlockRepositoryCommand.Execute();
        }

        private void ReposTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is handled up front, so the tree's own click-to-select never runs.
            // Selection happens only through ProcessClick, ProcessDoubleClick or the glyph toggle.
            e.Handled = true;
            focusChangedInteraction.Command.Execute(true);

            TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement, out var isExpandCollapseImage);

            // Cancel any pending delayed single-click when a new mouse-down happens
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }

            if (isExpandCollapseImage)
            {
                // A glyph click toggles expansion at once and skips click tracking, so it never
                // counts toward a double-click.
                tvi.IsExpanded = !tvi.IsExpanded;
                return;
            }

            // Manual double-click detection (rapid succession on same item)
            if (lastClickTime.HasValue && (DateTime.Now - lastClickTime.Value).TotalMilliseconds <= 200 && tvi == lastClicked)
            {
                lastClickTime = null; // reset
                ProcessDoubleClick(tvi);
                return;
            }

            // Store state for potential next click
            lastClicked = tvi;
            lastClickTime = DateTime.Now;

            // Selection waits 300 ms. A click at 0 schedules selection at 300 ms. A click at 150
            // cancels it and runs the double-click. A click at 250 cancels it and schedules a new
            // selection at 550 ms.
            if (e.ClickCount == 1)
            {
                // Use a local cancellation token
                cancellationTokenSource = new CancellationTokenSource();
                var token = cancellationTokenSource.Token;

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(300, token); // Wait for potential second click
                        // The delay runs off the UI thread, so selection is marshalled back to the
                        // dispatcher. It is skipped if a drag began in the meantime.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            if (!isDragging)
                            {
                                ProcessClick(tvi);
                            }
                        });
                    }
                    catch (OperationCanceledException) { /* Cancelled, do nothing */ }
                });
            }
        }

        private void MenuItemExpand_Click(object sender, RoutedEventArgs e)
        {
            // The lookup uses only the tree's own generator, which holds the top-level containers.
            // If the selected item is nested, the result is null and nothing changes.
            var item = ReposTree.ItemContainerGenerator.ContainerFromItem(ReposTree.SelectedItem) as TreeViewItem;
            if (item != null)
            {
                item.IsExpanded = true;
            }
        }

        private void MenuItemCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same top-level-only lookup as Expand.
            var item = ReposTree.ItemContainerGenerator.ContainerFromItem(ReposTree.SelectedItem) as TreeViewItem;
            if (item != null)
            {
                item.IsExpanded = false;
            }
        }

        private void ReposTree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The start point is taken at the first move with the button down, not at mouse-down.
            // Releasing the button clears it for the next gesture.
            if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
            {
                Point pos = e.GetPosition(null);

                if (!startPoint.HasValue)
                    startPoint = pos;

                // If the system minimum is 4 pixels, a move from (10,10) to (15,10) exceeds it,
                // while (13,10) does not.
                if (Math.Abs(pos.X - startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(pos.Y - startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // A drag starts only if the last tracked click was at most 800 ms ago. Moving
                    // with the button held after that never starts a drag.
                    if (lastClickTime.HasValue && (DateTime.Now - lastClickTime.Value).TotalMilliseconds <= 800)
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
        /// Only folders of local repositories are dragged, and the FolderViewModel is the payload
        /// that ReposTree_Drop reads. DoDragDrop blocks until the drop ends, and then isDragging is
        /// cleared.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            isDragging = true;

            if (DataContext is RepositoriesViewModel)
            {
                TreeViewItem tvi = GetNearestContainer(e.OriginalSource as UIElement);
                if (tvi != null)
                {
                    FolderViewModel folderViewModel = tvi.DataContext as FolderViewModel;
                    if (folderViewModel is not null)
                    {
                        var repo = repositoryProvider.GetRepository(folderViewModel.RepositoryId);
                        if (repo.Type == Common.Constants.SecretRepositoryType.Local)
                        {
                            DragDrop.DoDragDrop(ReposTree, folderViewModel, DragDropEffects.Move);
                            isDragging = false;
                            return;
                        }
                    }
                }
            }

            // Clears the flag when nothing was dragged, so a later delayed click is not
            // suppressed.
            isDragging = false;
        }
    }
}
