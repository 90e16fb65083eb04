// Stand-in for MvvmCross.Platforms.Wpf (views): MvxWindow and MvxWpfView take their view model as DataContext and
// tell it when they appear; the main MvxWindow starts the application when it is initialized.
using System;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Views
{
    public interface IMvxWpfView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxWindow
    {
        string Identifier { get; set; }
    }

    public class MvxWindow : Window, IMvxWindow, IMvxWpfView, IDisposable
    {
        public MvxWindow()
        {
            Loaded += (sender, e) => Appeared(ViewModel);
            Closed += (sender, e) => Dispose();
        }

        public string Identifier { get; set; }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (Application.Current is MvxApplication application && application.MainWindow == this)
                application.ApplicationInitialized();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        internal static void Appeared(IMvxViewModel viewModel)
        {
            viewModel?.ViewAppearing();
            viewModel?.ViewAppeared();
        }
    }

    public class MvxWpfView : UserControl, IMvxWpfView, IDisposable
    {
        public MvxWpfView()
        {
            Loaded += (sender, e) => MvxWindow.Appeared(ViewModel);
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
