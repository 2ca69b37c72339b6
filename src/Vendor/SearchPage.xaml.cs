/*
 * Lets the user search an in-memory list of vendors by name and open a vendor's page. Typing
 * filters the list passed in by the caller and binds the matches to a stack layout. Tapping a
 * result first checks the locally stored cart in SQLite, because the cart may hold items from only
 * one vendor. If the cart holds another vendor's items, the user is asked to clear it before
 * navigating.
 */
using MiviFen.Models.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Vendor
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Set once by the constructor, and the only source searched, so results never change after
        /// the page is created.
        /// </summary>
        List<VendorRegistration> vendorList = new List<VendorRegistration>();
        public SearchPage(List<VendorRegistration> _vendorList)
        {
            vendorList = _vendorList;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtSearch.Focus(); 
            // Results are emptied every time the page appears, so the list starts blank whatever
            // the entry still holds.
            BindableLayout.SetItemsSource(VendorsListStack, new List<VendorRegistration>());
        }

        
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            var frame = (Frame)sender;
            // The tapped frame carries the vendor id as text in its ClassId.
            var vendorid = Convert.ToInt32(frame.ClassId);

            var list = await App.SQLiteDb.GetItemsListAsync();

            if (list.Count > 0)
            {
                // The cart's vendor is read from the first stored item with ItemId above zero, on
                // the rule that every cart item shares one vendor.
                var cartitemvendorId = list.Where(x => x.ItemId > 0).FirstOrDefault().VendorId;

                if (cartitemvendorId == vendorid)
                {
                    var vendor = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                    await Navigation.PushAsync(new VendorPage(vendor));
                }
                else
                {

                    // Answering No keeps the cart and stays on this page.
                    var alert = await DisplayAlert("Alert", "Cart Contains Items From Different Stores , Do you want to clear?", "Yes", "No");
                    if (alert)
                    {
                        // The cart is cleared before navigating, so the vendor page opens with an
                        // empty cart.
                        await App.SQLiteDb.ClearAllAsync();
                        var vendor1 = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                        await Navigation.PushAsync(new VendorPage(vendor1));
                    }
                }
            }
            else
            {
                var vendor = vendorList.Where(x => x.VendorRegistrationId == vendorid).FirstOrDefault();
                await Navigation.PushAsync(new VendorPage(vendor));
            }
        }

        private void BorderlessEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(e.NewTextValue))
                {

                    BindableLayout.SetItemsSource(VendorsListStack, new List<VendorRegistration>());

                }
                else if (e.NewTextValue.Length > 2)
                {
                    var searchstorelist = vendorList.Where(x => x.VendorName.ToLower().Contains(txtSearch.Text.ToLower())).ToList();
                    if (searchstorelist.Count > 0)
                    {
                        BindableLayout.SetItemsSource(VendorsListStack, searchstorelist);
                    }
                    else
                    {
                        BindableLayout.SetItemsSource(VendorsListStack, new List<VendorRegistration>());
                    }
                }
                else
                {
                    BindableLayout.SetItemsSource(VendorsListStack, new List<VendorRegistration>());
                }
            }
            catch (Exception ex)
            {

                // Any exception is shown in full in an alert instead of escaping the event
                // handler.
                DisplayAlert("Error", ex.ToString(), "OK");
            }


        }
    }
}
