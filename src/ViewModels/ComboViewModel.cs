/*
 * Lists time-limited combos from StaticData and, when the user buys one, sends a purchase request
 * over the socket. Each time the view attaches, LoadData first marks every listed combo and
 * product unavailable. Unless a combo is already in use, it then rebuilds display models from
 * StaticData.Combos and StaticData.Products and either replaces ComboList or merges into it by Id.
 * BuyCombo checks selection, stock, time window, current combo, confirmation, price, remaining
 * balance and connection, in that order, and sends only when all pass.
 */
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models;
using EvlaNia.Models.SocketModel;
using EvlaNia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EvlaNia.ViewModels
{
    public class ComboViewModel : Caliburn.Micro.Screen
    {
        Window view;

        /// <summary>
        /// Set false at the start of LoadData and true only when ComboList ends up non-empty.
        /// </summary>
        bool _hasCombo = false;
        public bool HasCombo
        {
            get => _hasCombo;
            set
            {
                _hasCombo = value;
                NotifyOfPropertyChange(() => HasCombo);
            }
        }

        ObservableCollection<ComboTempModel> _comboList = new ObservableCollection<ComboTempModel>();
        public ObservableCollection<ComboTempModel> ComboList
        {
            get => _comboList;
            set
            {
                _comboList = value;
                NotifyOfPropertyChange(() => ComboList);
            }
        }

        /// <summary>
        /// The sender is the ComboTempModel of the clicked row. Each failed check shows a message
        /// and returns without sending. Nothing here waits for or handles a reply.
        /// </summary>
        public async void BuyCombo(object sender)
        {
            // Amount that must remain after paying. With a balance of 60,000 and a price of
            // 55,000, 5,000 would remain, so the purchase is refused and the message asks for
            // 65,000.
            int extraMinBalance = 10000;

            var currentModel = sender as ComboTempModel;
            if (currentModel.HasCategory)
            {
                // -1 is the "nothing chosen" value that LoadData sets.
                if (currentModel.SelectedProductId < 0)
                {
                    await MessageDialog.ShowAsync("Hãy chọn sản phẩm kèm");
                    return;
                }

                // Stock is read from StaticData.Products rather than from the row's own
                // ProductList entry.
                var productModel = StaticData.Products.FirstOrDefault(x => x.Id == currentModel.SelectedProductId);
                if (productModel == null || productModel.Stock <= 0)
                {
                    await MessageDialog.ShowAsync("Sản phẩm kèm đã chọn đã hết hàng, hãy chọn sản phẩm khác");
                    // The reload rebuilds ProductList from products that still have stock and
                    // resets the selection to -1.
                    LoadData(true);
                    return;
                }
            }

            // The bounds are the dates LoadData resolved. A night combo viewed outside its window
            // keeps default dates, so Now is past EndTime and the purchase is refused.
            if (DateTime2.Now < currentModel.BeginTime || DateTime2.Now > currentModel.EndTime)
            {
                await MessageDialog.ShowAsync("Chưa đến thời gian mở combo");
                return;
            }

            // LoadData also stops early in this case, leaving every row unbuyable.
            if (StaticData.CurrentCombo != null)
            {
                await MessageDialog.ShowAsync("Bạn đang sử dụng combo, không thể mua!");
                return;
            }

            var result = await MessageDialog.ShowAsync("Xác nhận mua combo?", MessageDialogButtonType.YesNo);
            if (!result) return;

            // The combo is looked up again because StaticData may have changed since the row was
            // built.
            var combo = StaticData.Combos.FirstOrDefault(x => x.Id == currentModel.Id);
            if (combo == null)
            {
                await MessageDialog.ShowAsync("Combo đã chọn không còn bán, hãy chọn combo khác");
                LoadData(true);
                return;
            }
            // Uses the numeric price from StaticData, not the formatted ComboPrice text.
            if (combo.Price > StaticData.User?.AccountBalance)
            {
                await MessageDialog.ShowAsync("Không đủ tiền trong tài khoản!");
                return;
            }
            var balance = StaticData.User?.AccountBalance - combo.Price;
            if (balance < extraMinBalance)
            {
                await MessageDialog.ShowAsync($"Tài khoản còn lại sau khi mua phải trên 10,000đ !{Environment.NewLine}" +
                    $"Bạn cần tối thiểu {combo.Price + extraMinBalance:N0}đ trong tài khoản để mua.");
                return;
            }

            // The connection is checked only after the user has confirmed.
            if (!StaticData.Connection.Open)
            {
                await MessageDialog.ShowAsync("Không kết nối được với máy chủ, hãy thử lại!", MessageDialogButtonType.Ok);
                return;
            }

            // -1 is sent as the product id when the combo has no side-product category.
            var clientMsg = new SocketClientMessage()
            {
                Type = SocketClientMessageType.Combo,
                ComboId = currentModel.Id,
                ComboProductId = currentModel.HasCategory ? currentModel.SelectedProductId : -1,
                Username = StaticData.User.Username,
            };
            SocketService.SendMessage(clientMsg);
        }

        public ComboViewModel()
        {

        }

        /// <summary>
        /// A full reload runs on every attach, so the list always starts from the current
        /// StaticData.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            this.view = view as Window;
            base.OnViewAttached(view, context);

            LoadData(true);
        }

        /// <summary>
        /// In merge mode (reloadAll false), existing row objects and their selections survive.
        /// Combos no longer in StaticData are not removed and stay disabled from the first pass.
        /// </summary>
        public void LoadData(bool reloadAll = false)
        {
            HasCombo = false;

            // This pass marks everything unavailable, so any row not refreshed below stays
            // unbuyable. The EndsWith check stops the suffix from being appended twice on repeated
            // loads.
            foreach (var tempCombo in ComboList)
            {
                tempCombo.CanBuyCombo = false;
                foreach (var tempProduct in tempCombo.ProductList)
                {
                    if (!tempProduct.Name.EndsWith(" (hết hàng)")) tempProduct.Name += " (hết hàng)";
                    tempProduct.Stock = 0;
                }
            }

            // With a combo in use, the disabled list is kept and HasCombo stays false.
            if (StaticData.CurrentCombo != null) return;

            var combos = StaticData.Combos.ToList();

            var newComboList = new List<ComboTempModel>();

            foreach (var combo in combos)
            {
                var tempCombo = new ComboTempModel();

                tempCombo.Id = combo.Id;
                tempCombo.ComboName = combo.Name;
                // BeginTime and EndTime are TimeSpans, and the escaped colon is printed literally.
                // For example, 22:00 and 06:00 give "22:00 - 06:00".
                tempCombo.ComboTime = string.Format("{0:hh\\:mm} - {1:hh\\:mm}", combo.BeginTime, combo.EndTime);
                tempCombo.ComboDescription = combo.Description;
                tempCombo.ComboPrice = string.Format("{0:N0}đ", combo.Price);
                // A same-day window is placed on today's date. For example, 08:00–12:00 becomes
                // today 08:00 to today 12:00.
                if (combo.EndTime >= combo.BeginTime)
                {
                    tempCombo.BeginTime = DateTime2.StartOfDay().AddMinutes(combo.BeginTime.TotalMinutes);
                    tempCombo.EndTime = DateTime2.StartOfDay().AddMinutes(combo.EndTime.TotalMinutes);
                }
                //combo night
                else
                {
                    //after combo begin
                    if (DateTime2.Now.TimeOfDay > combo.BeginTime)
                    {
                        tempCombo.BeginTime = DateTime2.Now.Date.AddMinutes(combo.BeginTime.TotalMinutes);
                        tempCombo.EndTime = DateTime2.Now.AddDays(1).Date.AddMinutes(combo.EndTime.TotalMinutes);
                    }
                    else
                    //before end
                    {
                        // At 02:00 the same combo runs from yesterday 22:00 to today 06:00. At
                        // 12:00 neither branch applies and the dates stay default.
                        if (DateTime2.Now.TimeOfDay < combo.EndTime)
                        {
                            tempCombo.BeginTime = DateTime2.Now.Subtract(TimeSpan.FromDays(1)).Date.AddMinutes(combo.BeginTime.TotalMinutes);
                            tempCombo.EndTime = DateTime2.Now.Date.AddMinutes(combo.EndTime.TotalMinutes);
                        }
                    }
                }

                // -1 means the combo has no side-product category.
                if (combo.ProductCategoryId != -1)
                {
                    // Only enabled products in the category are considered, and only those with
                    // Stock above zero are added, as clones.
                    var products = StaticData.Products.Where(x => x.CategoryId == combo.ProductCategoryId && x.IsEnabled).ToList();
                    // Remove products that out of stock
                    tempCombo.ProductList.Clear();
                    products.ForEach(x =>
                    {
                        if (x.Stock > 0) tempCombo.ProductList.Add(x.Clone());
                    });
                    // A fresh model has no selection. In merge mode CopyFrom keeps an earlier
                    // choice.
                    tempCombo.SelectedProductId = -1;
                    tempCombo.HasCategory = true;
                }
                else tempCombo.HasCategory = false;

                // Every rebuilt combo is enabled whether or not its window is open. The time check
                // happens only in BuyCombo.
                tempCombo.CanBuyCombo = true;

                newComboList.Add(tempCombo);
            }

            //update
            if (reloadAll)
            {
                ComboList.Clear();
                //add new
                newComboList.ForEach(ComboList.Add);
            }
            else
            {
                // A row matched by Id is updated in place, and new Ids are appended.
                foreach (var tempCombo in newComboList)
                {
                    var newCombo = ComboList.FirstOrDefault(x => x.Id == tempCombo.Id);
                    if (newCombo != null)
                    {
                        newCombo.CopyFrom(tempCombo);
                    }
                    else
                    {
                        ComboList.Add(tempCombo);
                    }
                }

            }

            HasCombo = ComboList.Count > 0;
        }

        /// <summary>
        /// Bindable state for one combo row. The defaults show until LoadData fills the row.
        /// </summary>
        public class ComboTempModel : Caliburn.Micro.PropertyChangedBase
        {
            int _id;
            public int Id
            {
                get => _id;
                set
                {
                    _id = value;
                    NotifyOfPropertyChange(() => Id);
                }
            }

            DateTime _beginTime;
            public DateTime BeginTime
            {
                get => _beginTime;
                set
                {
                    _beginTime = value;
                    NotifyOfPropertyChange(() => BeginTime);
                }
            }

            DateTime _endTime;
            public DateTime EndTime
            {
                get => _endTime;
                set
                {
                    _endTime = value;
                    NotifyOfPropertyChange(() => EndTime);
                }
            }

            string _comboName = "COMBO ĐÊM";
            public string ComboName
            {
                get => _comboName;
                set
                {
                    _comboName = value;
                    NotifyOfPropertyChange(() => ComboName);
                }
            }

            string _comboTime = "00:00 - 23:59";
            public string ComboTime
            {
                get => _comboTime;
                set
                {
                    _comboTime = value;
                    NotifyOfPropertyChange(() => ComboTime);
                }
            }
            string _comboDescription = "";
            public string ComboDescription
            {
                get => _comboDescription;
                set
                {
                    _comboDescription = value;
                    NotifyOfPropertyChange(() => ComboDescription);
                }
            }
            string _comboPrice = "0đ";
            public string ComboPrice
            {
                get => _comboPrice;
                set
                {
                    _comboPrice = value;
                    NotifyOfPropertyChange(() => ComboPrice);
                }
            }
            /// <summary>
            /// Products missing from the new data are not removed in merge mode and keep the
            /// out-of-stock suffix and zero stock that LoadData gave them.
            /// </summary>
            ObservableCollection<ServiceModel> _productList = new ObservableCollection<ServiceModel>();
            public ObservableCollection<ServiceModel> ProductList
            {
                get => _productList;
                set
                {
                    _productList = value;
                    NotifyOfPropertyChange(() => ProductList);
                }
            }
            /// <summary>
            /// -1 means no side product has been chosen.
            /// </summary>
            int _selectedProductId = -1;
            public int SelectedProductId
            {
                get => _selectedProductId;
                set
                {
                    _selectedProductId = value;
                    NotifyOfPropertyChange(() => SelectedProductId);
                }
            }
            bool _canBuyCombo = false;
            public bool CanBuyCombo
            {
                get => _canBuyCombo;
                set
                {
                    _canBuyCombo = value;
                    NotifyOfPropertyChange(() => CanBuyCombo);
                }
            }

            bool _hasCategory = false;
            public bool HasCategory
            {
                get => _hasCategory;
                set
                {
                    _hasCategory = value;
                    NotifyOfPropertyChange(() => HasCategory);
                }
            }

            /// <summary>
            /// Merges a freshly built row into this one. Scalar values are overwritten, products
            /// are updated or added by Id, and the existing selection is kept.
            /// </summary>
            public void CopyFrom(ComboTempModel model)
            {
                this.Id = model.Id;
                this.BeginTime = model.BeginTime;
                this.EndTime = model.EndTime;
                this.ComboName = model.ComboName;
                this.ComboTime = model.ComboTime;
                this.ComboDescription = model.ComboDescription;
                this.ComboPrice = model.ComboPrice;

                var newProducts = model.ProductList.ToList();
                foreach (var newProduct in newProducts)
                {
                    var currentProduct = ProductList.FirstOrDefault(x => x.Id == newProduct.Id);
                    if (currentProduct != null)
                        currentProduct.CopyFrom(newProduct.Clone());
                    else
                        ProductList.Add(newProduct.Clone());
                }
                //try prevent select id not availble
                this.SelectedProductId = (this.SelectedProductId == -1) ? model.SelectedProductId : this.SelectedProductId;

                this.CanBuyCombo = model.CanBuyCombo;
                this.HasCategory = model.HasCategory;
            }
        }
    }
}
