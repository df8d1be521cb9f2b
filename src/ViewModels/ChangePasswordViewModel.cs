/*
 * Runs a modal change-password dialog. The three password boxes feed the view model through
 * SetPassword, SetNewPassword and SetRepeatNewPassword, and each setter re-evaluates
 * CanApplyChange. ApplyChange checks the new password against its repeat and, unless FirstTime is
 * set, asks for confirmation and checks the old password against the cached StaticData.User. It
 * then sends a change request over SocketService and waits for the cached user's password to
 * become the new one. The dialog closes with DialogResult true only after that update arrives.
 */
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.ViewModels
{
    /// <summary>
    /// Caliburn.Micro pairs the Can-prefixed properties with the ApplyChange and Cancel actions, so
    /// their values enable or disable the matching controls.
    /// </summary>
    class ChangePasswordViewModel : Screen
    {
        private Window view;
        private string _password;
        private string _newPassword;
        private string _repeatNewPassword;
        /// <summary>
        /// When true, the old password is not required and the confirmation prompt is skipped.
        /// </summary>
        private bool _firstTime = false;
        private bool _canCancel = true;

        public bool CanApplyChange
        {
            get
            {
                // Example: with FirstTime false, Password "abc" and both new fields filled, this
                // is true; clearing any field makes it false.
                return (!string.IsNullOrEmpty(Password) || FirstTime) &&
                        !string.IsNullOrEmpty(NewPassword) &&
                        !string.IsNullOrEmpty(RepeatNewPassword);
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanApplyChange);
            }
        }

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                NotifyOfPropertyChange(() => NewPassword);
                NotifyOfPropertyChange(() => CanApplyChange);
            }
        }

        public string RepeatNewPassword
        {
            get
            {
                return _repeatNewPassword;
            }
            set
            {
                _repeatNewPassword = value;
                NotifyOfPropertyChange(() => RepeatNewPassword);
                NotifyOfPropertyChange(() => CanApplyChange);
            }
        }

        public bool FirstTime
        {
            get { return _firstTime; }
            set
            {
                _firstTime = value;
                NotifyOfPropertyChange(() => FirstTime);
            }
        }

        public bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                _canCancel = value;
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        public void ApplyChange()
        {
            if (NewPassword != RepeatNewPassword)
            {
                MessageBoxCustom.Show("Mật khẩu nhập lại không trùng khớp!");
                return;
            }
            // A first-time change counts as confirmed; otherwise any answer other than true ends
            // the method and leaves the dialog open.
            var result = FirstTime ? true : MessageBoxCustom.Show("Xác nhận đổi mật khẩu?", Data.MessageBoxCustomType.Confirmation);
            if (result == true)
            {
                // The old password is checked locally against the cached user before anything is
                // sent.
                if (!FirstTime && Password != StaticData.User.Password)
                {
                    MessageBoxCustom.Show("Mật khẩu cũ không chính xác!");
                    return;
                }
                // The request carries the stored current password as credentials rather than the
                // typed one, which by now is known to match it.
                var socketMsg = new SocketClientMessage
                {
                    Type = SocketClientMessageType.ChangePassword,
                    Username = StaticData.User.Username,
                    Password = StaticData.User.Password,
                    NewPassword = NewPassword
                };
                SocketService.SendMessage(socketMsg);
                // The server confirms with a user update that carries the new password; a refusal or
                // a closed connection brings none within 5 seconds.
                if (!SpinWait.SpinUntil(() => StaticData.User?.Password == NewPassword, 5000))
                {
                    MessageBoxCustom.Show("Đổi mật khẩu không thành công, hãy thử lại!");
                    return;
                }
                MessageBoxCustom.Show("Đổi mật khẩu thành công!");
                // Setting DialogResult requires the window to have been opened with ShowDialog.
                view.DialogResult = true;
                view.Close();
            }
        }

        public void Cancel()
        {
            view.DialogResult = false;
            view.Close();
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound, so the view passes the box itself and its
        /// current text is copied into the property.
        /// </summary>
        public void SetPassword(object sender)
        {
            var t = sender as PasswordBox;
            Password = t.Password;
        }

        public void SetNewPassword(object sender)
        {
            var t = sender as PasswordBox;
            NewPassword = t.Password;
        }

        public void SetRepeatNewPassword(object sender)
        {
            var t = sender as PasswordBox;
            RepeatNewPassword = t.Password;
        }

        /// <summary>
        /// The window is kept so that ApplyChange and Cancel can set its DialogResult and close it;
        /// it stays null until a view attaches.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            base.OnViewAttached(view, context);
        }
    }
}
