/*
 * Code-behind for the order view, which only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for OrderView.xaml
    /// </summary>
    public partial class OrderView : UserControl
    {
        public OrderView()
        {
            InitializeComponent();
        }

    }
}
