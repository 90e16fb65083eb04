/*
 * Shows a text value with a copy button that is visible only while the mouse is over the control.
 * Clicking the button copies the displayed text to the clipboard and raises the bubbling
 * TextCopied routed event, which carries ElementName so that handlers further up can tell which
 * field was copied. Clipboard errors are logged, not thrown. The constructor takes its logger
 * factory from the MvvmCross IoC container, so the control cannot be created before that container
 * holds an ILoggerFactory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for TextBlockCopyToClipboard.xaml
    /// </summary>
    public partial class TextBlockCopyToClipboard : UserControl
    {
        private readonly ILogger<TextBlockCopyToClipboard> log;
        public static readonly DependencyProperty TextSourceProperty =
        DependencyProperty.Register("TextSource", typeof(IMvxLanguageBinder), typeof(TextBlockCopyToClipboard),
            new PropertyMetadata());
        public static readonly DependencyProperty MaxWidthTextProperty =
            DependencyProperty.Register("MaxWidthText", typeof(double), typeof(TextBlockCopyToClipboard),
                new PropertyMetadata(0d));
        /// <summary>
        /// The default is an empty string rather than null, so bindings in the XAML start with
        /// text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(TextBlockCopyToClipboard),
                new PropertyMetadata(""));
        public static readonly DependencyProperty AutomationIdProperty =
            DependencyProperty.Register("AutomationId", typeof(string), typeof(TextBlockCopyToClipboard),
                new PropertyMetadata(""));
        public static readonly DependencyProperty ElementNameProperty =
            DependencyProperty.Register("ElementName", typeof(string), typeof(TextBlockCopyToClipboard),
                new PropertyMetadata(""));

        /// <summary>
        /// Bubbles up the visual tree, so a parent can handle copies from many of these controls in
        /// one place.
        /// </summary>
        public static readonly RoutedEvent TextCopiedEvent = EventManager.RegisterRoutedEvent(
            "TextCopied",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>),
            typeof(TextBlockCopyToClipboard)); 

        public double MaxWidthText
        {
            get { return (double)GetValue(MaxWidthTextProperty); }
            set { SetValue(MaxWidthTextProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string AutomationId
        {
            get { return (string)GetValue(AutomationIdProperty); }
            set { SetValue(AutomationIdProperty, value); }
        }

        public string ElementName
        {
            get { return (string)GetValue(ElementNameProperty); }
            set { SetValue(ElementNameProperty, value); }
        }

        public IMvxLanguageBinder TextSource
        {
            get => (IMvxLanguageBinder)GetValue(TextSourceProperty);
            set => SetValue(TextSourceProperty, value);
        }

        public event RoutedEventHandler TextCopied
        {
            add { AddHandler(TextCopiedEvent, value); }
            remove { RemoveHandler(TextCopiedEvent, value); }
        }

        public TextBlockCopyToClipboard()
        {
            this.InitializeComponent();
            // Pointing only the inner root at the control lets the XAML bind to these properties,
            // while the control's own DataContext stays inherited from its parent.
            LayoutRoot.DataContext = this;
            var factory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            log = factory.CreateLogger<TextBlockCopyToClipboard>();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            btnCopy.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden keeps the button's layout space, so the text does not shift as the mouse
            // moves in and out.
            btnCopy.Visibility = Visibility.Hidden;
        }

        private void btnCopyToClipboard_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Copies the text shown by the text block, not the Value property itself.
                Clipboard.SetDataObject(tbValue.Text);
                // The old value is null and the new value is ElementName, which is what handlers
                // receive.
                RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(null, ElementName, TextCopiedEvent);
                RaiseEvent(args);
            }
            catch (Exception ex)
            {
                log.LogError(ex.Message);
            }
            // Set on both paths, so the mouse event stops routing whether the copy worked or
            // failed.
            e.Handled = true;
        }
    }
}
