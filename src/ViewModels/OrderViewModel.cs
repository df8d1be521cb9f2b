/*
 * Turns the cached orders in StaticData into display rows, newest first. Each time a view
 * attaches, OnViewAttached calls LoadData, which clears OrderList and refills it in place so bound
 * lists see the changes. For each order, the matching order details are joined into a multi-line
 * product summary. The status and order type are mapped to Vietnamese labels, and the id gets an
 * "HD" prefix.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using System.Windows.Controls;
using EvlaNia.Data;
using EvlaNia.Models;

namespace EvlaNia.ViewModels
{
    class OrderViewModel : Screen
    {
        /// <summary>
        /// A flat row holding display-ready text for one order, each setter raising change
        /// notification for binding.
        /// </summary>
        public class TempModel : PropertyChangedBase
        {
            private string id;
            private string type;
            private string product;
            private decimal price;
            private string status;
            private DateTime time;

            public string Id
            {
                get => id;
                set
                {
                    id = value;
                    NotifyOfPropertyChange(() => Id);
                }
            }

            public string Type
            {
                get => type;
                set
                {
                    type = value;
                    NotifyOfPropertyChange(() => Type);
                }
            }

            public string Product
            {
                get => product;
                set
                {
                    product = value;
                    NotifyOfPropertyChange(() => Product);
                }
            }

            public decimal Price
            {
                get => price;
                set
                {
                    price = value;
                    NotifyOfPropertyChange(() => Price);
                }
            }

            public string Status
            {
                get => status;
                set
                {
                    status = value;
                    NotifyOfPropertyChange(() => Status);
                }
            }

            public DateTime Time
            {
                get => time;
                set
                {
                    time = value;
                    NotifyOfPropertyChange(() => Time);
                }
            }

            public TempModel()
            {
            }
        }

        private UserControl view;
        private ObservableCollection<TempModel> _orderList = new ObservableCollection<TempModel>();
        /// <summary>
        /// Replacing the collection notifies bindings of the new instance, whereas LoadData only
        /// mutates the existing one.
        /// </summary>
        public ObservableCollection<TempModel> OrderList
        {
            get { return _orderList; }
            set
            {
                _orderList = value;
                NotifyOfPropertyChange(() => OrderList);
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as UserControl;
            base.OnViewAttached(view, context);
            // The rows reflect StaticData as it is at attach time; nothing else shown here reloads
            // them.
            LoadData();
        }

        public void LoadData()
        {
            OrderList.Clear();
            // ToList takes a snapshot of the sorted orders before the loop adds rows.
            foreach (var order in StaticData.Orders.OrderByDescending(x => x.CreateAt).ToList())
            {
                // The details are looked up by OrderId for each order, so the work grows with
                // orders times details.
                var orderDetails = StaticData.OrderDetails.Where(x => x.OrderId == order.Id).ToList();
                string product = "";
                string status = "";
                string orderType = "";
                orderDetails.ForEach(x =>
                {
                    // Example: details Tea×2 and Cake×1 build "Tea x2", a newline, "Cake x1", a
                    // newline, and the Trim below drops only the trailing newline; an order with
                    // no details yields an empty string.
                    product += $"{x.ProductName} x{x.Quantity}{Environment.NewLine}";
                });
                product = product.Trim('\r', '\n');
                switch (order.OrderStatus)
                {
                    case OrderModel.OrderStatusCode.Pending:
                        status = "Đang chờ";
                        break;
                    case OrderModel.OrderStatusCode.Processing:
                        status = "Đang chuẩn bị";
                        break;
                    case OrderModel.OrderStatusCode.Completed:
                        status = "Hoàn tất";
                        break;
                    case OrderModel.OrderStatusCode.Cancelled:
                        // For a cancelled order, the reason goes on a second line inside
                        // parentheses.
                        status = $"Đã huỷ{Environment.NewLine}({order.Reason})";
                        break;
                    default:
                        status = "Không xác định";
                        break;
                }
                // An OrderTypeId outside 1 to 4 has no case, so the type label stays an empty
                // string.
                switch (order.OrderTypeId)
                {
                    case 1:
                        orderType = "Nạp tiền";
                        break;
                    case 2:
                        orderType = "Rút tiền";
                        break;
                    case 4:
                        orderType = "Mua combo";
                        break;
                    case 3:
                        orderType = "Mua hàng";
                        break;
                }
                OrderList.Add(new TempModel
                {
                    Id = "HD" + (string.Format("{0}", order.Id).Length > 1 ? string.Format("{0}", order.Id) : string.Format("0{0}", order.Id)),
                    Type = orderType,
                    Product = product,
                    Price = order.Price,
                    Status = status,
                    Time = order.CreateAt
                });
            }
        }
    }
}
