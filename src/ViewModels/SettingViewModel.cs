/*
 * Runs a settings window where the server IP address can be edited and saved. Update writes
 * txtIpServer to the Connection/IpAddress entry through Config, closes the window and then
 * confirms with a message. The other actions close or drag the window, and all of them use the
 * Window captured in OnViewAttached.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using EvlaNia.Data;
using EvlaNia.Services;
using System.Windows;
using System.Windows.Input;

namespace EvlaNia.ViewModels
{
    public class SettingViewModel : Conductor<Screen>.Collection.AllActive
    {
        private Window view;
        private PackIconKind _maximizeIcon = PackIconKind.WindowMaximize;
        private string _ipServer;

        public bool CanShow
        {
            get
            {
                // True only for RoleId values below 1, for example 0.
                return StaticData.User.RoleId < 1;
            }
        }

        public string txtIpServer
        {
            get { return _ipServer; }
            set
            {
                _ipServer = value;
                NotifyOfPropertyChange(() => txtIpServer);
                NotifyOfPropertyChange(() => CanShow);
            }
        }

        public PackIconKind MaximizeIcon
        {
            get { return _maximizeIcon; }
            set
            {
                _maximizeIcon = value;
                NotifyOfPropertyChange(() => MaximizeIcon);
            }
        }

        public void DragMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Window.DragMove works only while the left button is pressed, so other buttons and
            // releases are ignored.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                view.DragMove();
        }

        public void Cancel()
        {
            view.Close();
        }

        public void Update()
        {
            // The value is stored as entered, with no format check in the code shown.
            Config.SetString("Connection", "IpAddress", txtIpServer);
            view.Close();
            MessageBoxCustom.Show("Đổi IP Máy tính tiền thành công");
        }

        public void CloseWindow()
        {
            view.Close();
        }

        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            base.OnViewAttached(view, context);
        }
    }
}
