using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dratanor.ConnectionManager.Wpf.Windows
{
    /// <summary>The window shown while the program starts (and checks for updates).</summary>
    public class SplashWindow : Window
    {
        public SplashWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 400;
            Height = 200;
            Content = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock { Text = "Connection Manager", FontSize = 24, HorizontalAlignment = HorizontalAlignment.Center },
                    new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(40, 20, 40, 0) }
                }
            };
        }
    }
}

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// A maximized borderless window a session control is moved into for full screen mode; its bar raises
    /// OnMinimizeWindow and OnCloseWindow, on which the session view takes the control back.
    /// </summary>
    public class SessionFullScreenWindow : Window
    {
        public SessionFullScreenWindow(string title)
        {
            Title = title;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            Background = Brushes.Black;

            var minimizeButton = new Button { Content = "_", Width = 32 };
            minimizeButton.Click += (sender, e) =>
            {
                WindowState = WindowState.Minimized;
                OnMinimizeWindow?.Invoke(this, EventArgs.Empty);
            };
            var closeButton = new Button { Content = "X", Width = 32 };
            closeButton.Click += (sender, e) => OnCloseWindow?.Invoke(this, EventArgs.Empty);

            var bar = new DockPanel { LastChildFill = true };
            bar.Children.Add(closeButton);
            bar.Children.Add(minimizeButton);
            DockPanel.SetDock(closeButton, Dock.Right);
            DockPanel.SetDock(minimizeButton, Dock.Right);
            bar.Children.Add(new TextBlock { Text = title, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });

            MainGrid = new Grid();
            var root = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);
            root.Children.Add(MainGrid);
            Content = root;
        }

        public event EventHandler OnMinimizeWindow;

        public event EventHandler OnCloseWindow;

        /// <summary>Holds the session control while in full screen mode.</summary>
        public Grid MainGrid { get; }
    }

    public class SshSessionFullScreenWindow : SessionFullScreenWindow
    {
        public SshSessionFullScreenWindow(string title) : base(title)
        {
        }
    }

    public class ExternalAppSessionFullScreenWindow : SessionFullScreenWindow
    {
        public ExternalAppSessionFullScreenWindow() : base(string.Empty)
        {
        }
    }
}
