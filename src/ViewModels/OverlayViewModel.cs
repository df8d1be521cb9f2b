/*
 * Full-screen cover for the primary screen while no session is active. It cycles images along with
 * the host name and IP address, and behaves according to the mode it is given. Init and Logout
 * clear session state, lock the system and arm an idle shutdown timer, while Lock keeps the
 * session but requires the lock password. A key release opens a modal login or unlock dialog; a
 * login result arrives through StaticData.IsLoginSuccess, which a 500 ms timer polls while a 5
 * second timer limits the wait. The window refuses to close until some path sets closeable, after
 * which it stops its timers, shows and refreshes the main window and unlocks the system.
 */
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static EvlaNia.Data.StaticData;

namespace EvlaNia.ViewModels
{
    public class OverlayViewModel : Screen
    {
        /// <summary>
        /// Init is applied on first show, Logout after a session ends, and Lock while a session is
        /// kept but the screen must be unlocked; OverlayModeHandler runs the matching handler.
        /// </summary>
        public enum OverlayMode
        {
            Init,
            Logout,
            Lock
        }

        Window view;
        IWindowManager windowManager;
        /// <summary>
        /// Gate read by CanClose; every path that ends the overlay sets it to true right before
        /// calling view.Close(), and closing is refused otherwise.
        /// </summary>
        private bool closeable = false;
        private bool isExiting = false;
        LoginViewModel loginViewModel;
        LockViewModel lockViewModel;
        MainViewModel mainViewModel;

