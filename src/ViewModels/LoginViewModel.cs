/*
 * Login dialog. With no server connection, it accepts only the maintenance account read from
 * config, creating a local user with RoleId 1 and zero balances and marking login as successful.
 * Otherwise it sets WaitForLogin, sends the credentials as a Login message and closes at once. The
 * server's answer is not known here.
 */
using EvlaNia.Data;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.ViewModels
{
    class LoginViewModel : Caliburn.Micro.Screen
    {
        public Window view;

        UserModel _user; 
        public UserModel User
        {
            get => _user;
            set { _user = value; NotifyOfPropertyChange(() => User); }
        }
        string _username;
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => Username);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }
        string _password;
        /// <summary>
        /// Filled by SetPassword, because WPF's PasswordBox.Password cannot be data-bound.
        /// </summary>
        string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        /// <summary>
        /// Caliburn guard for Login. Both setters raise its change notice.
        /// </summary>
        public bool CanLogin { get => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password); }

        public void Login()
        {
            // A null connection and a closed one are both treated as offline.
            if (StaticData.Connection == null || !StaticData.Connection.Open)
            {
                // The maintenance account of config.ini: the name in any letter case, the password exact.
                string maintenanceUsername = Config.GetString("Maintenance", "Username");
                string maintenancePassword = Config.GetString("Maintenance", "Password");
                // Only the typed values are trimmed. For example, a typed " tech " matches a
                // configured "TECH", but the password must match exactly after trimming.
                if (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password)
                    && Username.Trim().ToUpper() == maintenanceUsername.ToUpper() && Password.Trim() == maintenancePassword)
                {
                    var MELLALIO = new UserModel()
                    {
                        Id = 0,
                        Name = "MELLALIO",
                        Username = maintenanceUsername,
                        Password = maintenancePassword,
                        RoleId = 1,
                        AccountBalance = 0,
                        PromoBalance = 0
                    };
                    StaticData.User = MELLALIO;                    
                    StaticData.IsLoginSuccess = true;
                    StaticData.LoginExceptionMessage = string.Empty;
                    view.DialogResult = true;
                    view.Close();
                }
                else
                MessageBoxCustom.Show("Không kết nối được với máy chủ, hãy thử lại!");                
            }
            else
            {
                SocketClientMessage clientMsg = new SocketClientMessage() 
                { 
                    Type = SocketClientMessageType.Login, 
                    Username = Username,
                    Password = Password 
                };
                // The flag is set before sending, so it is already in place when a reply arrives.
                StaticData.WaitForLogin = true;
                SocketService.SendMessage(clientMsg);

                // DialogResult true here only means the request was sent, not that it was
                // accepted.
                view.DialogResult = true;
                view.Close();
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

        /// <summary>
        /// Both fields are cleared on every attach, so CanLogin starts false.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            Username = "";
            Password = "";
            base.OnViewAttached(view, context);
        }
    }
}
