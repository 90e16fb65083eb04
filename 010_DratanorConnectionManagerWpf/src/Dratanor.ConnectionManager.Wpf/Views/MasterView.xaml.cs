/*
 * Code-behind for the navigation pane shown in the Master grid. It wires two view-model-to-view
 * interactions, one that unchecks the navigation radio buttons and one that selects a repository
 * in the collapsed list. It also keeps menus and popups at standard drop alignment by writing a
 * private SystemParameters field. Collapse and Expand switch the pane between two layouts on the
 * grandparent Grid: Collapse saves the column widths and Expand restores them. The collapsed state
 * is stored in Settings and reapplied on Loaded, and in locked mode the pane collapses until the
 * view model reports that it has been unlocked.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dratanor.ConnectionManager.Core;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Behaviors.Interfaces;
using Dratanor.ConnectionManager.Wpf.Interactions;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Plugin.Messenger;
using System;
using System.Windows.Media.Imaging;
using Dratanor.ConnectionManager.Common.Interfaces;
using MvvmCross;
using System.IO;
using Dratanor.Wpf.Behaviors;
using Dratanor.ConnectionManager.Wpf.Properties;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [GridPresentation(ShowInMainWindow = true, Grid = "Master")]
    public partial class MasterView : MvxWpfView
    {
        /// <summary>
        /// Each interaction connects a view-model interaction property to a handler in this class;
        /// both are created once in the constructor.
        /// </summary>
        private ModelToViewInteraction<MasterView, MasterViewModel, ResetNavigationCheckedButtonsRequest> resetNavigationCheckedButtonsInteraction;
        private ModelToViewInteraction<MasterView, MasterViewModel, SelectRepositoryItemRequest> selectRepositoryItemInteraction;
        /// <summary>
        /// Static, so it is shared by all MasterView instances; each constructor reassigns it with
        /// the same reflected field, or with null if the lookup finds nothing.
        /// </summary>
        private static FieldInfo _menuDropAlignmentField;
        private double prevNavigationWidth;        
        /// <summary>
        /// Column widths captured by Collapse and written back by Expand.
        /// </summary>
        private GridLength prevNavigationGridLength;
        private GridLength prevDetailGridLength;

        public MasterView()
        {
            InitializeComponent();
            resetNavigationCheckedButtonsInteraction = new ModelToViewInteraction<MasterView, MasterViewModel, ResetNavigationCheckedButtonsRequest>(
                this,
                viewModel => viewModel.ResetNavigationCheckedButtonsInteraction,
                UncheckNavigationRadioButtons);

            selectRepositoryItemInteraction = new ModelToViewInteraction<MasterView, MasterViewModel, SelectRepositoryItemRequest>(
                this,
                viewModel => viewModel.SelectRepositoryItemInteraction,
                SelectRepositoryItemAction);

            // Reflection reaches the private static backing field because the public
            // SystemParameters.MenuDropAlignment property has only a getter.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            EnsureStandardPopupAlignment();

            // Reapplies the override whenever any SystemParameters static property raises a
            // change, because the cached alignment may have been refreshed.
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

        }

        static void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        static void EnsureStandardPopupAlignment()
        {
            // Writes only when the current value is true and the field was found; when the field
            // is null, the call does nothing.
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

        /// <summary>
        /// Clears all five navigation radio buttons so that none stays selected; runs when the view
        /// model raises ResetNavigationCheckedButtonsInteraction.
        /// </summary>
        private void UncheckNavigationRadioButtons(ResetNavigationCheckedButtonsRequest request)
        {
            rbActiveSessions.IsChecked = false;
            rbConnections.IsChecked = false;
            rbSharedSecrets.IsChecked = false;
            rbFavorites.IsChecked = false;
            rbRecent.IsChecked = false;                                                
        }

        private void SelectRepositoryItemAction(SelectRepositoryItemRequest request)
        {
            // Scans every item and selects the one whose Id matches; with no match the current
            // selection stays, and with several matches the last one wins.
            foreach (var item in repositories_collapsed.Items)
            {
                var repositoryItem = item as RepositoryViewModel;

                if (repositoryItem.Id == request.RepositoryId)
                {
                    repositories_collapsed.SelectedItem = item;
                }                
            }
        }

        /// <summary>
        /// While the pointer is over the config button the popup stays open; on leave, StaysOpen
        /// false lets a click outside the popup close it.
        /// </summary>
        private void BtnConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            configMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, MouseEventArgs e)
        {
            configMenuPopup.StaysOpen = false;
        }

        /// <summary>
        /// Same pattern for the config popup in the collapsed pane.
        /// </summary>
        private void BtnConfigCollapled_MouseEnter(object sender, MouseEventArgs e)
        {
            configMenuPopupCollapsed.StaysOpen = true;
        }

        private void BtnConfigCollapled_MouseLeave(object sender, MouseEventArgs e)
        {
            configMenuPopupCollapsed.StaysOpen = false;
        }

        /// <summary>
        /// Unlocks the repository only when the first child of the Repositories panel is a
        /// RepositoriesView whose DataContext is a RepositoriesViewModel and the unlock command can
        /// run; otherwise the double-click does nothing.
        /// </summary>
        private void RadioButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Repositories.Children.Count > 0 && Repositories.Children[0] is RepositoriesView)
            {
                var view = Repositories.Children[0] as RepositoriesView;
                var viewModel = view.DataContext as RepositoriesViewModel;
                if (viewModel != null)
                {
                    if (viewModel.UnlockRepositoryCommand.CanExecute())
                    {
                        viewModel.UnlockRepositoryCommand.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// The collapsed state is saved before the layout changes, so Master_Loaded can restore it
        /// on the next load.
        /// </summary>
        private void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsNavigationCollapsed = true;
            Settings.Default.Save();

            Collapse();
        }

        private void CollapseButtonCollapsed_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsNavigationCollapsed = false;
            Settings.Default.Save();

            Expand();
        }

        private void Master_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a view with nonzero size restores its state; otherwise the whole block,
            // including the custom logo, is skipped.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                // The two toggle buttons mirror each other, one in each layout, so they are set to
                // opposite checked states.
                CollapseButton.IsChecked = Settings.Default.IsNavigationCollapsed;
                CollapseButtonCollapsed.IsChecked = !Settings.Default.IsNavigationCollapsed;
                if (Settings.Default.IsNavigationCollapsed)
                    this.Collapse();

                // In locked mode the pane collapses and subscribes to the view model;
                // MasterView_PropertyChanged expands it once IsAppInLockedMode turns false.
                if ((this.DataContext as MasterViewModel).IsAppInLockedMode)
                {
                    (this.DataContext as MasterViewModel).PropertyChanged += MasterView_PropertyChanged;
                    this.Collapse();
                }

                ApplyCustomLogo();
            }

        }

        /// <summary>
        /// Looks for logo.png and logo_collapsed.png in the Resources subfolder of the shared data
        /// folder. Each file that exists is handled on its own: it shows the custom image element
        /// and replaces the matching application resource, while a missing file keeps its default.
        /// </summary>
        private void ApplyCustomLogo()
        {
            // Any exception stops the remaining steps and keeps whatever was already applied.
            try
            {
                var resourceFolder = Path.Combine(Mvx.IoCProvider.GetSingleton<IAppSettings>().AppSharedDataFolder, "Resources");
                var logoPath = Path.Combine(resourceFolder, "logo.png");
                var logoCollapsedPath = Path.Combine(resourceFolder, "logo_collapsed.png");

                if (File.Exists(logoPath))
                {
                    customLogoStack.Visibility = Visibility.Visible;
                    defaultLogoStack.Visibility = Visibility.Collapsed;
                    BitmapImage logo = new BitmapImage(new Uri(logoPath, UriKind.Absolute));
                    Application.Current.Resources["Logo"] = logo;
                }

                if (File.Exists(logoCollapsedPath))
                {
                    customLogoCollapsed.Visibility = Visibility.Visible;
                    defaultLogoCollapsed.Visibility = Visibility.Collapsed;
                    BitmapImage logoCollapsed = new BitmapImage(new Uri(logoCollapsedPath, UriKind.Absolute));
                    Application.Current.Resources["LogoCollapsed"] = logoCollapsed;
                }
            }
            catch 
            {
                // Silently fail and use defaults
            }
        }

        /// <summary>
        /// Unsubscribes after the first unlock, so later changes to the lock state do not expand
        /// the pane again.
        /// </summary>
        private void MasterView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MasterViewModel.IsAppInLockedMode) && !(this.DataContext as MasterViewModel).IsAppInLockedMode)
            {
                //In this case we need to expand the navigation
                Expand();
                (this.DataContext as MasterViewModel).PropertyChanged -= MasterView_PropertyChanged;
            }
        }

        /// <summary>
        /// Expects this view to sit in a Grid whose parent Grid has a GridSplitter as child 1,
        /// navigation in column 0 and detail in column 2; the splitter is disabled so the collapsed
        /// column cannot be dragged.
        /// </summary>
        private void Collapse()
        {            
            var grid = (this.Parent as Grid).Parent as Grid;
            (grid.Children[1] as GridSplitter).IsEnabled = false;
            // Saves the current widths, then sets column 0 to Auto with a minimum of 49 pixels so
            // it fits the collapsed grid.
            prevNavigationGridLength = grid.ColumnDefinitions[0].Width;
            prevDetailGridLength = grid.ColumnDefinitions[2].Width;
            grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions[0].MinWidth = 49;

            prevNavigationWidth = this.ExpandedGrid.ActualWidth;

            this.ExpandedGrid.Visibility = Visibility.Collapsed;
            this.CollapsedGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Re-enables the splitter and restores the widths saved by the last Collapse; the minimum
        /// of 230 pixels keeps the expanded pane from being dragged narrower than that.
        /// </summary>
        private void Expand()
        {
            var grid = (this.Parent as Grid).Parent as Grid;
            (grid.Children[1] as GridSplitter).IsEnabled = true;
            grid.ColumnDefinitions[0].Width = prevNavigationGridLength;
            grid.ColumnDefinitions[2].Width = prevDetailGridLength;
            grid.ColumnDefinitions[0].MinWidth = 230;

            this.ExpandedGrid.Visibility = Visibility.Visible;
            this.CollapsedGrid.Visibility = Visibility.Collapsed;
        }

    }
}
