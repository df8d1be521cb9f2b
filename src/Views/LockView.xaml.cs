/*
 * Code-behind for the unlock window. It loads the markup and makes the Enter key in the password
 * box act as a click on Unlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for LockView.xaml
    /// </summary>
    public partial class LockView : Window
    {
        public LockView()
        {
            InitializeComponent();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising ClickEvent reaches the button's click handlers just as a mouse click
                // would. Marking the key handled stops it from being processed further.
                Unlock.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }
    }
}
