/*
 * Message dialog that shows the given text and a button with the given caption. The button closes
 * the window, and a left-button drag moves it.
 */
using System.Windows;
using System.Windows.Input;

namespace Dratanor.ConnectionManager.Wpf.Windows
{
    public partial class MessageWindow
    {
        public MessageWindow(string message, string buttonText)
        {
            InitializeComponent();
            closeButton.Content = buttonText;
            messageText.Text = message;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
            base.OnMouseDown(e);
        }
    }
}
