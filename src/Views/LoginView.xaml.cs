/*
 * Code-behind for the login window, letting the keyboard drive the form. Enter in the username box
 * moves focus to the password box, and Enter in the password box submits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void Username_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtPassword.Focus();
                e.Handled = true;
            }
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Checks IsEnabled because raising ClickEvent directly would reach the handlers
                // even when the button is disabled. Enter is consumed either way.
                if (Login.IsEnabled)
                    Login.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

    }
}
