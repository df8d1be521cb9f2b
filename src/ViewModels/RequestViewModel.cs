/*
 * Request window where the user asks for top-ups, services and combos and follows orders, with
 * each area handled by its own child screen. When the view attaches, all four children are
 * activated together, a product update is requested from the server over the socket, and the
 * pending-order badge is computed from StaticData.Orders. UpdateData reloads the children and
 * recounts the badge. The window also supplies its own drag, minimize, maximize and close actions,
 * and records whether it is open in StaticData.RequestViewShowed.
 */
using MaterialDesignThemes.Wpf;
using EvlaNia.Data;
using EvlaNia.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static EvlaNia.Data.StaticData;

namespace EvlaNia.ViewModels
{
    /// <summary>
    /// The AllActive conductor keeps every child screen active at the same time, so all tabs stay
    /// live rather than only the selected one.
    /// </summary>
    class RequestViewModel : Caliburn.Micro.Conductor<Caliburn.Micro.Screen>.Collection.AllActive
    {
        public Views.RequestView view;
        public TopupViewModel TopupView
        {
            get => _topupView;
            set
            {
                _topupView = value;
                NotifyOfPropertyChange(() => TopupView);
            }
        }
        public ServiceViewModel ServiceView
        {
            get => _serviceView;
            set
            {
                _serviceView = value;
                NotifyOfPropertyChange(() => ServiceView);
            }
        }
        public ComboViewModel ComboView
        {
            get { return _comboView; }
            set
            {
                _comboView = value;
                NotifyOfPropertyChange(() => ComboView);
            }
        }
        public OrderViewModel OrderView
        {
            get { return _orderView; }
            set
            {
                _orderView = value;
                NotifyOfPropertyChange(() => OrderView);
            }
        }
        public DialogHost Dialog
        {
            get => _dialog;
            set
            {
                _dialog = value;
                NotifyOfPropertyChange(() => Dialog);
            }
        }
        public Visibility TabHeaderVisibility
        {
            get => _tabHeaderVisibility;
            set
            {
                _tabHeaderVisibility = value;
                NotifyOfPropertyChange(() => TabHeaderVisibility);
            }
        }
        public PackIconKind MaximizeIcon
        {
            get => _maximizeIcon;
            set
            {
                _maximizeIcon = value;
                NotifyOfPropertyChange(() => MaximizeIcon);
            }
        }
        public int TabSelectedIndex
        {
            get => _tabSelectedIndex;
            set
            {
                _tabSelectedIndex = value;
                NotifyOfPropertyChange(() => TabSelectedIndex);
            }
        }
        public decimal AccountBalance
        {
            get => _accountBalance;
            set
            {
                _accountBalance = value;
                NotifyOfPropertyChange(() => AccountBalance);
            }
        }
        public string HistoryOrderCount
        {
            get => _historyOrderCount;
            set
            {
                _historyOrderCount = value;
                NotifyOfPropertyChange(() => HistoryOrderCount);
            }
        }

        /// <summary>
        /// Children are created with the view model; the properties can replace them, and
        /// OnViewAttached activates whatever they hold at that moment.
        /// </summary>
        private TopupViewModel _topupView = new TopupViewModel();
        private ServiceViewModel _serviceView = new ServiceViewModel();
        private ComboViewModel _comboView = new ComboViewModel();
        private OrderViewModel _orderView = new OrderViewModel();
        private MaterialDesignThemes.Wpf.DialogHost _dialog;
        /// <summary>
        /// Tab headers start hidden.
        /// </summary>
        private Visibility _tabHeaderVisibility = Visibility.Collapsed;
        private PackIconKind _maximizeIcon = PackIconKind.WindowMaximize;
        private int _tabSelectedIndex = 0;
        private decimal _accountBalance = 0;
        /// <summary>
        /// Empty text means no pending-order badge; see GetOrderCount.
        /// </summary>
        private string _historyOrderCount = "";

        /// <summary>
        /// DragMove is called only for a pressed left button, because WPF's DragMove requires the
        /// left button to be down.
        /// </summary>
        public void DragMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed) view.DragMove();
        }
        public void MinimizeWindow()
        {
            view.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggles maximize. Before maximizing, MaxHeight is capped to the working area of the
        /// window's screen, which excludes the taskbar, so the window does not cover it. Screen
        /// sizes are in pixels, so the height is divided by the DPI scale, as in MainView. The icon
        /// shows the action the next click will take.
        /// </summary>
        public void MaximizeWindow()
        {
            if (view.WindowState != WindowState.Maximized)
            {
                view.MaxHeight = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(view).Handle).WorkingArea.Height
                    / Microsoft.VisualStudio.Utilities.DpiAwareness.GetDpiYScale(view);
                view.WindowState = WindowState.Maximized;
                MaximizeIcon = PackIconKind.WindowRestore;
            }
            else
            {
                view.WindowState = WindowState.Normal;
                MaximizeIcon = PackIconKind.WindowMaximize;
            }
        }
        public void CloseWindow()
        {
            view.Close();
        }
        /// <summary>
        /// Restores a minimized window before activating it so that it actually comes into view.
        /// </summary>
        public void BringToFront()
        {
            if (view.WindowState == WindowState.Minimized) view.WindowState = WindowState.Normal;
            view.Activate();
        }
        /// <summary>
        /// Marks the window as open, activates the four children, asks the server for products and
        /// computes the badge from the orders already held.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            StaticData.RequestViewShowed = true;
            this.view = view as Views.RequestView;
            ActivateItem(TopupView);
            ActivateItem(ServiceView);
            ActivateItem(ComboView);
            ActivateItem(OrderView);
            FetchData();
            GetOrderCount();
            base.OnViewAttached(view, context);
        }

        /// <summary>
        /// Clears the open flag, then leaves the decision to the base conductor, which also asks
        /// the child screens.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            StaticData.RequestViewShowed = false;
            base.CanClose(callback);
        }

        /// <summary>
        /// Only sends the request; no reply is read here.
        /// </summary>
        public void FetchData()
        {
            var getProductDataMessage = new Models.SocketModel.SocketClientMessage()
            {
                Type = Models.SocketModel.SocketClientMessageType.UpdateProducts
            };
            Services.SocketService.SendMessage(getProductDataMessage);
        }

        /// <summary>
        /// Reloads the service, combo and order children and recounts the badge; the same false
        /// argument is passed to both LoadData calls that take one.
        /// </summary>
        public void UpdateData()
        {
            ServiceView.LoadData(false);
            ComboView.LoadData(false);
            OrderView.LoadData();
            GetOrderCount();
        }

        /// <summary>
        /// Counts orders still Pending or Processing; for example, 2 pending and 1 processing give
        /// "3", while zero gives an empty string.
        /// </summary>
        private void GetOrderCount()
        {
            var count = StaticData.Orders.Where(x => x.OrderStatus == Models.OrderModel.OrderStatusCode.Pending || x.OrderStatus == Models.OrderModel.OrderStatusCode.Processing).Count();
            if (count > 0) HistoryOrderCount = $"{count}";
            else HistoryOrderCount = "";
        }
    }
}
