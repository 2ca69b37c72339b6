/*
 * Code-behind for a Xamarin.Forms page that keeps a single CustomerAddress as page state and gives
 * it fixed starting coordinates when the page is created.
 */
using MiviFen.Models.Entities;
using System;
using Xamarin.Essentials;
using MiviFen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Vendor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDeliveryAddressPage : ContentPage
    {

        /// <summary>
        /// Created with the page and kept for its lifetime, so each new page instance starts with
        /// its own address.
        /// </summary>
        CustomerAddress deliveryAddress = new CustomerAddress();

        public ProductDeliveryAddressPage()
        {
            InitializeComponent();
            // Latitude and longitude are stored as strings, so any code that reads them as numbers
            // must parse them.
            deliveryAddress.Lat = "17.385044";
            deliveryAddress.Long = "78.486671";
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void AddressEntry_Focused(object sender, FocusEventArgs e)
        {

        }

        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {

        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {

        }
    }
}
