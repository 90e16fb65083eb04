/*
 * Shows a password value with a copy button that appears only while the mouse is over the layout
 * root. The constructor sets the layout root's data context to the control itself, so bindings in
 * the layout resolve against its Value, TextSource, MaxWidthText and AutomationId dependency
 * properties. It also takes a logger from the MvvmCross IoC container. When the bound text block
 * updates, its text is mirrored into a password box. Clicking copy puts that text on the clipboard
 * and raises the bubbling PasswordCopied event; clipboard failures are logged, not thrown.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    using Microsoft.Extensions.Logging;
    using System.CodeDom.Compiler;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Logika interakcji dla klasy PasswordCopyToClipboard.xaml
    /// </summary>
    public partial class PasswordCopyToClipboard : UserControl
    {
        private ILogger<PasswordCopyToClipboard> log;
        public static readonly System.Windows.DependencyProperty TextSourceProperty =
            DependencyProperty.Register("TextSource", typeof(IMvxLanguageBinder), typeof(PasswordCopyToClipboard), new PropertyMetadata(propertyChangedCallback: null));
        public static readonly System.Windows.DependencyProperty MaxWidthTextProperty =
            DependencyProperty.Register("MaxWidthText", typeof(double), typeof(PasswordCopyToClipboard), new PropertyMetadata(0d));
        public static readonly System.Windows.DependencyProperty ValueProperty =
                    DependencyProperty.Register(nameof(Value), typeof(string), typeof(PasswordCopyToClipboard), new PropertyMetadata(""));
        public static readonly System.Windows.DependencyProperty AutomationIdProperty =
                    DependencyProperty.Register(nameof(AutomationId), typeof(string), typeof(PasswordCopyToClipboard), new PropertyMetadata(""));

        /// <summary>
        /// Bubbles, so ancestor elements can handle it. The raised args carry null as the old value
        /// and the string "Password" as the new value.
        /// </summary>
        public static readonly RoutedEvent PasswordCopiedEvent = EventManager.RegisterRoutedEvent(
            "PasswordCopied"//RoutedEvent name
            , RoutingStrategy.Bubble//Routing strategy
            , typeof(RoutedPropertyChangedEventHandler<object>)//Event Handler Type
            , typeof(PasswordCopyToClipboard));//Owner class of the event
        #region Properties

        public double MaxWidthText
        {
            get => (double)GetValue(MaxWidthTextProperty);
            set => SetValue(MaxWidthTextProperty, value);
        }
        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set => SetValue(AutomationIdProperty, value);
        }

        public IMvxLanguageBinder TextSource
        {
            get => (IMvxLanguageBinder)GetValue(TextSourceProperty);
            set => SetValue(TextSourceProperty, value);
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Routes through AddHandler and RemoveHandler, so handlers attached in XAML or in code
        /// both go through the routed event system.
        /// </summary>
        public event RoutedEventHandler PasswordCopied
        {
            add { AddHandler(PasswordCopiedEvent, value); }
            remove { RemoveHandler(PasswordCopiedEvent, value); }
        }
        #endregion Events
        public PasswordCopyToClipboard()
        {
            InitializeComponent();
            // Only the layout root gets this data context; the control's own DataContext stays
            // inherited from its parent, so bindings set by the consumer keep working.
            LayoutRoot.DataContext = this;
            // Resolves the factory from the MvvmCross container, so the container must be set up
            // before this control is constructed.
            var loggerFactory = Mvx.IoCProvider.GetSingleton<Microsoft.Extensions.Logging.ILoggerFactory>();
            this.log = loggerFactory.CreateLogger<PasswordCopyToClipboard>();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            btnCopy.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            btnCopy.Visibility = Visibility.Collapsed;
        }

        private void btnCopyToClipboard_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Copies the text block's displayed content rather than reading Value directly.
                Clipboard.SetDataObject(tbPassword.Text);
                var evntArg = new RoutedPropertyChangedEventArgs<object>(null, "Password", PasswordCopiedEvent);
                RaiseEvent(evntArg);
            }
            catch (Exception ex)
            {
                this.log.LogError(ex.Message);
            }

            // Marks the mouse event handled even when the copy failed, so the click does not reach
            // parent elements.
            e.Handled = true;
        }

        private void tbPassword_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs when a binding on the text block pushes a new value, which needs
            // NotifyOnTargetUpdated on that binding. PasswordBox.Password is not bindable, so it
            // is set here.
            passwordbox.Password = tbPassword.Text;
        }
    }
}
