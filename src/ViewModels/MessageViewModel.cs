/*
 * Runs the chat window between this client and the server. Its message list is the collection held
 * in StaticData.ChatMessages, so history outlives the window. Send records a message locally and
 * pushes it through SocketService as a Communicate message. The isOpen flag, raised when the view
 * loads and dropped on close, lets MainViewModel avoid opening a second copy.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;

namespace EvlaNia.ViewModels
{
    public class MessageViewModel : Screen
    {
        public Window view;
        private bool isOpen = false;
        public MessageViewModel()
        {
        }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        /// <summary>
        /// The setter replaces the shared StaticData collection for every user of it, not just this
        /// view.
        /// </summary>
        public ObservableCollection<ChatMessage> ChatMessages
        {
            get => StaticData.ChatMessages;
            set
            {
                StaticData.ChatMessages = value;
                NotifyOfPropertyChange(() => ChatMessages);
            }
        }

        public bool IsOpen => isOpen;

        /// <summary>
        /// Blank or whitespace input is ignored; with no message list (no server session) the
        /// missing server is reported. The input box is cleared before sending, and the
        /// message is added to the local list before it goes out, so it appears even if the socket
        /// send does not get through. Name and UserId come from StaticData.User, which must be
        /// signed in.
        /// </summary>
        public void Send()
        {
            if (string.IsNullOrWhiteSpace(Message))
                return;
            if (ChatMessages == null)
            {
                MessageBoxCustom.Show("Không thể kết nối đến máy chủ", "Lỗi", MessageDialogButtonType.OK);
                return;
            }
            var message = new ChatMessage()
            {
                CreatedAt = DateTime2.Now,
                IsServer = false,
                Message = Message,
                Name = StaticData.User.Username,
                UserId = StaticData.User.Id
            };
            Message = "";
            ChatMessages.Add(message);
            var socketMessage = new SocketClientMessage()
            {
                Type = SocketClientMessageType.Communicate,
                UserMessage = message
            };
            SocketService.SendMessage(socketMessage);
        }

        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            base.OnViewAttached(view, context);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            isOpen = true;
        }

        /// <summary>
        /// Clears the flag after the base class answers the close request, so SendMessage in
        /// MainViewModel can open this window again.
        /// </summary>
        public override void CanClose(System.Action<bool> callback)
        {
            base.CanClose(callback);
            isOpen = false;
        }

    }
}
