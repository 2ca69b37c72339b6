/*
 * Shows a full-page web view with the payment page for one customer order, and opens the success
 * page once the view navigates to a URL containing that order's payment path.
 */
#pragma warning disable 1591

namespace MiviFen.User {
    using System;
    using MiviFen.Models;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PaymentGateway : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Set on the first matching navigation so that later redirects to the same URL don't push
        /// a second success page.
        /// </summary>
        bool done = false;
        ApiService service = new ApiService();
        string paytmurl = ApiService.PaymentBase + "Home/CreatePayment/";
        int CustOrdID;

        public PaymentGateway(int _CustOrderID)
        {
            try
            {
                InitializeComponent();
                CustOrdID = _CustOrderID;
                // Example: order 42 loads PaymentBase + "Home/CreatePayment/42".
                var cookieWebView = new Custom.CookieWebView() { Source = paytmurl + CustOrdID.ToString() };
                Content = cookieWebView;

                cookieWebView.Navigating += async (s, e) => {
                    if (e.Url.Contains("/Payment/" + CustOrdID.ToString()) && !done)
                    {
                        done = true;
                        await Navigation.PushAsync(new SuccessPage(CustOrdID));
                    }
                };
            }
            catch (Exception ex)
            {
                // A setup failure is sent as a crash report before the alert is shown.
                service.PushCrashReport(ex);
                DisplayAlert("Alert !", ex.Message, "Ok");
            }
        }
    }
}
#pragma warning restore 1591
