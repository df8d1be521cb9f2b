using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;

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
                if (String.IsNullOrWhiteSpace(txtMessage.Text))
                    return;
                var lstMessage = lsvMessage.ItemsSource as ObservableCollection<ChatMessage>;
                if (lstMessage == null)
                {
                    MessageBoxCustom.Show("Không thể kết nối đến máy chủ", "Lỗi", MessageDialogButtonType.OK);
                    return;
                }
                var user = StaticData.User;
                var message = new ChatMessage
                {
                    CreatedAt = DateTime2.Now,
                    IsServer = false,
                    Message = txtMessage.Text,
                    Name = user.Username,
                    UserId = user.Id
                };
                txtMessage.Text = "";
                lstMessage.Add(message);
                var messageToServer = new SocketClientMessage
                {
                    Type = SocketClientMessageType.Communicate,
                    UserMessage = message
                };
                SocketService.SendMessage(messageToServer);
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