        string _imgSource;
        public string ImgSource
        {
            get { return _imgSource; }
            set
            {
                _imgSource = value;
                NotifyOfPropertyChange(() => ImgSource);
            }
        }
        string _pcName;
        public string PcName
        {
            get { return _pcName; }
            set
            {
                _pcName = value;
                NotifyOfPropertyChange(() => PcName);
            }
        }
        string _ipAddress;
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                NotifyOfPropertyChange(() => IpAddress);
            }
        }

        Visibility _loadingVisibility;
        public Visibility LoadingVisibility
        {
            get => _loadingVisibility;
            set
            {
                _loadingVisibility = value;
                NotifyOfPropertyChange(() => LoadingVisibility);
            }
        }

        /// <summary>
        /// Password handed to LockViewModel in Lock mode; it stays empty when the constructor or
        /// ShowOverlay is called without one.
        /// </summary>
        private string lockPassword;
        public string LockPassword
        {
            get => lockPassword;
            set
            {
                lockPassword = value;
                NotifyOfPropertyChange(() => LockPassword);
            }
        }
        private OverlayMode mode;
        public OverlayMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                NotifyOfPropertyChange(() => Mode);
            }
        }

        /// <summary>
        /// Runs on every key release. The guard ignores the key while a dialog is already open,
        /// while a login attempt is pending (loading or login timer running) or while the connect
        /// check is still running, so repeated keys cannot stack dialogs.
        /// </summary>
        public void ShowLogin()
        {
            if (!isShowingLogin && !loadingTimer.IsEnabled && !loginTimer.IsEnabled && !connectTimer.IsEnabled)
            {
                isShowingLogin = true;
                // Stopping and starting restarts the countdown, so each key press pushes the idle
                // shutdown back by a full interval; a stopped timer, as in Lock mode, stays
                // stopped.
                if (shutdownTimer != null && shutdownTimer.IsEnabled)
                {
                    shutdownTimer.Stop();
                    shutdownTimer.Start();
                }
                if (Mode != OverlayMode.Lock)
                {
                    loginViewModel = new LoginViewModel();
                    // ShowDialog blocks until the dialog closes; only a true result counts as
                    // submitted credentials, and the answer is then awaited through the timers
                    // rather than here.
                    bool? result = windowManager.ShowDialog(loginViewModel);
                    if (result == true)
                    {
                        // The loading timer ends the attempt after 5 s while the login timer polls
                        // every 500 ms for the result; whichever finishes first stops the other.
                        LoadingVisibility = Visibility.Visible;
                        loadingTimer.Start();
                        loginTimer.Start();
                        StaticData.WaitForLogin = true;
                    }
                    loginViewModel = null;
                }
                else
                {
                    // In Lock mode no login happens; a true result from the unlock dialog closes
                    // the overlay and hands the existing session back.
                    lockViewModel = new LockViewModel(LockPassword);
                    bool? result = windowManager.ShowDialog(lockViewModel);
                    if (result == true)
                    {
                        closeable = true;
                        view.Close();
                    }
                    lockViewModel = null;
                }

                // Reset after either dialog returns so the next key can open a new one.
                isShowingLogin = false;
            }
        }

        public void KeyDown(ActionExecutionContext context)
        {
            isExiting = true;
            if (!exitTimer.IsEnabled) exitTimer.Start();
        }

        public void KeyUp(ActionExecutionContext context)
        {
            ShowLogin();
        }

        /// <summary>
        /// All timers are created here but only the slideshow starts; the others are started by
        /// ShowLogin or by the mode handlers, which run once the view is attached.
        /// </summary>
        public OverlayViewModel(MainViewModel mainViewModel, OverlayMode mode, string lockPassword = "")
        {
            windowManager = new WindowManager();
            this.mainViewModel = mainViewModel;
            Mode = mode;
            LockPassword = lockPassword;
            InitLoadingOverlay();
            InitLoginCheck();
            InitExitTimer();
            InitShutdownTimer();
            InitConnectTimer();
            RunSlideShow();
        }

        /// <summary>
        /// Stretches the window over the primary screen's full bounds, taskbar included, then
        /// applies the mode and hides the main window behind it. closeable is reset so the window
        /// cannot be dismissed until one of the unlocking paths sets it.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            this.view.Left = 0;
            this.view.Top = 0;
            this.view.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            this.view.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            this.view.WindowState = WindowState.Maximized;
            LoadingVisibility = Visibility.Collapsed;
            closeable = false;
            StaticData.OverlayViewShowed = true;
            OverlayModeHandler();
            base.OnViewAttached(view, context);
            mainViewModel.Hide();
        }

        /// <summary>
        /// Refuses to close until closeable is true. When closing is allowed, it stops the timers,
        /// clears OverlayViewShowed, brings back the main window, lets it process the account and
        /// unlocks the system before confirming.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (closeable)
            {
                StopAllTimer();
                StaticData.OverlayViewShowed = false;
                mainViewModel.Show();
                mainViewModel.ProcessAccount();
                SystemHelper.Unlock();
            }
            callback(closeable);
        }

        DispatcherTimer loadingTimer;
        /// <summary>
        /// Login timeout: if no result arrives within 5 seconds, it hides the spinner, stops
        /// polling, clears WaitForLogin and shows a connection error message. CheckForLogin stops
        /// this timer when a result arrives first.
        /// </summary>
        private void InitLoadingOverlay()
        {
            if (loadingTimer != null) loadingTimer.Stop();
            loadingTimer = new System.Windows.Threading.DispatcherTimer();
            loadingTimer.Interval = TimeSpan.FromSeconds(5);
            loadingTimer.Tick += (sender, e) =>
            {
                LoadingVisibility = Visibility.Collapsed;
                loadingTimer.Stop();
                loginTimer.Stop();
                StaticData.WaitForLogin = false;
                MessageBoxCustom.Show("Không kết nối được với máy chủ!");
            };
        }

        DispatcherTimer loginTimer;
        /// <summary>
        /// Polls every 500 ms; for example, a result set 1.2 s after submitting is picked up on the
        /// third tick, at 1.5 s.
        /// </summary>
        private void InitLoginCheck()
        {
            if (loginTimer != null) {
                loginTimer.Stop();
            }
            loginTimer = new System.Windows.Threading.DispatcherTimer();
            loginTimer.Interval = TimeSpan.FromMilliseconds(500);
            loginTimer.Tick += (sender, e) =>
            {
                CheckForLogin();
            };
        }

        DispatcherTimer exitTimer;
        /// <summary>
        /// True while ShowLogin's dialog is open; the connect timer and Logout mode also read it.
        /// </summary>
        bool isShowingLogin = false;
        private void InitExitTimer()
        {
            if (exitTimer != null) exitTimer.Stop();
            exitTimer = new System.Windows.Threading.DispatcherTimer();
            exitTimer.Interval = TimeSpan.FromSeconds(3);
            exitTimer.Tick += (sender, e) =>
            {
                if (isExiting && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.F12))
                {
                    closeable = true;
                    Environment.Exit(Environment.ExitCode);
                }
            };
        }

        DispatcherTimer shutdownTimer;
        /// <summary>
        /// Idle auto-shutdown, with its interval read in seconds from General/ShutdownInterval.
        /// </summary>
        private void InitShutdownTimer()
        {
            if (shutdownTimer != null) shutdownTimer.Stop();
            // Fallback used when reading the setting throws.
            double shutdownInterval = 300;
            try
            {
                shutdownInterval = EvlaNia.Data.Config.GetDouble("General", "ShutdownInterval");
            }
            catch { }
            //Check for Auto-Shutdown
            shutdownTimer = new DispatcherTimer();
            shutdownTimer.Interval = TimeSpan.FromSeconds(shutdownInterval);
            shutdownTimer.Tick += (sender, e) =>
            {
                shutdownTimer.Stop();
                // The timer is stopped first, so it fires only once; an interval below one second,
                // such as a configured 0, makes the tick do nothing.
                if (shutdownTimer.Interval.TotalSeconds < 1) return;
                // Forces an immediate Windows shutdown with no delay.
                Process.Start("shutdown", "-s -f -t 0");
            };
        }

        DispatcherTimer connectTimer;
        /// <summary>
        /// Waits for the server connection after Init mode shows the spinner. Each 1 s tick counts
        /// up; the spinner hides as soon as StaticData.Connection.Open is true, or from the third
        /// tick (about 3 s) on, as long as no dialog is open. Because ShowLogin ignores keys while
        /// this timer runs, login becomes possible only after it stops.
        /// </summary>
        private void InitConnectTimer()
        {
            if (connectTimer != null) connectTimer.Stop();
            int timeCheckCount = 0;
            connectTimer = new System.Windows.Threading.DispatcherTimer();
            connectTimer.Interval = TimeSpan.FromSeconds(1);
            connectTimer.Tick += (sender, e) =>
            {
                timeCheckCount++;
                if (StaticData.Connection.Open)
                {
                    connectTimer.Stop();
                    LoadingVisibility = Visibility.Collapsed;
                }
                else if (timeCheckCount >= 3 && !isShowingLogin)
                {
                    connectTimer.Stop();
                    LoadingVisibility = Visibility.Collapsed;
                }
            };
        }

        private void StopAllTimer()
        {
            if (shutdownTimer != null && shutdownTimer.IsEnabled) shutdownTimer.Stop();
            if (loadingTimer != null && loadingTimer.IsEnabled) loadingTimer.Stop();
            if (loginTimer != null && loginTimer.IsEnabled) loginTimer.Stop();
            if (exitTimer != null && exitTimer.IsEnabled) exitTimer.Stop();
        }

        /// <summary>
        /// Shows one image and schedules the next. Each call rereads the configured folder
        /// (environment variables expanded, created if absent), so added or removed files are
        /// picked up on the next step, and it also refreshes the host name and IP address.
        /// </summary>
        private void RunSlideShow(int index = 0)
        {
            try
            {
                string imageDirectory = EvlaNia.Data.Config.GetString("UI", "OverlayDirectory");
                string path = Environment.ExpandEnvironmentVariables(imageDirectory);
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                var images = Directory.GetFiles(path);
                // An empty folder is seeded with two images from the resources, so there is always
                // something to show.
                if (images.Length == 0)
                {
                    //write default images to folder
                    File.WriteAllBytes($@"{path}/mellalio_default.jpg", Resources.CAGPRO_BILIING.ToByteArray(System.Drawing.Imaging.ImageFormat.Png));
                    File.WriteAllBytes($@"{path}/mellalio_default1.jpg", Resources.MELLALIO_Biliing_Client_1.ToByteArray(System.Drawing.Imaging.ImageFormat.Png));
                    images = Directory.GetFiles(path);
                }
                // Wraps to the first image if files were removed since the index was computed; for
                // example, index 2 with only 2 files left becomes 0.
                if (images.Length < index + 1) index = 0;
                ImgSource = images[index];
                //Fill text data
                PcName = System.Net.Dns.GetHostName();
                IpAddress = NetworkHelper.GetLocalIPAddress();
                // With 3 images, the sequence runs 0, 1, 2, 0, and so on.
                int nextIndex = index + 1 < images.Length ? index + 1 : 0;
                // A fresh one-shot timer per step: its tick calls RunSlideShow for the next image
                // and then stops itself, chaining the show every 3 seconds. An exception anywhere
                // in a step is logged and ends the chain, since no new timer is started.
                var timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Tick += (sender, e) =>
                {
                    RunSlideShow(nextIndex);
                    timer.Stop();
                };
                timer.Start();
            }
            catch(Exception ex) { LogHelper.Warning($"Lỗi khi chạy slideshow overlay: {ex}"); }
        }

        private void OverlayModeHandler()
        {
            switch (Mode)
            {
                case OverlayMode.Init:
                    HandlerInitMode();
                    break;
                case OverlayMode.Logout:
                    HandlerLogoutMode();
                    break;
                case OverlayMode.Lock:
                    HandlerLockMode();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tick of the login timer. StaticData.IsLoginSuccess stays null until a result is set;
        /// once it is set, polling and the timeout stop, and the result and message are copied and
        /// then reset to null and empty so the next attempt starts clean.
        /// </summary>
        private void CheckForLogin()
        {
            if (StaticData.IsLoginSuccess != null)
            {
                loginTimer.Stop();
                StaticData.WaitForLogin = false;
                if (loadingTimer.IsEnabled)
                {
                    loadingTimer.Stop();
                    LoadingVisibility = Visibility.Collapsed;
                }
                var isLoginSuccess = StaticData.IsLoginSuccess.Value;
                var loginExceptionMessage = StaticData.LoginExceptionMessage;
                StaticData.IsLoginSuccess = null;
                StaticData.LoginExceptionMessage = "";
                if (isLoginSuccess)
                {
                    if (StaticData.User != null)
                    {
                        // An account with a blank password must set one first: the change-password
                        // dialog is shown without a cancel option before the session starts.
                        if (string.IsNullOrWhiteSpace(StaticData.User.Password))
                        {
                            var changePasswordViewModel = new ChangePasswordViewModel();
                            changePasswordViewModel.CanCancel = false;
                            changePasswordViewModel.FirstTime = true;
                            windowManager.ShowDialog(changePasswordViewModel);
                        }
                        // Marks the session as started, resets the clock and closes the overlay;
                        // CanClose carries out the hand-back.
                        StaticData.IsLoggedOut = false;
                        mainViewModel.StartTime = DateTime2.Now;
                        mainViewModel.UsedTime = TimeSpan.FromSeconds(0);
                        closeable = true;
                        view.Close();
                    }
                    else MessageBoxCustom.Show("Đã xảy ra lỗi, vui lòng thử lại!");
                }
                else MessageBoxCustom.Show(loginExceptionMessage);
            }
        }

        /// <summary>
        /// Switches an overlay that is already shown to another mode and applies it at once,
        /// without reopening the window.
        /// </summary>
        public void ShowOverlay(OverlayMode mode, string lockPassword = "")
        {
            Mode = mode;
            LockPassword = lockPassword;
            OverlayModeHandler();
        }

        /// <summary>
        /// Closes the overlay for the user already held in StaticData, skipping the login dialog;
        /// it does nothing when no user is set.
        /// </summary>
        public void ForceLogin()
        {
            if (StaticData.User != null)
            {
                StaticData.IsLoggedOut = false;
                mainViewModel.StartTime = DateTime2.Now;
                mainViewModel.UsedTime = TimeSpan.FromSeconds(0);
                isShowingLogin = false;
                closeable = true;
                view.Close();
            }
        }

        /// <summary>
        /// Starts from a clean slate: clears the main window's user, balance and times along with
        /// the cached user and orders, locks the system, shows the spinner until the connect check
        /// ends and arms the idle shutdown.
        /// </summary>
        private void HandlerInitMode()
        {
            mainViewModel.User = null;
            mainViewModel.TotalBalance = 0;
            mainViewModel.StartTime = DateTime2.Now;
            mainViewModel.UsedTime = TimeSpan.FromSeconds(0);
            mainViewModel.TimeRemaining = TimeSpan.FromSeconds(0);
            StaticData.User = null;
            StaticData.Orders.Clear();
            StaticData.OrderDetails.Clear();
            LoadingVisibility = Visibility.Visible;
            SystemHelper.Lock();
            // A fresh timer, so its count starts again at zero.
            InitConnectTimer();
            connectTimer.Start();
            
            // The shutdown timer is recreated if needed and started only when it is not already
            // running, so an active countdown is not reset.
            if (shutdownTimer == null) InitShutdownTimer();
            if (!shutdownTimer.IsEnabled) shutdownTimer.Start();
        }

        /// <summary>
        /// Ends the session: tells the server which user logged out before forgetting that user,
        /// then clears the same state as Init plus the chat and current combo.
        /// </summary>
        private void HandlerLogoutMode()
        {
            SystemHelper.Lock();
            if (StaticData.User != null)
            {
                var logoutMessage = new Models.SocketModel.SocketClientMessage()
                {
                    Type = Models.SocketModel.SocketClientMessageType.Logout,
                    Username = StaticData.User.Username
                };
                Services.SocketService.SendMessage(logoutMessage);
                StaticData.User = null;
            }
            mainViewModel.User = null;
            mainViewModel.TotalBalance = 0;
            mainViewModel.StartTime = DateTime2.Now;
            mainViewModel.UsedTime = TimeSpan.FromSeconds(0);
            mainViewModel.TimeRemaining = TimeSpan.FromSeconds(0);
            StaticData.ChatMessages = null;
            StaticData.CurrentCombo = null;
            StaticData.Orders.Clear();
            StaticData.OrderDetails.Clear();
            // If an unlock dialog from Lock mode is still open, it is closed, which lets the
            // blocked ShowLogin call return.
            if (isShowingLogin && lockViewModel != null)
            {
                lockViewModel.view.Close();
            }
            if (shutdownTimer == null) InitShutdownTimer();
            if (!shutdownTimer.IsEnabled) shutdownTimer.Start();
        }

        /// <summary>
        /// A locked session keeps its user, so the idle shutdown is stopped; the unlock dialog
        /// opens on the next key release.
        /// </summary>
        private void HandlerLockMode()
        {
            if (shutdownTimer != null && shutdownTimer.IsEnabled) shutdownTimer.Stop();
        }
    }
}
