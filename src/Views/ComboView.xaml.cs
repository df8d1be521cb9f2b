/*
 * Code-behind for the combo view, which only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for ComboView.xaml
    /// </summary>
    public partial class ComboView : UserControl
    {
        public ComboView()
        {
            InitializeComponent();
        }

    }
}
