/*
 * Borderless modal message box with a title, read-only message text and one of several button
 * sets. The static Show overloads build a window and return ShowDialog's result: true from OK or
 * Yes, and false from Cancel, No or the header's X button. The two constructors differ only in
 * where the title comes from: a fixed text per MessageBoxCustomType, or the caller's caption. Both
 * choose the visible buttons the same way.
 */
using EvlaNia.Data;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace EvlaNia
{
    /// <summary>
    /// Interaction logic for MessageBoxCustom.xaml
    /// </summary>
    public partial class MessageBoxCustom : Window
    {
        /// <summary>
        /// The title comes from the type, and a type not listed leaves the title blank. Any button
        /// setting other than OkCancel or YesNo falls to the default branch and shows only OK.
        /// </summary>
        public MessageBoxCustom(String Message, MessageBoxCustomType Type, MessageDialogButtonType Buttons)
        {
            InitializeComponent();

            txtMessage.Text = Message;
            switch (Type)
            {
                case MessageBoxCustomType.Info:
                    txtTitle.Text = "Info";
                    break;
                case MessageBoxCustomType.Confirmation:
                    txtTitle.Text = "Confirmation";
                    break;
                case MessageBoxCustomType.Success:
                    txtTitle.Text = "Success";
                    break;
                case MessageBoxCustomType.Warning:
                    txtTitle.Text = "Warning";
                    break;
                case MessageBoxCustomType.Error:
                    txtTitle.Text = "Error";
                    break;
                default:
                    break;
            }
            switch (Buttons)
            {
                // Each branch sets all four buttons explicitly, so the result does not depend on
                // their visibility in the markup, where all four are visible.
                case MessageDialogButtonType.OkCancel:
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;

                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;

                    btnOk.Focus();
                    break;
                case MessageDialogButtonType.YesNo:
                    btnOk.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;

                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;

                    btnYes.Focus();
                    break;
                default:
                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;

                    btnOk.Focus();
                    break;
            }
        }

        /// <summary>
        /// Uses the same button logic as the type-based constructor, but shows the caption as
        /// given, so an empty string leaves the header without a title.
        /// </summary>
        public MessageBoxCustom(String Message, String Caption, MessageDialogButtonType Buttons)
        {
            InitializeComponent();

            txtMessage.Text = Message;
            txtTitle.Text = Caption;

            switch (Buttons)
            {
                case MessageDialogButtonType.OkCancel:
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;

                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;

                    btnOk.Focus();
                    break;
                case MessageDialogButtonType.YesNo:
                    btnOk.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;

                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;

                    btnYes.Focus();
                    break;
                default:
                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnYes.Visibility = Visibility.Collapsed;
                    btnNo.Visibility = Visibility.Collapsed;

                    btnOk.Focus();
                    break;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // OK and Yes both report true, so a caller cannot tell which of the two was pressed.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel, No and the X button all report false and cannot be told apart by the caller.
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Each overload builds a fresh window and blocks until it closes, returning the
        /// DialogResult set by the button handlers.
        /// </summary>
        public static bool? Show(String Message, String Caption, MessageDialogButtonType Buttons)
        {
            return new MessageBoxCustom(Message, Caption, Buttons).ShowDialog();
        }

        public static bool? Show(String Message, MessageBoxCustomType Type, MessageDialogButtonType Buttons)
        {
            return new MessageBoxCustom(Message, Type, Buttons).ShowDialog();
        }

        public static bool? Show(String Message, String Caption)
        {
            // MessageDialogButtonType.All is neither OkCancel nor YesNo, so it reaches the default
            // branch and shows only OK.
            return new MessageBoxCustom(Message, Caption, MessageDialogButtonType.All).ShowDialog();
        }

        public static bool? Show(String Message, MessageBoxCustomType Type)
        {
            return new MessageBoxCustom(Message, Type, MessageDialogButtonType.All).ShowDialog();
        }

        public static bool? Show(String Message)
        {
            // Passes an empty caption, which gives a header with no title.
            return new MessageBoxCustom(Message, "", MessageDialogButtonType.All).ShowDialog();
        }

        private void cardHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored. With
            // WindowStyle None, the header card is the only place to drag the window from.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
