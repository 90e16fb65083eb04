/*
 * A templated control with no logic of its own; its static constructor makes WPF look up a default
 * style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    public class LoadingControl : Control
    {
        static LoadingControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LoadingControl),
                new FrameworkPropertyMetadata(typeof(LoadingControl)));
        }
    }
}
