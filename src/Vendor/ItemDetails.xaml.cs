/*
 * Displays one item's details on a page by copying the image, price, description and name from the
 * passed item into named XAML controls when the page is built. Tapping the tap gesture pops this
 * page off the navigation stack.
 */
using MiviFen.Models.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace MiviFen.Vendor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetails : ContentPage
    {
        public ItemDetails(Item item)
        {
            // Must run before the assignments below, since it creates the named controls they
            // write to.
            InitializeComponent();
            imgItem.Source = item.ImageUrl;
            // Both price labels are set from the same value.
            ProductPrice.Text = item.price.ToString();
            OldPrice.Text = item.price.ToString();
            lblDiscription.Text = item.ItemDescription;
            lblItemName.Text = item.ItemName;
        }
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Returns to whichever page pushed this one.
            Navigation.PopAsync();
        }
        private void Button_Clicked(object sender, System.EventArgs e)
        {

        }

        public class Product
        {
            public string ProductPrice { get; set; }
            public string OldPrice { get; set; }
            public string VatLabel { get; set; }
            public string ProductDiscription { get; set; }
            public string ShipFrom { get; set; }
            public string ShipImage { get; set; }
            public string EstimateText { get; set; }
            public string ShippingPrice { get; set; }
            public string ReturnPolicy { get; set; }
            public List<string> ProductImages { get; set; }
        }
    }
}
