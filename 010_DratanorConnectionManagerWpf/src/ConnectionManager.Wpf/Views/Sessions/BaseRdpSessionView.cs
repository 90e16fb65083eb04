/*
 * Debounces size changes of an MvvmCross WPF view and asks a subclass to reconnect its RDP session
 * at the new size. On load it checks the size once and subscribes to SizeChanged. Each non-empty
 * size change restarts a one-second DispatcherTimer, so only the last change in a burst leads to a
 * tick. The tick stops the timer and calls the subclass hook only if the actual size differs from
 * the last recorded one. Unload and disposal stop the timer and detach the handlers.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    public abstract class BaseRdpSessionView : MvxWpfView
    {
        private readonly Size emptySize = new Size(0, 0);
        private readonly DispatcherTimer resizeTimer;

        private double previousHeight;
        private double previousWidth;

        public BaseRdpSessionView()
        {
            resizeTimer = new DispatcherTimer();
            resizeTimer.Interval = TimeSpan.FromSeconds(1);
            resizeTimer.Tick += ResizeTimer_Tick;

            Loaded += RdpSessionView_Loaded;
            Unloaded += RdpSessionView_Unloaded;
        }

        protected abstract void ReconectRdpWithNewSize();

        private void RdpSessionView_Unloaded(object sender, RoutedEventArgs e)
        {
            resizeTimer?.Stop();
            SizeChanged -= BaseRdpSessionView_SizeChanged;
        }
       
        private void RdpSessionView_Loaded(object sender, RoutedEventArgs e)
        {
            CheckSizeAndReconnect();
            SizeChanged += BaseRdpSessionView_SizeChanged;
        }

        private void CheckSizeAndReconnect()
        {
            // The recorded size starts at 0 by 0, so the first check after loading with a non-zero
            // size calls the hook.
            if (ActualHeight != previousHeight || ActualWidth != previousWidth)
            {
                previousHeight = ActualHeight;
                previousWidth = ActualWidth;
                ReconectRdpWithNewSize();
            }
        }
        
        private void ResizeTimer_Tick(object sender, EventArgs e)
        {
            resizeTimer.Stop();
            CheckSizeAndReconnect();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Loaded -= RdpSessionView_Loaded;
                Unloaded -= RdpSessionView_Unloaded;
                SizeChanged -= BaseRdpSessionView_SizeChanged;
                resizeTimer.Stop();
                resizeTimer.Tick -= ResizeTimer_Tick;
            }
            
            base.Dispose(disposing);
        }
        
        private void BaseRdpSessionView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Changes from or to a zero size are ignored, such as the first layout or a collapse.
            // Stopping before starting makes each change restart the full one-second wait.
            if (resizeTimer == null || e.PreviousSize == emptySize || e.NewSize == emptySize) return;
            resizeTimer.Stop();
            resizeTimer.Start();
        }
    }
}
