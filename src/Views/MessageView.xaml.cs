using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvlaNia.Data;
using EvlaNia.Models;
using EvlaNia.ViewModels;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    public partial class MessageView : Window
    {
        public MessageView()
        {
            InitializeComponent();
        }

        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The box is bound to Message, so the view model's Send reads what was typed and
                // makes the same checks as the Send button.
                (DataContext as MessageViewModel)?.Send();
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var lstMessage = lsvMessage.ItemsSource as ObservableCollection<ChatMessage>;
                if (lstMessage == null)
                {
                    MessageBoxCustom.Show("Không thể kết nối đến máy chủ", "Lỗi", MessageDialogButtonType.OK);
                    return;
                }
                if (lstMessage.Count > 0)
                    lsvMessage.ScrollIntoView(lstMessage.Last());
            }
            catch {
                MessageBoxCustom.Show("Không thể kết nối đến máy chủ", "Lỗi", MessageDialogButtonType.OK);
            }
        }
    }
}
