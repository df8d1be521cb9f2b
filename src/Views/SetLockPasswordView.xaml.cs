/*
 * Code-behind for the lock-password window, with a password box and a repeat box. It only loads
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for SetLockPasswordView.xaml
    /// </summary>
    public partial class SetLockPasswordView : Window
    {
        public SetLockPasswordView()
        {
            InitializeComponent();
        }
    }
}
