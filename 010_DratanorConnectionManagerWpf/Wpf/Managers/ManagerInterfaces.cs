using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Threading.Tasks;
using System.Windows;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.UserControls;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    /// <summary>Size of the area a session view gets inside a tab control (LayoutManager).</summary>
    public interface ILayoutManager
    {
        System.Drawing.Rectangle GetTabContentAreaSize(DragSupportTabControl tabCtl = null, Type type = null);
    }

    /// <summary>The column choice and widths of the explorer grids, kept in the user settings (ColumnDefinitionManager).</summary>
    public interface IColumnDefinitionManager
    {
        MvxObservableCollection<ColumnDefinitionFilter> LoadColumnSettings(string viewName);

        void SaveColumnDefinitionSettings(string viewName, MvxObservableCollection<ColumnDefinitionFilter> columnsCollection);
    }

    /// <summary>Moves tabs between the tab windows while one is dragged (DragWindowManager).</summary>
    public interface IDragWindowManager
    {
        void Register(ITabWindow window);

        void Unregister(ITabWindow window);

        void DragMoving(ITabWindow window, Point mousePosition);

        void DragDrop(ITabWindow window, Point mousePosition);

        void DragCancel(ITabWindow window, Point mousePosition);

        ITabWindow FindWindowBySessionTag(string tag);

        ITabWindow FindWindowByGroupId(string id);
    }

    /// <summary>Watches the processes started and stopped on the machine (ProcessManager).</summary>
    public interface IProcessManager
    {
        event EventHandler<ProcessEventArgs> OnProcessStarted;

        event EventHandler<ProcessEventArgs> OnProcessStopped;

        void Stop();

        Task<bool> CheckMonitoringStarted();
    }

    /// <summary>Starts an external application of a session and follows the processes it starts (LaunchedProcessManager).</summary>
    public interface ILaunchedProcessManager
    {
        string[] OneProcessExternalApplications { get; }

        List<int> GetRunningAdditionalProcesses();

        List<int> GetRunningLaunchedProcessesIds();

        List<string> GetRunningLaunchedProcesses();

        List<int> GetRunningAdditionalProcessesByName(IEnumerable<string> names);

        Task<Process> StartProcess(ProcessStartInfo processStartInfo, List<string> additionalProcessesToRecord);

        Task StopProcess(bool PreserveClientProcess = false);
    }
}

namespace Dratanor.ConnectionManager.Wpf
{
    /// <summary>Names of the grids of the main window that GridPresentation views are placed in.</summary>
    public enum MainWindowGrids
    {
        Master,
        Detail,
        Repositories
    }

    /// <summary>
    /// The protocol handler registration that the Secret Server launcher links open (ExternalLauncherManager of 010).
    /// Core has an interface of the same name for its protocol URL processing (Core.Managers.IExternalLauncherManager);
    /// this one stands in the program's root namespace, so every file of the program finds this one first and Core
    /// finds its own.
    /// </summary>
    public interface IExternalLauncherManager
    {
        IEnumerable<string> GetAvailableExternalLaunchers();

        void SetExternalLauncher(string pathToSL);

        string GetActiveExternalLauncher();

        bool IsCMActiveExternalLauncher();

        void SetCMActiveExternalLauncher();
    }

    /// <summary>A window with session tabs that tabs can be dragged out of and dropped into (MainWindow, TabWindow).</summary>
    public interface ITabWindow
    {
        System.Windows.Interop.HwndSource Source { get; }

        System.Windows.Controls.TabControl TabControl { get; }

        bool IsGroupWindow { get; set; }

        bool ProcessDraggingOver(Point mousePosition);

        bool ProcessDroppingOn(ITabWindow window, Point mousePosition);

        void ProcessDroppingOver(Point mousePosition);

        void ProcessDroppingAfter();

        void OnDraggingEnded(bool dropped, Point mousePosition);
    }

    /// <summary>A session view in a tab: focus goes to its session control, closing the tab frees its resources.</summary>
    public interface IMvxSessionView
    {
        void FocusSessionControl();

        void CleanResource();
    }
}

namespace Dratanor.ConnectionManager.Wpf.Models
{
    /// <summary>A view whose grid columns the user chooses (ExplorerView, FavoritesView).</summary>
    public interface IColumnFilter
    {
        MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList { get; }

        /// <summary>Shows the columns whose filters are selected (called by ColumnFilterControl).</summary>
        void UpdateColumns();
    }
}
