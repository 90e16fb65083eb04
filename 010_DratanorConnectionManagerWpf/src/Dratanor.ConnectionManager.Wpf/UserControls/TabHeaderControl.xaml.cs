/*
 * Tab header control that exposes a DropEffect dependency property. Double-clicking the header
 * toggles the bound tab view model between full-screen and normal mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    public partial class TabHeaderControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so DropEffect defaults to the enum's default value.
        /// </summary>
        public static readonly DependencyProperty DropEffectProperty =
            DependencyProperty.Register("DropEffect", typeof(TabHeaderDropEffects),
                                        typeof(TabHeaderControl));

        public TabHeaderControl()
        {
            InitializeComponent();
        }

        public TabHeaderDropEffects DropEffect
        {
            get
            {
                return (TabHeaderDropEffects)GetValue(DropEffectProperty);
            }

            set
            {
                SetValue(DropEffectProperty, value);
            }
        }

        /// <summary>
        /// Acts only on a double click and takes the view model from the DataContext of the sender,
        /// which may be a Grid or a Border. The event is marked handled even when no view model is
        /// found.
        /// </summary>
        private void Main_border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                var vm = (sender as Grid)?.DataContext as ITabViewModel ?? (sender as Border)?.DataContext as ITabViewModel;
                if (vm != null)
                {
                    if (vm.IsInFullScreen)
                    {
                        vm.ExitFullScreenModeCommand?.Execute();
                    }
                    else
                    {
                        vm.EnterFullScreenModeCommand?.Execute();
                    }
                }

                e.Handled = true;
            }
        }
    }
}
