/*
 * Reformats the top-up amount with thousands separators as it is typed and tries to keep the caret
 * in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for TopupView.xaml
    /// </summary>
    public partial class TopupView : UserControl
    {
        public TopupView()
        {
            InitializeComponent();
        }

        private void TopupAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Parsing and N0 formatting both use the current culture; text that does not parse is
            // left as typed.
            if (decimal.TryParse(TopupAmount.Text, out var value))
            {
                int originalLength = TopupAmount.Text.Length;
                int originalSelection = TopupAmount.SelectionStart;
                // Setting Text raises TextChanged again, and the nested call sets the same,
                // already formatted string.
                TopupAmount.Text = String.Format("{0:N0}", value);
                int newLength = TopupAmount.Text.Length;
                // Example: "1000" with the caret at 4 becomes "1,000" (length 5), so the caret
                // moves to 5.
                if (newLength > originalLength)
                    originalSelection++;
                if (newLength < originalLength)
                    originalSelection--;

                TopupAmount.SelectionStart = originalSelection < 0 ? 0 : originalSelection;
            }
        }
    }
}
