using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for OverlayView.xaml
    /// </summary>
    public partial class OverlayView : Window
    {
        public OverlayView()
        {
            InitializeComponent();
        }
    }
}
