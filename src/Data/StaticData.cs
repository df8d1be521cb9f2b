/*
 * State shared by the whole client: the server connection, the signed-in user and what the server
 * sent, and the single shared windows. The lists start empty; the view models are created and set
 * by the program (Bootstrapper, MainViewModel), never here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvlaNia.Models;
using EvlaNia.ViewModels;
using SocketSharp.Tcp;

namespace EvlaNia.Data
{
    internal static class StaticData
    {
        public static TCPConnection Connection;

        public static UserModel User;
        public static decimal? HourPrice;
        public static UserComboModel CurrentCombo;
        /// <summary>
        /// Set by a remote logout; the main window's next account tick consumes it.
        /// </summary>
        public static bool IsLoggedOut;

        /// <summary>
        /// Login answer: null until one arrives, then read and reset by the overlay.
        /// </summary>
        public static bool? IsLoginSuccess;
        public static string LoginExceptionMessage = "";
        /// <summary>
        /// True only while the overlay waits for a login answer.
        /// </summary>
        public static bool WaitForLogin;

        public static List<OrderModel> Orders = new List<OrderModel>();
        public static List<OrderDetailModel> OrderDetails = new List<OrderDetailModel>();
        public static List<CategoryModel> Categories = new List<CategoryModel>();
        public static List<ServiceModel> Products = new List<ServiceModel>();
        public static List<ComboModel> Combos = new List<ComboModel>();
        /// <summary>
        /// The session's chat; null while no server session is open.
        /// </summary>
        public static ObservableCollection<ChatMessage> ChatMessages;

        public static OverlayViewModel OverlayViewModel;
        public static bool OverlayViewShowed;
        public static RequestViewModel RequestViewModel;
        public static bool RequestViewShowed;
        public static MessageViewModel MessageViewModel;
    }
}
