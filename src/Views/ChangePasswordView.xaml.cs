/*
 * Code-behind for the change-password window, with old, new and repeat boxes. It only loads its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml
    /// </summary>
    public partial class ChangePasswordView : Window
    {
        public ChangePasswordView()
        {
            InitializeComponent();
        }
    }
}
