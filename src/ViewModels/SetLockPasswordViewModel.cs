/*
 * Runs a modal dialog that asks for a lock password twice. The PasswordBox handlers copy each
 * entry into Password or RepeatPassword, and each setter refreshes CanLock. Lock closes the window
 * with DialogResult true only when the two entries are equal, leaving the value in Password for
 * whoever opened the dialog.
 */
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows;
using EvlaNia.Data;

namespace EvlaNia.ViewModels
{
    class SetLockPasswordViewModel : Screen
    {
        private Window view;
        private string _password;
        private string _repeatPassword;
        /// <summary>
        /// Caliburn.Micro uses this to enable the Lock action only when both fields are non-empty.
        /// </summary>
        public bool CanLock
        {
            get
            {
                return !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(RepeatPassword);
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
                NotifyOfPropertyChange(() => CanLock);
            }
        }

        public string RepeatPassword
        {
            get
            {
                return _repeatPassword;
            }
            set
            {
                _repeatPassword = value;
                NotifyOfPropertyChange(() => RepeatPassword);
                NotifyOfPropertyChange(() => CanLock);
            }
        }

        public void Lock()
        {
            // A mismatch shows a message and keeps the dialog open so the user can retype.
            if (Password == RepeatPassword)
            {
                view.DialogResult = true;
                view.Close();
            }
            else
            {
                MessageBoxCustom.Show("Mật khẩu nhập lại không trùng khớp!");
            }
        }

        public void Cancel()
        {
            view.DialogResult = false;
            view.Close();
        }

        /// <summary>
        /// PasswordBox.Password is not bindable, so the view passes the box and its text is copied
        /// in.
        /// </summary>
        public void SetPassword(object sender)
        {
            var t = sender as PasswordBox;
            Password = t.Password;
        }

        public void SetRepeatPassword(object sender)
        {
            var t = sender as PasswordBox;
            RepeatPassword = t.Password;
        }

        /// <summary>
        /// The window is stored for setting DialogResult, which needs it to have been opened with
        /// ShowDialog.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            base.OnViewAttached(view, context);
        }
    }
}
