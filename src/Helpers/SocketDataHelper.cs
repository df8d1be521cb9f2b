/*
 * Handles each message the billing server sends. Data lands in StaticData, where the view models
 * read it; lists are replaced whole, never changed in place, since this runs on a pool thread.
 * Work on windows and bound collections is handed to the UI thread through Caliburn's
 * Execute.OnUIThread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;

namespace EvlaNia.Helpers
{
    internal static class SocketDataHelper
    {
        public static void SocketDataHandler(SocketServerMessage message)
        {
            if (message == null) return;
            switch (message.Type)
            {
                case SocketServerMessageType.Login:
                    // An answer nobody waits for (late, or after the 5 s timeout) is dropped.
                    if (!StaticData.WaitForLogin) return;
                    if (message.IsSuccess) StartSession(message);
                    StaticData.LoginExceptionMessage = message.Message ?? "";
                    StaticData.IsLoginSuccess = message.IsSuccess;
                    break;
                case SocketServerMessageType.Update:
                    // A user update that comes after the session ended must not sign the user in.
                    if (message.User != null && StaticData.User != null) StaticData.User = message.User;
                    UpdateData(message);
                    if (StaticData.RequestViewShowed)
                        Execute.OnUIThread(() => StaticData.RequestViewModel.UpdateData());
                    break;
                case SocketServerMessageType.Communicate:
                    Execute.OnUIThread(() => StaticData.ChatMessages?.Add(message.ChatMessage));
                    break;
                case SocketServerMessageType.Notification:
                    Execute.OnUIThread(() => NotificationService.ShowNotification(message.Message));
                    break;
                case SocketServerMessageType.Logout:
                    StaticData.IsLoggedOut = true;
                    break;
                case SocketServerMessageType.ForceLogin:
                    StartSession(message);
                    Execute.OnUIThread(() =>
                    {
                        if (StaticData.OverlayViewShowed) StaticData.OverlayViewModel.ForceLogin();
                    });
                    break;
                case SocketServerMessageType.ConnectRequest:
                    SocketService.SendConnectRequest();
                    break;
            }
        }

        /// <summary>
        /// A new session: the user and everything of theirs, and a fresh chat history.
        /// </summary>
        private static void StartSession(SocketServerMessage message)
        {
            StaticData.User = message.User;
            UpdateData(message);
            StaticData.CurrentCombo = message.CurrentCombo;
            StaticData.ChatMessages = new ObservableCollection<ChatMessage>(message.ChatMessages ?? new List<ChatMessage>());
        }

        private static void UpdateData(SocketServerMessage message)
        {
            if (message.HourPrice != null) StaticData.HourPrice = message.HourPrice;
            if (message.Categories != null) StaticData.Categories = message.Categories;
            if (message.Products != null) StaticData.Products = message.Products;
            if (message.Combos != null) StaticData.Combos = message.Combos;
            if (message.Orders != null) StaticData.Orders = message.Orders;
            if (message.OrderDetails != null) StaticData.OrderDetails = message.OrderDetails;
            if (message.CurrentCombo != null) StaticData.CurrentCombo = message.CurrentCombo;
        }
    }
}
