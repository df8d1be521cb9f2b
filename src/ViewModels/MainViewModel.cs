/*
 * Drives the client's main window, whose session figures refresh every three seconds from shared
 * state in StaticData. A DispatcherTimer started when the view attaches calls ProcessAccount,
 * which reads StaticData.User, StaticData.CurrentCombo and StaticData.HourPrice. It fills the
 * bound balance, price and time properties, or routes to the overlay when there is no user or no
 * money. The overlay, the request window and the chat window are single shared instances held in
 * StaticData, so the menu actions reuse them when they are already open. A shared low-time timer
 * plays a warning sound every 30 seconds while five minutes or less remain.
 */
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models;
using EvlaNia.Properties;
using SocketSharp.Tcp;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvlaNia.ViewModels
{
    public class MainViewModel : Screen
    {
        private Window view;
        private readonly IWindowManager windowManager;
        private ChangePasswordViewModel changePasswordViewModel;
        private SettingViewModel settingViewModel;
        private SetLockPasswordViewModel setLockPasswordViewModel;
        /// <summary>
        /// Copy of StaticData.User, rebuilt on every account tick.
        /// </summary>
        private UserModel _user;
        private string _username;
        private decimal _accountBalance;
        private decimal _promotionBalance;
        private decimal _totalBalance;
        private DateTime _startTime;
        private TimeSpan _usedTime;
        private TimeSpan _timeRemaining;
        /// <summary>
        /// Keeps the last known price; ProcessAccount only replaces it when StaticData.HourPrice
        /// has a value.
        /// </summary>
        private decimal _hourPrice = 0m;
        /// <summary>
        /// Polling timer created in InitProcessAccount; it ticks every three seconds on the
        /// dispatcher thread.
        /// </summary>
        private DispatcherTimer processTimer;
        private object _logo;
        /// <summary>
        /// While false, CanClose refuses to close the window and minimizes it instead.
        /// </summary>
        private bool closeable = false;
        /// <summary>
        /// Set to false on every tick that takes the RoleId of 1 or less branch, and back to true
        /// on every tick for a signed-in user.
        /// </summary>
        private bool _isAdminSetting = true;
        private bool _isConnected;
        /// <summary>
        /// The connection whose events already update IsConnected.
        /// </summary>
        private TCPConnection watchedConnection;

        public UserModel User
        {
            get => _user;
            set
            {
                _user = value;
                NotifyOfPropertyChange(() => User);
            }
        }

        public bool IsAdminSetting
        {
            get
            {
                return this._isAdminSetting;
            }
            set
            {
                this._isAdminSetting = value;
                NotifyOfPropertyChange(() => this.IsAdminSetting);
            }
        }
        #region Params

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => Username);
            }
        }

        /// <summary>
        /// Read from the machine's host name on each access, not stored.
        /// </summary>
        public string PcName => Dns.GetHostName();

        public decimal AccountBalance
        {
            get => _accountBalance;
            set
            {
                _accountBalance = value;
                NotifyOfPropertyChange(() => AccountBalance);
            }
        }

        public decimal PromotionBalance
        {
            get => _promotionBalance;
            set
            {
                _promotionBalance = value;
                NotifyOfPropertyChange(() => PromotionBalance);
            }
        }

        public decimal TotalBalance
        {
            get => _totalBalance;
            set
            {
                _totalBalance = value;
                NotifyOfPropertyChange(() => TotalBalance);
            }
        }

        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                NotifyOfPropertyChange(() => StartTime);
            }
        }

        public TimeSpan UsedTime
        {
            get => _usedTime;
            set
            {
                _usedTime = value;
                NotifyOfPropertyChange(() => UsedTime);
                // DisplayUsedTime is computed from UsedTime, so the binding must be told it
                // changed too.
                NotifyOfPropertyChange(() => DisplayUsedTime);
            }
        }

        public TimeSpan TimeRemaining
        {
            get => _timeRemaining;
            set
            {
                _timeRemaining = value;
                NotifyOfPropertyChange(() => TimeRemaining);
                // Same dependency as UsedTime: the formatted text is derived from TimeRemaining.
                NotifyOfPropertyChange(() => DisplayRemainingTime);
            }
        }

        public decimal HourPrice
        {
            get => _hourPrice;
            set
            {
                _hourPrice = value;
                NotifyOfPropertyChange(() => HourPrice);
            }
        }

        /// <summary>
        /// Formats whole hours plus the minutes component as hh:mm, adding a leading zero below the
        /// 10-hour threshold. For example, 2.5 hours gives "02:30". Hours are not capped at 24,
        /// because TotalHours is used rather than the Hours component.
        /// </summary>
        public string DisplayUsedTime
        {
            get
            {
                var hour = UsedTime.TotalHours >= 10
                ? $"{Math.Floor(UsedTime.TotalHours)}"
                : $"0{Math.Floor(UsedTime.TotalHours)}";
                return $"{hour}:{UsedTime:mm}";
            }
        }

        /// <summary>
        /// Same formatting as DisplayUsedTime. The 59999-minute cap in ProcessAccount (about 999
        /// hours) gives "999:59".
        /// </summary>
        public string DisplayRemainingTime
        {
            get
            {
                var hour = TimeRemaining.TotalHours >= 10
                ? $"{Math.Floor(TimeRemaining.TotalHours)}"
                : $"0{Math.Floor(TimeRemaining.TotalHours)}";
                return $"{hour}:{TimeRemaining:mm}";
            }
        }

        public object Logo
        {
            get => _logo;
            set
            {
                _logo = value;
                NotifyOfPropertyChange(() => Logo);
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }
        #endregion
        public MainViewModel()
        {
            windowManager = new WindowManager();
            User = null;
            // Converts the banner resource to PNG bytes in memory. OnLoad caching makes
            // BitmapFrame decode the stream at creation, so the frame does not depend on it
            // afterwards.
            Stream ms = new MemoryStream(Resources.MELLALIO_banner_client1.ToByteArray(ImageFormat.Png));
            Logo = BitmapFrame.Create(
                ms,
                BitmapCreateOptions.None,
                BitmapCacheOption.OnLoad
            );
        }

        #region Initialize
        /// <summary>
        /// Starts a new session each time the view attaches. It resets the session clock and
        /// counters, shows the overlay in Init mode and starts the polling timer. StartTime set
        /// here is what UsedTime is measured from on every tick.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            closeable = false;
            StartTime = DateTime2.Now;
            UsedTime = TimeSpan.FromSeconds(0);
            TimeRemaining = TimeSpan.FromSeconds(0);
            base.OnViewAttached(view, context);
            ShowOverlay(OverlayViewModel.OverlayMode.Init);
            InitProcessAccount();
        }
        #endregion

        #region Method
        /// <summary>
        /// Answers Caliburn's close request. Unless closeable is set, it vetoes the close and
        /// minimizes the window, so the client keeps running.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (closeable)
            {
                callback(true);
            }
            else
            {
                view.WindowState = WindowState.Minimized;
                callback(false);
            }
        }

        /// <summary>
        /// Reuses the single OverlayViewModel in StaticData: the first call creates it with the
        /// requested mode, and later calls switch its mode. Its window is only opened when
        /// StaticData reports it is not already shown. Every call also stops and clears the
        /// low-time sound timer, so the warning never keeps playing behind the overlay.
        /// </summary>
        public void ShowOverlay(OverlayViewModel.OverlayMode mode, string lockPassword = "")
        {	
            if (StaticData.OverlayViewModel == null)			
            {
                StaticData.OverlayViewModel = new OverlayViewModel(this, mode, lockPassword);
            }		
            else			
                StaticData.OverlayViewModel.ShowOverlay(mode, lockPassword); 
            if (!StaticData.OverlayViewShowed)
                windowManager.ShowWindow(StaticData.OverlayViewModel);
            if(StaticTimer.TimeRemainingTmr != null)
            {
                StaticTimer.TimeRemainingTmr.Dispose();
                StaticTimer.TimeRemainingTmr = null;
            }
        }

        /// <summary>
        /// Each call subscribes a fresh timer. ProcessAccount runs only after the first
        /// three-second interval, never immediately.
        /// </summary>
        public void InitProcessAccount()
        {
            processTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            processTimer.Tick += (sender, e) =>
            {
                ProcessAccount();
            };
            processTimer.Start();
        }

        /// <summary>
        /// Branch order matters. A pending logout flag is consumed once and shows the logout
        /// overlay. With no user, the overlay is shown only if it is not already up; if it is up,
        /// the tick does nothing. Only when a user is present are the displayed figures
        /// recalculated.
        /// </summary>
        public void ProcessAccount()
        {
            if (StaticData.IsLoggedOut)
            {
                StaticData.IsLoggedOut = false;
                ShowOverlay(OverlayViewModel.OverlayMode.Logout);
            }
            else if (!StaticData.OverlayViewShowed && StaticData.User == null)
            {
                ShowOverlay(OverlayViewModel.OverlayMode.Logout);
            }
            else if (StaticData.OverlayViewShowed && StaticData.User == null)
            {
                return;
            }
            else if (StaticData.User == null)
            {
                ShowOverlay(OverlayViewModel.OverlayMode.Logout);
            }
            else
            {
                User = new UserModel(StaticData.User);
                Username = User.Username.ToUpper();
                // Elapsed time since OnViewAttached, not since sign-in on the server.
                UsedTime = TimeSpan.FromSeconds(DateTime2.Now.Subtract(StartTime).TotalSeconds);
                HourPrice = StaticData.HourPrice ?? HourPrice;
                IsAdminSetting = true;
                IsConnected = StaticData.Connection.Open;
                // The handlers are added once for each connection, not on every tick.
                if (watchedConnection != StaticData.Connection)
                {
                    watchedConnection = StaticData.Connection;
                    StaticData.Connection.OnConnected += () =>
                    {
                        IsConnected = true;
                    };
                    StaticData.Connection.OnConnectionException += (ex) =>
                    {
                        IsConnected = false;
                    };
                }
                // Only accounts with RoleId above 1 are billed. Others get zero price, a fixed
                // 99-hour display and IsAdminSetting off.
                if (User.RoleId > 1)
                {
                    if (StaticData.CurrentCombo != null)
                    {
                        // An active combo, with now between BeginTime and EndTime inclusive,
                        // overrides balance-based billing. The price shows 0 and the remaining
                        // time runs to the combo's EndTime. The early return leaves any running
                        // warning timer untouched. An expired combo is cleared, and billing falls
                        // through to the balance below.
                        if (DateTime2.Now >= StaticData.CurrentCombo.BeginTime && DateTime2.Now <= StaticData.CurrentCombo.EndTime)
                        {
                            HourPrice = 0m;
                            AccountBalance = User.AccountBalance;
                            PromotionBalance = User.PromoBalance;
                            TotalBalance = AccountBalance + PromotionBalance;
                            TimeRemaining = TimeSpan.FromSeconds(StaticData.CurrentCombo.EndTime.Subtract(DateTime2.Now).TotalSeconds);
                            return;
                        }
                        else
                            StaticData.CurrentCombo = null;
                    }
                    AccountBalance = User.AccountBalance;
                    PromotionBalance = User.PromoBalance;
                    TotalBalance = AccountBalance + PromotionBalance;
                    // A zero or negative combined balance logs the user out. The timer cleanup
                    // after it repeats what ShowOverlay already did.
                    if (TotalBalance <= 0)
                    {
                        ShowOverlay(OverlayViewModel.OverlayMode.Logout);
                        if(StaticTimer.TimeRemainingTmr != null)
                        {
                            StaticTimer.TimeRemainingTmr.Dispose();
                            StaticTimer.TimeRemainingTmr = null;
                        }
                    }
                    else
                    {
                        // The quotient is the number of hours the balance buys. Worked example:
                        // balance 15000 at 10000 per hour gives 1.5, then Math.Ceiling(1.5 × 60) =
                        // 90 minutes. At 1000 hours or more, or with no price, the value is pinned
                        // at 59999 minutes.
                        var hours = this.HourPrice == 0 ? 1000 : decimal.ToDouble(TotalBalance / this.HourPrice);
                        var totalMinutes = hours >= 1000 ? 59999 : Math.Ceiling(hours * 60);
                        TimeRemaining = TimeSpan.FromMinutes(totalMinutes);
                        // Keeps the balance shown in the request window in step with the polled
                        // account.
                        StaticData.RequestViewModel.AccountBalance = User.AccountBalance;
                        // Enters the warning band at five minutes or less. The timer is created
                        // only once and re-plays the sound every 30 seconds with AutoReset.
                        // Leaving the band, for instance after a top-up, disposes it.
                        if (TimeRemaining.TotalMinutes <= 5 && TimeRemaining.TotalMinutes >= 0)
                        {
                            if (StaticTimer.TimeRemainingTmr == null)
                            {
                                StaticTimer.TimeRemainingTmr = new Timer();
                                StaticTimer.TimeRemainingTmr.Interval = 30000;
                                StaticTimer.TimeRemainingTmr.AutoReset = true;
                                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                                // PlaySound runs off the UI thread.
                                StaticTimer.TimeRemainingTmr.Elapsed += (s, ev) => PlaySound();
                                StaticTimer.TimeRemainingTmr.Start();
                            }
                        }
                        else
                        {
                            if(StaticTimer.TimeRemainingTmr != null)
                            {
                                StaticTimer.TimeRemainingTmr.Dispose();
                                StaticTimer.TimeRemainingTmr = null;
                            }
                        }
                    }
                }
                else
                {
                    HourPrice = decimal.Zero;
                    AccountBalance = User.AccountBalance;
                    PromotionBalance = User.PromoBalance;
                    TotalBalance = AccountBalance + PromotionBalance;
                    TimeRemaining = TimeSpan.FromHours(99);
                    IsAdminSetting = false;
                }
            }
        }

        /// <summary>
        /// Created once by PlaySound and played again on each warning.
        /// </summary>
        private SoundPlayer warningPlayer;

        /// <summary>
        /// SoundPlayer.Play plays asynchronously, so the timer callback returns at once.
        /// </summary>
        private void PlaySound()
        {
            if (warningPlayer == null) warningPlayer = new SoundPlayer(Resources.hettien);
            warningPlayer.Play();
        }

        /// <summary>
        /// TopUp, BuyServices, BuyCombo and SeeHistory share one pattern, opening the shared
        /// request window on tabs 0, 1, 2 and 3. If it is already shown, the tab is switched, the
        /// balance refreshed and the window raised. Otherwise a new RequestViewModel replaces the
        /// one in StaticData and is opened. All of them read User, so they expect at least one
        /// account tick to have run.
        /// </summary>
        public void TopUp()
        {
            if (StaticData.RequestViewShowed)
            {
                StaticData.RequestViewModel.TabSelectedIndex = 0;
                StaticData.RequestViewModel.AccountBalance = User.AccountBalance;
                StaticData.RequestViewModel.BringToFront();
            }
            else
            {
                StaticData.RequestViewModel = new RequestViewModel()
                {
                    TabSelectedIndex = 0,
                    AccountBalance = User.AccountBalance
                };
                windowManager.ShowWindow(StaticData.RequestViewModel);
            }
        }

        public void BuyServices()
        {
            if (StaticData.RequestViewShowed)
            {
                StaticData.RequestViewModel.TabSelectedIndex = 1;
                StaticData.RequestViewModel.AccountBalance = User.AccountBalance;
                StaticData.RequestViewModel.BringToFront();
            }
            else
            {
                StaticData.RequestViewModel = new RequestViewModel()
                {
                    TabSelectedIndex = 1,
                    AccountBalance = User.AccountBalance
                };
                windowManager.ShowWindow(StaticData.RequestViewModel);
            }
        }

        /// <summary>
        /// Closes the request and chat windows first, so neither stays open over the logout
        /// overlay.
        /// </summary>
        public void LogOut()
        {
            if (StaticData.RequestViewShowed)
                StaticData.RequestViewModel.CloseWindow();
             if (StaticData.MessageViewModel.IsOpen)
                StaticData.MessageViewModel.TryClose();
            ShowOverlay(OverlayViewModel.OverlayMode.Logout);
        }

        /// <summary>
        /// The lock overlay is shown only when the dialog returns true. Cancelling, which gives
        /// false or null, leaves the screen unlocked. The password chosen in the dialog is handed
        /// to the overlay to check against.
        /// </summary>
        public void LockScreen()
        {
            setLockPasswordViewModel = new SetLockPasswordViewModel();
            var result = windowManager.ShowDialog(setLockPasswordViewModel);
            if (result == true)
            {
                var lockPassword = setLockPasswordViewModel.Password;
                ShowOverlay(OverlayViewModel.OverlayMode.Lock, lockPassword);
            }
        }

        /// <summary>
        /// Guards against opening the shared chat window a second time, using the flag
        /// MessageViewModel keeps.
        /// </summary>
        public void SendMessage()
        {
            if (!StaticData.MessageViewModel.IsOpen)
                windowManager.ShowWindow(StaticData.MessageViewModel);
        }

        /// <summary>
        /// ChangePassword and Setting each create a new dialog view model on every call and show it
        /// modally.
        /// </summary>
        public void ChangePassword()
        {
            changePasswordViewModel = new ChangePasswordViewModel();
            windowManager.ShowDialog(changePasswordViewModel);
        }

        public void Setting()
        {
            settingViewModel = new SettingViewModel();
            windowManager.ShowDialog(settingViewModel);
        }

        public void BuyCombo()
        {
            if(StaticData.RequestViewShowed)
            {
                StaticData.RequestViewModel.TabSelectedIndex = 2;
                StaticData.RequestViewModel.AccountBalance = User.AccountBalance;
                StaticData.RequestViewModel.BringToFront();
            }
            else
            {
                StaticData.RequestViewModel = new RequestViewModel()
                {
                    TabSelectedIndex = 2,
                    AccountBalance = User.AccountBalance
                };
                windowManager.ShowWindow(StaticData.RequestViewModel);
            }
        }
        
        public void SeeHistory()
        {
            if (StaticData.RequestViewShowed)
            {
                StaticData.RequestViewModel.TabSelectedIndex = 3;
                StaticData.RequestViewModel.AccountBalance = User.AccountBalance;
                StaticData.RequestViewModel.BringToFront();
            }
            else
            {
                StaticData.RequestViewModel = new RequestViewModel()
                {
                    TabSelectedIndex = 3,
                    AccountBalance = User.AccountBalance
                };
                windowManager.ShowWindow(StaticData.RequestViewModel);
            }
        }

        /// <summary>
        /// Show, Hide and CloseForm act on the window captured in OnViewAttached, so they need the
        /// view to be attached first.
        /// </summary>
        public void Show()
        {
            view.Visibility = Visibility.Visible;
            view.Show();
        }

        public void Hide()
        {
            view.Visibility = Visibility.Hidden;
            view.Hide();
        }

        /// <summary>
        /// Goes through CanClose, so the window only minimizes while closeable is false.
        /// </summary>
        public void CloseForm()
        {
            view.Close();
        }
        #endregion
    }
}
