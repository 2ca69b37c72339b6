/*
 * Fetches one customer order by its id and shows a success or failure image and text, depending on
 * whether the order is paid; the back button leads to the home page.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessPage : ContentPage
    {
        int CustOrdID;

        ApiService service = new ApiService();
        public SuccessPage(int _CusOrdID)
        {
            InitializeComponent();

            CustOrdID = _CusOrdID;
            // Not awaited, so the constructor returns first and the labels fill in once the fetch
            // completes.
            LoadPaymentResult();
            
        }

        async void LoadPaymentResult()
        
        {
            ResponseObj<OrderDetailsModel> responseObj = await service.GetCustomerOrderByCustomerOrderId(CustOrdID);
            // On a failed request nothing changes, and the page keeps its XAML defaults.
            if(responseObj.isSuccess == true)
            {
                if(responseObj.Data.CustomerOrderDetails.isPaid == true)
                {
                    imgSuccess.Source = "success.png";
                    lblResult.Text = "Payment Successful";
                }
                else
                {
                    imgSuccess.Source = "error.png";
                    lblOps.Text = "Oops!";
                    lblResult.Text = "Payment failed please try again";
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Pushes a new home page rather than popping; returning true suppresses the default
            // back navigation.
            Navigation.PushAsync(new HomePage());

            return true;
        }
    }
}
