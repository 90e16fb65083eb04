/*
 * Routes MvvmCross navigation in the WPF app to tabs, grids and windows. RegisterAttributeTypes
 * binds the grid and tab presentation attributes to ShowContentViewInGrid and
 * ShowContentViewInApp. ShowContentViewInApp picks a new group window, a group window's tab strip
 * or an app tab, and the tab paths record each view in the views dictionary keyed by its view
 * model. Close and CloseContentView later read that dictionary to remove the matching TabItem by
 * its Tag and reset the selection. Show handles session-connector launches without creating a
 * view, and ShowWindow tries to set the owner of modal windows before handing them to the base
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Wpf
{
    public class AppPresenter : AppPresenterMvvmCross8Fix
    {
        /// <summary>
        /// Upper bound on tries to assign a modal window's owner in ShowWindow. Each failed try but
        /// the last waits one second, so giving up adds at most four seconds before the window is
        /// shown anyway.
        /// </summary>
        private const int MaxShowWindowAttempts = 5;

        /// <summary>
        /// Content control passed to the constructor; GetTargetContentControl returns it for
        /// attributes marked ShowInMainWindow.
        /// </summary>
        private readonly ContentControl mainWindowControl;
        /// <summary>
        /// Maps each tab view model shown through ShowContentViewInGroupWindow or
        /// ShowContentViewInAppTab to its view. CloseContentView acts only on view models present
        /// here, and a later show of the same view model overwrites the entry.
        /// </summary>
        private readonly Dictionary<IMvxViewModel, FrameworkElement> views = new Dictionary<IMvxViewModel, FrameworkElement>();

        public AppPresenter(ContentControl contentControl) : base(contentControl)
        {
            this.mainWindowControl = contentControl;
        }

        /// <summary>
        /// Resolved from the IoC container on each read rather than stored.
        /// </summary>
        public ISessionManager SessionManager => Mvx.IoCProvider.GetSingleton<ISessionManager>();

        public ISecretGroupManager SecretGroupManager => Mvx.IoCProvider.GetSingleton<ISecretGroupManager>();

        protected override Task<bool> ShowContentView(FrameworkElement element, MvxContentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            return base.ShowContentView(element, attribute, request);
        }

        /// <summary>
        /// Adds handlers for the two custom attributes before the base registrations. Each handler
        /// builds the view from the request through WpfViewLoader, and both close through
        /// CloseContentView, so grid views, which never enter views, close with false. Add throws
        /// on a key already present, so this runs once per dictionary.
        /// </summary>
        public override void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary.Add(typeof(GridPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (viewType, attribute, request) =>
                    {
                        var view = this.WpfViewLoader.CreateView(request);
                        return ShowContentViewInGrid(view, (GridPresentationAttribute)attribute, request);
                    },
                    CloseAction = (viewModel, attribute) => CloseContentView(viewModel)
                });
            AttributeTypesToActionsDictionary.Add(typeof(TabPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (viewType, attribute, request) =>
                    {
                        var view = this.WpfViewLoader.CreateView(request);
                        return ShowContentViewInApp(view, (TabPresentationAttribute)attribute, request);
                    },
                    CloseAction = (viewModel, attribute) => CloseContentView(viewModel)
                });
            base.RegisterAttributeTypes();
        }

        /// <summary>
        /// Wraps the element in a window. An IMvxWindow gets the attribute identifier or, failing
        /// that, its type name; a plain Window is used as is; any other element becomes the content
        /// of a new MvxWindow with that identifier.
        /// </summary>
        protected override async Task<bool> ShowWindow(FrameworkElement element, MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var attempt = 1;
            System.Windows.Window window;
            if (element is IMvxWindow mvxWindow)
            {
                window = (System.Windows.Window)element;
                mvxWindow.Identifier = attribute.Identifier ?? element.GetType().Name;
            }
            else if (element is System.Windows.Window elementWindow)
            {
                window = elementWindow;
            }
            else
            {
                window = new MvxWindow
                {
                    Identifier = attribute.Identifier ?? element.GetType().Name,
                    Content = element
                };
            }

            // Runs only for modal windows and only to assign Owner. It exits on the first success
            // or after MaxShowWindowAttempts failures, and either way the window still goes to the
            // base presenter.
            while (attribute.Modal)
            {
                try
                {
                    // A session dialog with a non-blank Tag is owned by the drag window holding
                    // that session, or by the main window when none is found. The owner is then
                    // activated so the dialog opens over it.
                    var tag = ((request as MvxViewModelInstanceRequest)?.ViewModelInstance as ISessionDialogViewModel)?.Tag;
                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        var owner = Mvx.IoCProvider.GetSingleton<IDragWindowManager>().FindWindowBySessionTag(tag) as System.Windows.Window ?? System.Windows.Application.Current.MainWindow;
                        window.Owner = owner;
                        Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<AppPresenter>().LogDebug("ActivateMainWidnow AppPresenter->ShowWindow->Activate");
                        owner.Activate();
                    }
                    else
                    {
                        window.Owner = System.Windows.Application.Current.MainWindow;
                    }
                    break;
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<AppPresenter>().LogWarning("Cannot show window. Attempt " + attempt + ". Ex: " + ex);
                    if (attempt >= MaxShowWindowAttempts)
                    {
                        break;
                    }
                    attempt++;
                }

                // Reached only after a caught failure, because success breaks out first; waits one
                // second before the next try.
                await Task.Delay(1000);
            }

            return await base.ShowWindow(window, attribute, request);
        }

        /// <summary>
        /// Only instance requests are inspected; other requests go straight to the base presenter.
        /// An RDP session with a connector launcher starts mstsc with the secret's RDP file
        /// content, which is null when the secret is not an RdpSecret. A start-session view model
        /// whose selected launcher is a connector is dropped. Both cases report true, so navigation
        /// treats them as shown.
        /// </summary>
        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest modelRequest)
            {
                if (modelRequest.ViewModelInstance is SecretServerRdpSessionViewModel modelServer)
                {
                    if (modelServer.SecretSession.Launcher.IsSessionConnector)
                    {
                        Mvx.IoCProvider.Resolve<IBrowserManager>().RunExternalApplication("mstsc", (modelServer.SecretSession.Secret as RdpSecret)?.RdpFileContent);
                        return true;
                    }
                }
                if (modelRequest.ViewModelInstance is StartSessionViewModel viewModelStartSession)
                {
                    if (viewModelStartSession.Secret.SelectedLauncher?.IsSessionConnector ?? false)
                    {
                        return true;
                    }
                }
            }
            return await base.Show(request);
        }

        /// <summary>
        /// Tries closing a window first when any MvxWindow is registered, then content closing when
        /// any ContentControl is registered, and stops at the first true. The last call returns
        /// CloseContentView's result directly, so false comes back only when every attempt made
        /// fails.
        /// </summary>
        public override async Task<bool> Close(IMvxViewModel toClose)
        {
            if (FrameworkElementsDictionary.Any(w => w.Key is MvxWindow))
            {
                if (await this.CloseWindow(toClose))
                {
                    return true;
                }
            }

            if (FrameworkElementsDictionary.Any(w => w.Key is ContentControl))
            {
                if (await this.CloseContentView(toClose))
                {
                    return true;
                }
            }

            return await this.CloseContentView(toClose);
        }

        /// <summary>
        /// Handles only tab view models recorded in views; anything else returns false. Once an
        /// entry is handled the result is true, even when no ITabWindow or matching tab is found.
        /// </summary>
        protected override Task<bool> CloseContentView(IMvxViewModel toClose)
        {
            // WpfViewsContainer doesn't know about contextViews so we should remove view manually
            if (this.views.ContainsKey(toClose))
            {
                if (toClose is ITabViewModel tabModel)
                {
                    var contextView = this.views[toClose];
                    // The entry is removed before the attribute check, so a view without
                    // TabPresentationAttribute is already gone from views when the exception is
                    // thrown.
                    this.views.Remove(toClose);

                    // find TabPresentationAttribute
                    var tabAttribute = contextView.GetType().GetCustomAttributes().Where(a => a is TabPresentationAttribute).Select(a => a as TabPresentationAttribute).FirstOrDefault();
                    if (tabAttribute == null)

                    {

                        throw new InvalidOperationException("View has no TabPresentationAttribute");
                    }

                    // Runs for every recorded tab, including context tabs whose TabItem stays in
                    // place.
                    tabModel.Close();

                    // Context tabs stay in the tab control, because show paths with ContextTab
                    // reuse the first tab instead of matching by Tag.
                    if (!tabAttribute.ContextTab)
                    {

                        if (System.Windows.Window.GetWindow(contextView) is ITabWindow win)
                        {
                            var tabControl = win.TabControl;
                            // Tabs carry the Tag set by CreateTabItem or UpdateTabItem, so the
                            // model's Tag identifies the tab to remove.
                            var targetTab = tabControl.Items.OfType<TabItem>().FirstOrDefault(t => t.Tag?.ToString() == tabModel.Tag);
                            if (targetTab != null)
                            {
                                var itemsList = new List<TabItem>();
                                // When the closed tab was not selected, the selected tab stays the
                                // same, and setting SelectedIndex below changes nothing. This
                                // event, with empty added and removed lists, is raised afterwards
                                // so SelectionChanged handlers still run.
                                var selectionChangeEvent = !targetTab.IsSelected ? new SelectionChangedEventArgs(Selector.SelectionChangedEvent, itemsList, itemsList) : null;
                                var oldIdx = tabControl.SelectedIndex;
                                // Taken before Remove, while the container still maps to its
                                // index.
                                var idxToClose = tabControl.ItemContainerGenerator.IndexFromContainer(targetTab);
                                tabControl.Items.Remove(targetTab);


                                // Closing the selected tab selects the first tab. Closing one
                                // before it shifts the index down so the same tab stays selected,
                                // and closing one after it keeps the index. For example, with five
                                // tabs and index 3 selected, closing 1 gives 2, closing 3 gives 0
                                // and closing 4 keeps 3.
                                tabControl.SelectedIndex = oldIdx == idxToClose ? 0 : (idxToClose < oldIdx ? oldIdx - 1 : oldIdx);

                                if (selectionChangeEvent != null)
                                {
                                    tabControl.RaiseEvent(selectionChangeEvent);
                                }

                                // Session views release their resources once their tab is removed.
                                if (targetTab.Content is IMvxSessionView disposable)
                                {
                                    disposable.CleanResource();
                                }                                
                            }
                        }
                    }
                    return Task.FromResult<bool>(true);
                }
            }
            return Task.FromResult<bool>(false);
        }


        #region Methods

        /// <summary>
        /// Group view models get their own new window. Session view models in a group with a
        /// non-blank Id go to that group's window, unless the secret is an SSH command operation.
        /// Everything else goes to an app tab.
        /// </summary>
        private async Task<bool> ShowContentViewInApp(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (view.DataContext is ISecretGroupViewModel)
            {
                return await this.CreateGroupWindow(view);
            }
            if (view.DataContext is ISessionViewModel sessionVm && !string.IsNullOrWhiteSpace(sessionVm.Group?.Id))
            {
                if ((view.DataContext as ISessionViewModel)?.Secret.Type != Common.Constants.SecretType.OperationSSHCommand)
                {
                    return await this.ShowContentViewInGroupWindow(view, attribute, request);
                }
            }

            return await this.ShowContentViewInAppTab(view, attribute, request);
        }

        /// <summary>
        /// Sizes the new tab window to the main window's element named Detail, at position 0,0. The
        /// view is not added to views, so CloseContentView returns false for its view model.
        /// </summary>
        private Task<bool> CreateGroupWindow(FrameworkElement view)
        {
            var tabModel = view.DataContext as ITabViewModel;
            var tabItem = this.CreateTabItem(tabModel);
            tabItem.Content = view;
            var detailContent = WpfUtils.FindChild<MvxWpfView>(System.Windows.Application.Current.MainWindow, "Detail");
            var window = TabWindow.CreateTabWindow(0d, 0d, detailContent.ActualWidth, detailContent.ActualHeight, tabItem, true, true);
            window.Show();
            window.Activate();

            return Task.FromResult(true);
        }



        /// <summary>
        /// The named tab control in the target only decides whether to throw early; the group
        /// window's tab control replaces it unless that is null. The app wait state is deactivated
        /// here and restored with the same scope on the success path.
        /// </summary>
        private async Task<bool> ShowContentViewInGroupWindow(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var targetContentControl = this.GetTargetContentControl(attribute);
            if (targetContentControl == null)
            {
                throw new InvalidOperationException();
            }

            var tabControl = FindChild<TabControl>(targetContentControl, attribute.TabControl);
            if (tabControl == null)
            {
                throw new InvalidOperationException();
            }

            var tabModel = view.DataContext as ITabViewModel;
            // Non-null here, because ShowContentViewInApp routes only session view models with a
            // group Id to this method.
            var groupId = (view.DataContext as ISessionViewModel).Group.Id;
            if (tabModel == null)
            {
                throw new InvalidOperationException();
            }

            var waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            var scope = await waitStateManager.DeactivateAppWaitState();

            var win = Mvx.IoCProvider.GetSingleton<IDragWindowManager>().FindWindowByGroupId(groupId);
            // With no window open for the group, the view is not shown: the view model is flagged
            // RemovedFromView and false is returned.
            if (win == null)
            {
                (view.DataContext as ISessionViewModel).RemovedFromView = true;
                return false;
            }

            tabControl = win?.TabControl ?? tabControl;

            var viewWindow = win as System.Windows.Window;
            // Counted before any tab is added, so the window is activated only when it held
            // exactly one tab.
            if (tabControl.Items.Count == 1)
            {
                Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<AppPresenter>().LogDebug("ActivateMainWidnow AppPresenter->ShowContentViewInGroupWindow->Activate");
                viewWindow.Activate();
            }

            // With ContextTab the first tab matches whatever its Tag; otherwise only a tab with
            // the same Tag is reused. For example, with ContextTab false and tabs tagged A and B,
            // a model tagged B reuses the second tab and one tagged C gets a new tab.
            var tabItem = tabControl.Items.OfType<TabItem>().FirstOrDefault(t => attribute.ContextTab || t.Tag?.ToString() == tabModel.Tag);
            if (tabItem == null)
            {
                // An active session never adds a tab; it only reuses one, so false is returned
                // when there is none.
                if (view.DataContext is ActiveSessionViewModel)
                {
                    return false;
                }
                tabItem = this.CreateTabItem(tabModel);
                tabItem.Content = view;
                tabControl.Items.Add(tabItem);
            }
            else
            {
                var navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();
                // Replaces the tab's content unless the tab already has this Tag and the new view
                // is an active session. In that case the existing content stays and the new view
                // model is closed instead.
                if (tabItem.Tag?.ToString() != tabModel.Tag || !(view.DataContext is ActiveSessionViewModel))
                {
                    this.UpdateTabItem(tabItem, tabModel);
                    if (tabItem.Content != null)
                    {
                        // The displaced view model is closed through its own Close and through
                        // navigation, unless it is a start-session view model.
                        var model = (tabItem.Content as FrameworkElement).DataContext as MvxViewModel;

                        if (!(model is StartSessionViewModel))
                        {
                            (model as ITabViewModel).Close();
                            await navigationService.Close(model);
                        }
                    }
                    tabItem.Content = view;
                }
                else
                {
                    tabModel.Close();
                    await navigationService.Close(tabModel as MvxViewModel);
                }

            }

            if (viewWindow != null && viewWindow.WindowState == WindowState.Minimized)
            {
                System.Windows.SystemCommands.RestoreWindow(viewWindow);
            }

            // The indexer replaces any earlier entry for the same view model instead of throwing
            // like Add.
            this.views[tabModel as IMvxViewModel] = view;

            await waitStateManager.RestoreAppState(scope);

            return true;
        }

        /// <summary>
        /// Follows the same flow as the group path, but without a group window. Unless OpenNewTab
        /// is set, the drag window holding this Tag supplies the tab control and window, falling
        /// back to the named tab control in the target. With OpenNewTab no tab is looked up, so a
        /// new one is always added unless the view is an active session.
        /// </summary>
        private async Task<bool> ShowContentViewInAppTab(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var targetContentControl = this.GetTargetContentControl(attribute);
            if (targetContentControl == null)
            {
                throw new InvalidOperationException();
            }

            var tabControl = FindChild<TabControl>(targetContentControl, attribute.TabControl);
            if (tabControl == null)
            {
                throw new InvalidOperationException();
            }

            var tabModel = view.DataContext as ITabViewModel;
            if (tabModel == null)
            {
                throw new InvalidOperationException();
            }

            var waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            var scope = await waitStateManager.DeactivateAppWaitState();

            TabItem tabItem = null;
            System.Windows.Window viewWindow = null;
            if (!attribute.OpenNewTab)
            {
                var win = Mvx.IoCProvider.GetSingleton<IDragWindowManager>().FindWindowBySessionTag(tabModel.Tag);
                tabControl = win?.TabControl ?? tabControl;
                viewWindow = win as System.Windows.Window;

                tabItem = tabControl.Items.OfType<TabItem>().FirstOrDefault(t => attribute.ContextTab || t.Tag?.ToString() == tabModel.Tag);
            }

            if (tabItem == null)
            {
                if (view.DataContext is ActiveSessionViewModel)
                {
                    return false;
                }
                tabItem = CreateTabItem(tabModel);
                tabItem.Content = view;
                tabControl.Items.Add(tabItem);
            }
            else
            {
                var navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();

                if (tabItem.Tag?.ToString() != tabModel.Tag || !(view.DataContext is ActiveSessionViewModel))
                {
                    this.UpdateTabItem(tabItem, tabModel);
                    if (tabItem.Content != null)
                    {
                        var model = (tabItem.Content as FrameworkElement).DataContext as MvxViewModel;

                        if (!(model is StartSessionViewModel))
                        {
                            (model as ITabViewModel).Close();
                            await navigationService.Close(model);
                        }
                    }
                    // Marks the incoming model selected when it takes over the already selected
                    // tab; the IsSelected assignment below changes nothing for such a tab.
                    if (tabItem.IsSelected)
                    {
                        tabModel.Selected = true;
                    }


                    tabItem.Content = view;
                }
                else
                {
                    tabModel.Close();
                    await navigationService.Close(tabModel as MvxViewModel);
                }
            }

            if (viewWindow != null && viewWindow.WindowState == WindowState.Minimized)
            {
                System.Windows.SystemCommands.RestoreWindow(viewWindow);
            }

            // Reached only when a tab was found or added, whichever window holds it.
            tabItem.Focus();
            tabItem.IsSelected = true;

            this.views[tabModel as IMvxViewModel] = view;

            await waitStateManager.RestoreAppState(scope);

            return true;
        }

        /// <summary>
        /// Replaces the header with a new control bound to the new model and retags the tab, so
        /// later Tag lookups in the show and close paths match the new model.
        /// </summary>
        private void UpdateTabItem(TabItem tabItem, ITabViewModel tabModel)
        {
            var headerControl = new TabHeaderControl
            {
                DataContext = tabModel
            };

            tabItem.Tag = tabModel.Tag;
            tabItem.Header = headerControl;
        }

        /// <summary>
        /// The Tag copied from the view model is the key that every Tag lookup in this class
        /// compares against.
        /// </summary>
        private TabItem CreateTabItem(ITabViewModel tabModel)
        {
            return new TabItem
            {
                Tag = tabModel.Tag,
                Header = new TabHeaderControl
                {
                    DataContext = tabModel
                }
            };
        }

        /// <summary>
        /// Shows one view at a time: existing children are removed without closing their view
        /// models, then the new element is added.
        /// </summary>
        private Task<bool> ShowContentViewInGrid(FrameworkElement element, GridPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var targetContentControl = this.GetTargetContentControl(attribute);
            if (targetContentControl == null)
            {
                throw new InvalidOperationException();
            }

            var gridControl = FindChild<Grid>(targetContentControl, attribute.Grid);
            if (gridControl == null)
            {
                throw new InvalidOperationException();
            }

            gridControl.Children.Clear();
            gridControl.Children.Add(element);

            return Task.FromResult(true);
        }

        /// <summary>
        /// ShowInMainWindow uses the constructor's control. Otherwise the first registered key that
        /// is an MvxWindow with the attribute's WindowIdentifier is used, or else the last key. A
        /// key that is not an MvxWindow yields a null identifier, so a null WindowIdentifier
        /// matches the first such key. Last throws InvalidOperationException when nothing is
        /// registered.
        /// </summary>
        private ContentControl GetTargetContentControl(ContentPresentationAttribute attribute)
        {
            if (attribute.ShowInMainWindow)
            {
                return this.mainWindowControl;
            }

            var layoutDictionary = this.FrameworkElementsDictionary.Keys;
            return layoutDictionary.FirstOrDefault(w => (w as MvxWindow)?.Identifier == attribute.WindowIdentifier) ?? layoutDictionary.Last();
        }


        #endregion

        /// <summary>
        /// Searches the visual tree below parent recursively for an element of type T. A null or
        /// empty childName accepts any T, while otherwise Name must equal childName. Returns null
        /// for a null parent or when nothing matches.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
           
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
              
                // A T whose name does not match is still searched below, so nested matches are
                // found.
                if (child is T)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = child as T;
                        break;
                    }
                    else
                    {
                        // If the child's name is set for search
                        if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                        {
                            foundChild = child as T;
                            break;
                        }
                    }
                }

                if (foundChild != null)
                {
                    break;
                }

                // recursively drill down the tree
                foundChild = FindChild<T>(child, childName);
            }
            return foundChild;
        }
    }
}
