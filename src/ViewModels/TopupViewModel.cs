/*
 * Lets the guest enter or pick a top-up amount, rounds it down to whole thousands, and after
 * confirmation sends one Topup message to the server and resets the amount to zero.
 */
using System;

using Caliburn.Micro;

using EvlaNia.Services;
using EvlaNia.Data;
using EvlaNia.Models.SocketModel;

namespace EvlaNia.ViewModels
{
    class TopupViewModel : Screen
    {
        private decimal _topupAmount;
        public object TopupAmount
        {
            get { return _topupAmount; }
            set
            {
                decimal amount;
                // Strips commas and truncates to thousands, e.g. "25,500" becomes 25,000; text
                // that does not parse leaves the previous amount in place.
                _topupAmount = decimal.TryParse((value as string).Replace(",", ""), out amount) ? Math.Truncate(amount / 1000) * 1000 : _topupAmount;
                NotifyOfPropertyChange(() => TopupAmount);
            }
        }

        public void SetAmount(string amount)
        {
            TopupAmount = amount;
        }

        /// <summary>
        /// Caliburn.Micro guard for Topup: enabled only for a positive whole number of thousands,
        /// e.g. "12,000" passes and "12,500" does not.
        /// </summary>
        public bool CanTopup(string topupAmount)
        {
            decimal amount;
            return decimal.TryParse(topupAmount.Replace(",", ""), out amount) && amount > 0 && amount % 1000 == 0;
        }

        public async void Topup(string topupAmount)
        {
            var alertMsg = "Xác nhận nạp " + topupAmount + "đ ?";

            var result = await MessageDialog.ShowAsync(alertMsg, MessageDialogButtonType.YesNo);
            if (!result)
                return;

            // The minimum is checked on the stored rounded amount, after the guest has already
            // confirmed.
            if (_topupAmount < 20000)
            {
                await MessageDialog.ShowAsync("Số tiền nạp tối thiểu 20,000đ", MessageDialogButtonType.OK);
                return;
            }

            if (!StaticData.Connection.Open)
            {
                await MessageDialog.ShowAsync("Không kết nối được với máy chủ, hãy thử lại!", MessageDialogButtonType.OK);
            }
            else
            {
                var clientMsg = new SocketClientMessage
                {
                    Type = SocketClientMessageType.Topup,
                    TopupAmount = _topupAmount,
                };
                SocketService.SendMessage(clientMsg);

                SetAmount("0");
            }
        }
    }
}
