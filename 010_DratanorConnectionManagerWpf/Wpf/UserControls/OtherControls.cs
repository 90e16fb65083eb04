using System;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Wpf.WinForms;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>The folder path above the explorer grid, one item per folder.</summary>
    public class BreadcrumbsControl : ItemsControl
    {
        public BreadcrumbsControl()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A combo box whose items are found by typing (the secret template selector of the explorer).</summary>
    public class SearchableComboBox : ComboBox
    {
        public SearchableComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }
    }

    /// <summary>Hosts the window of an external application started for a session (ExternalAppWfmControl).</summary>
    internal class ExternalAppControl : WindowsFormsHostEx
    {
        public ExternalAppControl()
        {
            Child = new ExternalAppWfmControl();
        }

        /// <summary>Makes the application window a child of this control; returns the handle of the container.</summary>
        public IntPtr SetAsChildOfWindow(IntPtr appHandle, double width, double height)
        {
            return ((ExternalAppWfmControl)Child).SetChildWindow(appHandle, width, height);
        }
    }

    /// <summary>
    /// The first step of the Secret Server dialogs (server, authentication). IsCMActiveExternalLauncher tells whether
    /// Connection Manager is the active protocol handler, which the external (browser) login returns through.
    /// </summary>
    public class SecretServerLoginPanel : ContentControl
    {
        public static readonly DependencyProperty IsCMActiveExternalLauncherProperty =
            DependencyProperty.Register(nameof(IsCMActiveExternalLauncher), typeof(bool), typeof(SecretServerLoginPanel),
                new PropertyMetadata(true));

        public bool IsCMActiveExternalLauncher
        {
            get => (bool)GetValue(IsCMActiveExternalLauncherProperty);
            set => SetValue(IsCMActiveExternalLauncherProperty, value);
        }
    }
}
