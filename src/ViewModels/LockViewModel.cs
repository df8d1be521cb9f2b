/*
 * Modal unlock dialog. It compares a typed password with the one given to the constructor and
 * closes with DialogResult true on a match, or false on cancel.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.ViewModels
{
    class LockViewModel : Screen
    {
        public Window view;
        /// <summary>
        /// Filled by SetPassword from the PasswordBox, because WPF's PasswordBox.Password cannot be
        /// data-bound.
        /// </summary>
        string Password { get => _password;
            set { _password = value; NotifyOfPropertyChange(() => CanUnlock); } }
        string _password;
        string LockPassword { get => _lockPassword;
                                set { _lockPassword = value; NotifyOfPropertyChange(() => CanUnlock); } }
        string _lockPassword;
        /// <summary>
        /// Caliburn guard for Unlock, refreshed by both setters.
        /// </summary>
        public bool CanUnlock { get => !string.IsNullOrEmpty(Password); }

        public void Unlock()
        {
            if (Password == LockPassword)
            {
                view.DialogResult = true;
                view.Close();
            }
            else
            {
                MessageBoxCustom.Show("Sai mật khẩu");
            }

        }

        public void Cancel()
        {
            view.DialogResult = false;
            view.Close();
        }

        public void SetPassword(object sender)
        {
            var passwordBox = sender as PasswordBox;
            Password = passwordBox.Password;
        }

        public LockViewModel(string psw)
        {
            LockPassword = psw;
        }

        /// <summary>
        /// Clearing Password on attach makes CanUnlock start false.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            Password = "";
            base.OnViewAttached(view, context);
        }
    }
}
