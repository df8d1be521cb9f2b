/*
 * Object handed to MaterialDesign's DialogHost. It carries the message text and a Visibility value
 * for each of the OK, Cancel, Yes and No buttons. ShowAsync first closes the request view's dialog
 * host if it is open, then shows a new dialog and turns the value it closes with into a bool.
 */
using EvlaNia.Data;
using System;
using System.Windows;
using MaterialDesignThemes.Wpf;
using System.Threading.Tasks;

namespace EvlaNia
{
    public class MessageDialog
    {
        public string Message { get; set; }
        public Visibility btnOk_Visibility { get; set; }
        public Visibility btnCancel_Visibility { get; set; }
        public Visibility btnYes_Visibility { get; set; }
        public Visibility btnNo_Visibility { get; set; }

        /// <summary>
        /// Only OkCancel, YesNo and Ok set the values. Any other setting, such as All, leaves all
        /// four at Visibility's default, which is Visible, so every button shows.
        /// </summary>
        public MessageDialog(string Message, MessageDialogButtonType Buttons)
        {
            this.Message = Message;
            switch (Buttons)
            {
                case MessageDialogButtonType.OkCancel:
                    btnOk_Visibility = Visibility.Visible;
                    btnCancel_Visibility = Visibility.Visible;

                    btnYes_Visibility = Visibility.Collapsed;
                    btnNo_Visibility = Visibility.Collapsed;
                    break;
                case MessageDialogButtonType.YesNo:
                    btnOk_Visibility = Visibility.Collapsed;
                    btnCancel_Visibility = Visibility.Collapsed;

                    btnYes_Visibility = Visibility.Visible;
                    btnNo_Visibility = Visibility.Visible;
                    break;
                case MessageDialogButtonType.Ok:
                    btnOk_Visibility = Visibility.Visible;
                    btnCancel_Visibility = Visibility.Collapsed;

                    btnYes_Visibility = Visibility.Collapsed;
                    btnNo_Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public static async Task<bool> ShowAsync(String Message)
        {
            // Closes the dialog host of StaticData.RequestViewModel's view first, so the new
            // dialog isn't opened while that host is still open.
            if (StaticData.RequestViewModel != null && StaticData.RequestViewModel.view.dialogHost.IsOpen)
                StaticData.RequestViewModel.view.dialogHost.IsOpen = false;

            var dialog = new MessageDialog(Message, MessageDialogButtonType.Ok);
            var result = await DialogHost.Show(dialog);
            // A null close result becomes false. A non-null result is cast straight to bool, so
            // whatever closes the dialog must pass a bool.
            return result != null ? (bool)result : false;
        }

        public static async Task<bool> ShowAsync(String Message, MessageDialogButtonType Buttons)
        {
            if (StaticData.RequestViewModel != null && StaticData.RequestViewModel.view.dialogHost.IsOpen)
                StaticData.RequestViewModel.view.dialogHost.IsOpen = false;

            var dialog = new MessageDialog(Message, Buttons);
            var result = await DialogHost.Show(dialog);
            return result != null ? (bool)result : false;
        }
    }
}
