/*
 * Builds the guest's order screen from StaticData. Enabled, in-stock products of shown categories
 * become observable rows in ServiceList, and FilteredServiceList shows those same rows for the
 * chosen category. CalcPrice keeps the totals as quantities change. LoadData must run before
 * filtering or totals mean anything, and OnViewAttached runs a full load. closeBuy reads the rows'
 * quantities, checks stock, balance and connection in turn, then sends one Buy message and clears
 * the basket.
 */
using Caliburn.Micro;
using EvlaNia.Data;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using EvlaNia.Views.ServiceViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.ViewModels
{
    class ServiceViewModel : Screen
    {
        private UserControl view = null;

        private bool _snackbarOpen = false;
        public bool SnackbarOpen
        {
            get { return _snackbarOpen; }
            set
            {
                _snackbarOpen = value;
                NotifyOfPropertyChange(() => SnackbarOpen);
            }
        }

        private int _totalQuantity = 0;
        public int TotalQuantity
        {
            get { return _totalQuantity; }
            set
            {
                _totalQuantity = value;
                NotifyOfPropertyChange(() => TotalQuantity);
                // Ties the snackbar to the basket: it opens whenever at least one unit is selected
                // and closes when the count drops to zero, including the reset after an order is
                // sent.
                SnackbarOpen = value > 0;
            }
        }

        private decimal _totalPrice = 0;
        public decimal TotalPrice
        {
            get { return _totalPrice; }
            set
            {
                _totalPrice = value;
                NotifyOfPropertyChange(() => TotalPrice);
            }
        }

        /// <summary>
        /// Every orderable row, one per product; the quantities the guest picks live on these row
        /// objects.
        /// </summary>
        private ObservableCollection<TempModel> _serviceList = new ObservableCollection<TempModel>();
        public ObservableCollection<TempModel> ServiceList
        {
            get { return _serviceList; }
            set
            {
                _serviceList= value;
                NotifyOfPropertyChange(() => ServiceList);
            }
        }

        /// <summary>
        /// Holds the same row objects as ServiceList, not copies, so a quantity changed through the
        /// filtered view is seen by CalcPrice and closeBuy.
        /// </summary>
        private ObservableCollection<TempModel> _filteredServiceList = new ObservableCollection<TempModel>();
        public ObservableCollection<TempModel> FilteredServiceList
        {
            get { return _filteredServiceList; }
            set
            {
                _filteredServiceList = value;
                NotifyOfPropertyChange(() => FilteredServiceList);
            }
        }

        /// <summary>
        /// Observable row for one product, so the grid updates when a quantity changes or a reload
        /// refreshes stock, price or name.
        /// </summary>
        public class TempModel : PropertyChangedBase
        {
            private int id;
            public int Id
            {
                get { return id; }
                set
                {
                    id = value;
                    NotifyOfPropertyChange(() => Id);
                }
            }

            private string name;
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }

            private string unit;
            public string Unit
            {
                get { return unit; }
                set
                {
                    unit = value;
                    NotifyOfPropertyChange(() => Unit);
                }
            }

            private decimal price;
            public decimal Price
            {
                get { return price; }
                set
                {
                    price = value;
                    NotifyOfPropertyChange(() => Price);
                }
            }

            private int quantity;
            public int Quantity
            {
                get { return quantity; }
                set
                {
                    quantity = value;
                    NotifyOfPropertyChange(() => Quantity);
                }
            }

            private int stock;
            public int Stock
            {
                get { return stock; }
                set
                {
                    stock = value;
                    NotifyOfPropertyChange(() => Stock);
                }
            }

            private bool isEnabled;
            public bool IsEnabled
            {
                get { return isEnabled; }
                set
                {
                    isEnabled = value;
                    NotifyOfPropertyChange(() => IsEnabled);
                }
            }

            private int categoryId;
            public int CategoryId
            {
                get { return categoryId; }
                set
                {
                    categoryId = value;
                    NotifyOfPropertyChange(() => CategoryId);
                }
            }

            private string categoryName;
            public string CategoryName
            {
                get { return categoryName; }
                set
                {
                    categoryName = value;
                    NotifyOfPropertyChange(() => CategoryName);
                }
            }

            /// <summary>
            /// Copies the product and looks up its category name in StaticData.Categories. When no
            /// category matches, CategoryName keeps its current value, which for a new row is null.
            /// newQuantity overrides the product's own quantity when given.
            /// </summary>
            public TempModel(ServiceModel model, int? newQuantity = null)
            {
                this.Id = model.Id;
                this.Name = model.Name;
                this.Unit = model.Unit;
                this.Price = model.Price;
                this.Quantity = newQuantity ?? model.Quantity;
                this.Stock = model.Stock;
                this.IsEnabled = model.IsEnabled;
                this.CategoryId = model.CategoryId;
                var foundModel = StaticData.Categories.FirstOrDefault(x => x.Id == this.CategoryId);
                this.CategoryName = foundModel == null ? this.CategoryName : foundModel.Name;
            }

            /// <summary>
            /// Refreshes every field except Quantity, so the amount a guest has already picked
            /// survives a data reload; a missing category again leaves the old name in place.
            /// </summary>
            public void Clone(ServiceModel model)
            {
                this.Id = model.Id;
                this.Name = model.Name;
                this.Unit = model.Unit;
                this.Price = model.Price;
                this.Stock = model.Stock;
                this.IsEnabled = model.IsEnabled;
                this.CategoryId = model.CategoryId;
                var foundModel = StaticData.Categories.FirstOrDefault(x => x.Id == this.CategoryId);
                this.CategoryName = foundModel == null ? this.CategoryName : foundModel.Name;
            }
        }

        private ObservableCollection<CategoryModel> _categoryList = new ObservableCollection<CategoryModel>();
        public ObservableCollection<CategoryModel> CategoryList
        {
            get { return _categoryList; }
            set
            {
                _categoryList = value;
                NotifyOfPropertyChange(() => CategoryList);
            }
        }

        /// <summary>
        /// Zero stands for the "all" entry that LoadData puts first in CategoryList; any other
        /// value is a category Id.
        /// </summary>
        private int _selectedCategoryId = 0;
        public int SelectedCategoryId
        {
            get { return _selectedCategoryId; }
            set
            {
                _selectedCategoryId = value;
                NotifyOfPropertyChange(() => SelectedCategoryId);
            }
        }

        private string _note = "";
        public string Note
        {
            get { return _note; }
            set
            {
                // Trimmed on every set, so a note of only spaces becomes empty and is left out of
                // the order summary.
                _note = value.Trim();
                NotifyOfPropertyChange(() => Note);
            }
        }

        public void EditNote()
        {
            // The dialog gets a copy of the current note, and the note changes only when the
            // dialog returns true, so cancelling or closing it keeps the old text.
            var view = new EditNoteView(Note);
            var result = view.ShowDialog();
            if (result == true)
            {
                Note = view.Note;
            }
        }

        public async void closeBuy()
        {
            // Least balance that must remain after the purchase.
            var extraMinBalance = 10000;

            // Deferred query: it is re-evaluated each time it is enumerated, so it always reflects
            // the rows' quantities at that moment.
            var selectedProducts = ServiceList.Where(x => x.Quantity > 0);
            if (selectedProducts.Count() > 0)
            {
                // A row fails when more units are asked than Stock holds, e.g. Quantity 3 with
                // Stock 2; the whole order is then refused with a list of those rows.
                var outofstockProducts = selectedProducts.Where(x => x.Quantity > x.Stock).ToList();
                if (outofstockProducts.Count > 0)
                {
                    var oosString = "Những sản phẩm sau không đủ hoặc đã hết hàng:\n";
                    foreach (var product in outofstockProducts)
                        oosString += $" + {product.Name} - SL mua: {product.Quantity} - Còn lại: {product.Stock}\n";
                    await MessageDialog.ShowAsync(oosString);
                }
                else
                {
                    var alertString = "Danh sách sản phẩm:\n";
                    foreach (var product in selectedProducts)
                        alertString += $" + {product.Name} - SL: {product.Quantity}\n";

                    alertString += !string.IsNullOrWhiteSpace(Note) ? "Ghi chú: "+Note+"\n" : "";

                    alertString += "Bạn có chắc chắn muốn mua không?";
                    var result = await MessageDialog.ShowAsync(alertString, MessageDialogButtonType.YesNo);

                    // Checks run in this order: enough balance, then enough left over, then a live
                    // connection. The guest sees only the first problem found.
                    if (result)
                    {
                        if (TotalPrice > StaticData.User?.AccountBalance)
                        {
                            await MessageDialog.ShowAsync("Không đủ tiền trong tài khoản!");
                        }
                        else if ((StaticData.User?.AccountBalance - TotalPrice) < extraMinBalance)
                        {
                            // Example: a balance of 50,000 and a total of 45,000 leave 5,000,
                            // which is below the limit, so the order is refused and the message
                            // asks for at least 55,000.
                            await MessageDialog.ShowAsync("Tài khoản còn lại sau khi mua phải trên 10,000đ !" + Environment.NewLine + $"Bạn cần tối thiểu {TotalPrice + extraMinBalance:N0}đ trong tài khoản để đặt mua.");
                        }
                        else
                        {
                            if (!StaticData.Connection.Open)
                            {
                                await MessageDialog.ShowAsync("Không kết nối được với máy chủ, hãy thử lại!", MessageDialogButtonType.OK);
                            }
                            else
                            {
                                // Captured before Note is cleared a few lines below, so the sent
                                // message still carries the guest's note.
                                var description = Note;

                                var productList = new List<SocketMessageProductModel>();
                                // Each row is zeroed as it is added, so the basket empties in one
                                // pass. TotalPrice and TotalQuantity are then reset directly
                                // rather than through CalcPrice.
                                foreach (var pro in selectedProducts)
                                {
                                    productList.Add(new SocketMessageProductModel { ProductId = pro.Id, Quantity = pro.Quantity });
                                    pro.Quantity = 0;
                                }

                                TotalPrice = 0;
                                TotalQuantity = 0;
                                Note = "";

                                // The local basket is already cleared at this point; SendMessage
                                // drops the message without notice if the connection has closed in
                                // between.
                                if (productList.Count() > 0)
                                {
                                    var message = new SocketClientMessage
                                    {
                                        Type = SocketClientMessageType.Buy,
                                        Products = productList,
                                        Description = description
                                    };
                                    SocketService.SendMessage(message);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void QuantityUp(object sender)
        {
            // The clicked control's DataContext is the row it belongs to. The count is capped at
            // 99 units; stock is not checked here but at purchase.
            var item = ((FrameworkElement)sender).DataContext as TempModel;
            if (item.Quantity < 99)
            {
                item.Quantity += 1;
                CalcPrice();
            }
        }

        public void QuantityDown(object sender)
        {
            // Stops at zero so a quantity never goes negative; each step recomputes the totals.
            var item = ((FrameworkElement)sender).DataContext as TempModel;
            if (item.Quantity > 0)
            {
                item.Quantity -= 1;
                CalcPrice();
            }
        }

        /// <summary>
        /// Rebuilds FilteredServiceList in place rather than replacing it, so bindings keep the
        /// same collection. The "all" choice sorts by category name, while a single category keeps
        /// ServiceList order.
        /// </summary>
        public void SelectCategory()
        {
            if (SelectedCategoryId == 0)
            {
                FilteredServiceList.Clear();
                ServiceList.OrderBy(x => x.CategoryName).ToList().ForEach(FilteredServiceList.Add);
            }
            else
            {
                var filteredList = ServiceList.Where(x => x.CategoryId == SelectedCategoryId).ToList();
                FilteredServiceList.Clear();
                filteredList.ForEach(FilteredServiceList.Add);
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            // Stores the view and does a full reload, so each time a view is attached the lists
            // start fresh from StaticData.
            this.view = view as UserControl;
            base.OnViewAttached(view, context);
            LoadData(true);
        }

        /// <summary>
        /// With reloadAll true, both lists are rebuilt and all chosen quantities are lost. With
        /// false, existing rows are updated in place so a guest's picks survive a data refresh.
        /// </summary>
        public void LoadData(bool reloadAll = false)
        {
            // Only shown categories and enabled products with stock above zero take part.
            var categories = StaticData.Categories.Where(x => x.Show).ToList();
            var products = StaticData.Products.Where(x => x.IsEnabled && x.Stock > 0).ToList();

            // The inner join on CategoryId keeps only products whose category is in the shown
            // list, e.g. an enabled product in a hidden category is dropped.
            var completeProducts = products
                .Join(
                    categories,
                    prod => prod.CategoryId,
                    cate => cate.Id,
                    (prod, cate) => prod).ToList();

            if (reloadAll)
            {
                CategoryList.Clear();
                // Id 0 is the "all" entry that SelectCategory treats as no filter.
                CategoryList.Add(new CategoryModel { Id = 0, Name = "Tất cả" });
                foreach (var category in categories)
                    CategoryList.Add(new CategoryModel { Id = category.Id, Name = category.Name });

                ServiceList.Clear();
                foreach (var product in completeProducts)
                    ServiceList.Add(new TempModel(product));
            }
            else
            {
                // Categories are added or renamed here but never removed, so a category hidden
                // since the last full load stays selectable.
                foreach (var category in categories)
                {
                    var foundCategory = CategoryList.FirstOrDefault(x => x.Id == category.Id);
                    if (foundCategory == null)
                        CategoryList.Add(new CategoryModel { Id = category.Id, Name = category.Name });
                    else
                        foundCategory.Name = category.Name;
                }

                foreach (var service in ServiceList)
                {
                    // Stock is zeroed first. A row whose product is no longer available keeps
                    // Stock 0 and its chosen Quantity, so closeBuy will list it as out of stock.
                    service.Stock = 0;
                    var foundProduct = completeProducts.FirstOrDefault(x => x.Id == service.Id);
                    if (foundProduct != null)
                        service.Clone(foundProduct);
                }

                // Products that appeared since the last load are appended as new rows with their
                // own quantity.
                foreach (var product in completeProducts)
                {
                    var foundService = ServiceList.FirstOrDefault(x => x.Id == product.Id);
                    if (foundService == null)
                    {
                        ServiceList.Add(new TempModel(product));
                    }
                }
            }
            // On either path the filter returns to "all" and the totals are recomputed from the
            // rows.
            SelectedCategoryId = 0;
            SelectCategory();
            CalcPrice();
        }

        /// <summary>
        /// Sums price times quantity over rows with a positive quantity, e.g. 2 at 15,000 and 1 at
        /// 10,000 give TotalPrice 40,000 and TotalQuantity 3. Setting TotalQuantity also opens or
        /// closes the snackbar.
        /// </summary>
        private void CalcPrice()
        {
            var selectedDrinks = ServiceList.Where(x => x.Quantity > 0);

            decimal totalPrice = 0;
            int totalQuantity = 0;
            foreach (var drink in selectedDrinks)
            {
                totalPrice += drink.Price * drink.Quantity;
                totalQuantity += drink.Quantity;
            }

            TotalPrice = totalPrice;
            TotalQuantity = totalQuantity;
        }
    }
}
