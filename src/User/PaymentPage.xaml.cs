/*
 * Shows an order's payment screen, where the customer can apply or cancel a coupon, switch use of
 * the wallet balance on or off, and then pay online or choose another place to pay. The
 * constructor takes the order, reads the stored customer from app properties and seeds MinValue
 * and MaxValue, which SetValues renders as the price label. The coupon and wallet handlers call
 * ApiService with the order id, then swap button and panel visibility so the coupon and wallet
 * panels are not both open after a successful change. Each handler that calls the server shows a
 * Loader popup first and removes it after its try/catch.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Newtonsoft.Json;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        CustomerOrderDetailsModel customerOrder;
        Customer customer;
        string modeofPay = "Paytm";
        /// <summary>
        /// Lower and upper bounds of the shown price. A coupon discount lowers both by the same
        /// amount, and cancelling the coupon restores both from the order.
        /// </summary>
        double MinValue;
        double MaxValue;
        ApiService service = new ApiService();
        public PaymentPage(CustomerOrderDetailsModel _customerOrder)
        {
            InitializeComponent();
            btnPayNow.Text = "Pay Now Online ₹ " + _customerOrder.MinPrice.ToString();
            // A "UserData" entry must already be saved in application properties, or this indexer
            // throws before the page is built.
            string js = App.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(js);
            customerOrder = _customerOrder;
            // Prices are kept as whole numbers. The cancel branch of the coupon handler repeats
            // this exact conversion to restore them.
            MinValue = Convert.ToInt32(customerOrder.MinPrice);
            MaxValue = Convert.ToInt32(customerOrder.MaxPrice);
            SetValues();
        }
        private void SetValues()
        {
            // For example, 500 and 500 give "Rs 500", while 400 and 600 give "Rs 400 - 600".
            if (MinValue==MaxValue)
            {
                lblPrice.Text ="Rs " +MinValue.ToString();
            }
            else
            {
                lblPrice.Text ="Rs "+MinValue.ToString()+" - "+MaxValue.ToString();
            }
        }
        private async void Applybtn_Clicked(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                Button button = (Button)sender;
                // The button's caption selects the operation. "Apply" takes the apply branch, and
                // any other caption takes the cancel branch. The same caption is sent to the
                // server as the action.
                string Action = button.Text;
                string code = txtCoupon.Text;
                // A null or empty code never reaches the server, and the status message keeps
                // whatever colour it last had.
                if (code != null && code != "")
                {
                    ResponseObj<Coupon> couponResponse = await service.ApplyAndCancelCoupon(customerOrder.CustomerOrderId, code, Action);
                    if (couponResponse.isSuccess)
                    {
                        if (Action=="Apply")
                        {
                            Applybtn.IsVisible = false;
                            Cancelbtn.IsVisible = true;
                            txtCoupon.IsEnabled = false;
                            // For example, a 400–600 range with a discount of 50 becomes 350–550.
                            // Hiding the wallet panel and pay-now button afterwards stops the
                            // wallet from being combined with a coupon.
                            MinValue -= couponResponse.Data.Discount;
                            MaxValue -= couponResponse.Data.Discount;
                            CouponStatus.Text = "Rs " + couponResponse.Data.Discount.ToString() + " Coupon Applied Successfully!";
                            CouponStatus.TextColor = Color.Green;
                            SetValues();
                            stkWallet.IsVisible = false;
                            btnPayNow.IsVisible = false;
                        }
                        else
                        {
                            Applybtn.IsVisible = true;
                            Cancelbtn.IsVisible = false;
                            txtCoupon.IsEnabled = true;
                            txtCoupon.Text = "";
                            // The values are reset from the order rather than by adding the
                            // discount back, so repeated apply and cancel cycles cannot drift.
                            MinValue = Convert.ToInt32(customerOrder.MinPrice);
                            MaxValue = Convert.ToInt32(customerOrder.MaxPrice);
                            CouponStatus.TextColor = Color.Green;
                            CouponStatus.Text = " Coupon Cancelled";
                            SetValues();
                            stkWallet.IsVisible = true;
                            btnPayNow.IsVisible = true;
                        }
                       
                    }
                    else
                    {
                        CouponStatus.Text = couponResponse.Message;
                        CouponStatus.TextColor = Color.Red;
                    }

                }
                else
                {
                    CouponStatus.Text = "Please Enter Coupon Code";
                }
            }
            catch (Exception ex)
            {
                // A failure while offline only gets a connectivity message. Otherwise the
                // exception is sent to the crash report service before its message is shown.
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert!", "Please check internet connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert!", ex.Message, "OK");
                }
            }
            // This runs after success and after a caught exception alike, so the loader is
            // dismissed in both cases.
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void BtnPayMode_Clicked(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                Button button = (Button)sender;
                // The StyleId, not the caption, says where payment happens. "Direct" opens the
                // gateway page without a status update, and any other value is sent to the server
                // as the payment location.
                string PaymentAt = button.StyleId;
                string MOP;
                if (PaymentAt == "Direct")
                {
                    MOP = "Online";
                    await Navigation.PushAsync(new PaymentGateway(customerOrder.CustomerOrderId));
                }
                else
                {
                    MOP = string.Empty;
                    int status = 3; //pay at counter
                    // Status 3 is sent with an empty mode of payment. On success the server's
                    // message is shown and the home page is pushed.
                    ResponseObj<CustomerOrder> response = await service.CustomerUpdateStatus(customerOrder.CustomerOrderId, status, PaymentAt, MOP);
                    if (response.isSuccess)
                    {
                        if (status == 3)
                        {
                            if (PaymentAt == "Direct")
                            {
                                await Navigation.PushAsync(new PaymentGateway(customerOrder.CustomerOrderId));
                            }
                            else
                            {
                                await DisplayAlert("Elneto", response.Message, "Ok");
                                await Navigation.PushAsync(new HomePage());
                            }
                        }
                        else
                        {
                            await Navigation.PushAsync(new HomePage());
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert !", response.Message, "Ok");
                    }
                }

            }
            catch (Exception ex)
            {
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert!", "Please check internet connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert!", ex.Message, "OK");
                }
            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Nothing happens unless the user confirms. The home page is then pushed on top of the
            // stack rather than popping back to it.
            if (await DisplayAlert("Cancel!", "Are you Sure?", "Yes", "No"))
            {
                Loader loader = new Loader();
                await Navigation.PushPopupAsync(loader);
                await Navigation.PushAsync(new HomePage());
                await Navigation.RemovePopupPageAsync(loader);
            }
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the page can only be left through
        /// the cancel confirmation or a payment path.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                ImageButton image = (ImageButton)sender;
                bool IsDeduct;
                // The "check" image is shown while the wallet is in use, so tapping it asks the
                // server to stop deducting. Tapping the other image asks the server to deduct.
                if (image.StyleId == "check")
                {
                    IsDeduct = false;
                }
                else
                {
                    IsDeduct = true;
                }
                ResponseObj<Customer> response = await service.IsWalletUse(customerOrder.CustomerOrderId, IsDeduct);
                if (response.isSuccess)
                {
                    // On success the images swap, and the coupon panel and pay-now button follow.
                    // They are visible when the wallet is off and hidden when it is on.
                    if (image.StyleId == "check")
                    {
                        imgcheck.IsVisible = false;
                        imguncheck.IsVisible = true;
                        walletStatus.Text = response.Message;
                        walletStatus.TextColor = Color.Green;
                        stkCoupon.IsVisible = true;
                        btnPayNow.IsVisible = true;
                    }
                    else
                    {
                        imgcheck.IsVisible = true;
                        imguncheck.IsVisible = false;
                        walletStatus.TextColor = Color.Green;
                        walletStatus.Text = response.Message;
                        stkCoupon.IsVisible = false;
                        btnPayNow.IsVisible = false;
                    }

                }
                else
                {
                    // On failure the coupon panel and pay-now button are shown again, so the
                    // customer can still pay without the wallet.
                    walletStatus.Text = response.Message;
                    walletStatus.TextColor = Color.Red;
                    stkCoupon.IsVisible = true;
                    btnPayNow.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                if (!service.InternetStatus())
                {
                    await DisplayAlert("Alert!", "Please check internet connectivity", "Ok");
                }
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert!", ex.Message, "OK");
                }
            }
            await Navigation.RemovePopupPageAsync(loader);
        }

        /// <summary>
        /// Hands the payment request to whatever subscribes to the "PayNow" message, and nothing
        /// here waits for a result. For example, a coupon-adjusted minimum of 350 is sent as 35000.
        /// </summary>
        private void btnOnline_Clicked(object sender, EventArgs e)
        {
            // The amount is the order's price after any coupon, in paise as Razorpay takes it.
            MessagingCenter.Send<RazorPayload>(new RazorPayload() { amount = Convert.ToInt32(MinValue * 100), receipt = GenerateRefNo(), currency = "INR" }, "PayNow");
        }

        /// <summary>
        /// Builds a receipt reference of six random capital letters followed by a six-digit number.
        /// Random.Next excludes its upper bound, so the number runs from 100000 to 999998. An
        /// example result is "QWERTY123456".
        /// </summary>
        public string GenerateRefNo()
        {
            Random random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int length = 6;
            string s = "";
            for (int i = 0; i < length; i++)
            {
                var index = random.Next(0, 26);
                s += chars.ElementAt(index);
            }
            int number = random.Next(100000, 999999);
            return string.Format("{0}{1}", s, number);
        }
    }
}
