/*
 * Shows one vendor's menu and lets the user change how many of each item sit in a cart saved
 * through App.SQLiteDb. The constructor fills the header from the vendor and starts loadData,
 * which copies saved cart quantities onto the menu items. The plus and minus taps read the saved
 * cart, then insert, update or delete the matching row. They mirror its quantity onto the
 * in-memory list through UpdateItems and rebind the list view. Other handlers open the cart page
 * or item details, or go back, with a Loader popup shown around the slower steps.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Vendor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendorPage : ContentPage
    {
        VendorRegistration vendor = new VendorRegistration();
        List<Item> itemsList = new List<Item>();
        List<Item> cartList = new List<Item>();


        public VendorPage(VendorRegistration obj)
        {
            vendor = obj;
            itemsList = obj.Items;
            // cartList and itemsList become the same list object, so a quantity set through either
            // is seen in both, and in the vendor's Items.
            cartList = itemsList;
            // Must run before the lines below, which use the named controls it creates.
            InitializeComponent();
            lblVendorName.Text = vendor.VendorName;
            imgVendor.Source = vendor.imagePath;
            lblAddress.Text = vendor.Address;
            // Not awaited, so the page can show before the saved quantities are applied.
            loadData();
        }

        private async void loadData()
        {
            var CList = await App.SQLiteDb.GetItemsListAsync();
            // Copies saved cart quantities onto the menu items with the same ItemId (the others show
            // 0), so the page reopens showing what is already in the cart.
            cartList.ForEach(c => c.Quantity = 0);
            if (CList.Count > 0)
            {
                foreach (var item in CList)
                {
                    UpdateItems(item);
                }
            }
            BindListView();
        }

        /// <summary>
        /// Sets the quantity on every in-memory item whose ItemId matches; items with no match keep
        /// their current quantity.
        /// </summary>
        private void UpdateItems(Item item)
        {
            cartList.Where(x => x.ItemId == item.ItemId).ToList()
                    .ForEach(c =>
                    {
                        c.Quantity = item.Quantity;
                    });
        }

        private void BindListView()
        {
            // Clearing the source first makes the list view read the items again even though the
            // list object itself is unchanged, so new quantities appear.
            itemsListView.ItemsSource = "";
            itemsListView.ItemsSource = cartList;
        }

      

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {

            // Opens the cart only when the saved cart has at least one row; otherwise an alert is
            // shown instead.
            if ((await App.SQLiteDb.GetItemsListAsync()).Count > 0)
            {
                Loader loader = new Loader();
                await Navigation.PushPopupAsync(loader, true);
                await Navigation.PushAsync(new MyCartPage());
                await Navigation.RemovePopupPageAsync(loader, true);
            }
            else
            {
                await DisplayAlert("Elneto", "Your Cart is Empty", "Ok");
            }
        }


        private async void TapAdd(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader, true);
            try
            {
                var item = (Frame)sender;
                // The tapped Frame's ClassId carries the item's ItemId as text.
                var itemid = Convert.ToInt32(item.ClassId);
                var CList = await App.SQLiteDb.GetItemsListAsync();


                Item ItemObj = itemsList.Where(x => x.ItemId == itemid).FirstOrDefault();
                Item cartItem = CList.Where(x => x.ItemId == itemid).FirstOrDefault();

                if (cartItem != null)
                {
                    cartItem.Quantity += 1;
                    // Total price is the new quantity times the menu price, e.g. a row at quantity
                    // 2 with price 50 becomes quantity 3 and total 150.
                    cartItem.Tprice = cartItem.Quantity * ItemObj.price;
                    await App.SQLiteDb.UpdateItemAsync(cartItem);
                    UpdateItems(cartItem);
                }
                else
                {
                    // A first add stores the menu item itself with quantity 1 and a total equal to
                    // its price.
                    ItemObj.Quantity = 1;
                    ItemObj.Tprice = ItemObj.price;
                    await App.SQLiteDb.AddItemAsync(ItemObj);
                    UpdateItems(ItemObj);

                }
                BindListView();

            }
            catch (Exception ex)
            {

            }
            // Reached both after success and after a caught exception, so the loader popup is
            // removed either way.
            await Navigation.RemovePopupPageAsync(loader, true);
        }


        private async void TapMinus(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader, true);
            try
            {
                var item = (Frame)sender;
                var itemid = Convert.ToInt32(item.ClassId);
                var CList = await App.SQLiteDb.GetItemsListAsync();

                Item cartItem = CList.Where(x => x.ItemId == itemid).FirstOrDefault();

                // An item with no row in the saved cart is left unchanged.
                if (cartItem != null)
                {
                    cartItem.Quantity -= 1;
                    if (cartItem.Quantity > 0)
                    {
                        cartItem.Tprice = cartItem.Quantity * cartItem.price;
                        await App.SQLiteDb.UpdateItemAsync(cartItem);
                        UpdateItems(cartItem);
                    }
                    else
                    {
                        // Going from 1 to 0 deletes the row; UpdateItems still runs so the menu
                        // item shows 0.
                        await App.SQLiteDb.DeleteItemAsync(cartItem);
                        UpdateItems(cartItem);
                    }
                    BindListView();
                }
            }
            catch (Exception ex)
            {

            }
            await Navigation.RemovePopupPageAsync(loader, true);
        }

        private async void itemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Item selectedItem = (Item)e.SelectedItem;
            await Navigation.PushAsync(new ItemDetails(selectedItem));
        }

        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader, true);
            var x = (StackLayout)sender;
            var id = Convert.ToInt32(x.ClassId);
            // FirstOrDefault yields null when no menu item has this id, and that null is passed on
            // to ItemDetails.
            var item = itemsList.Where(c => c.ItemId == id).FirstOrDefault();
            await Navigation.PushAsync(new ItemDetails(item));
            await Navigation.RemovePopupPageAsync(loader, true);
        }
    }
}
