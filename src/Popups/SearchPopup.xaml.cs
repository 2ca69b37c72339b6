/*
 * Lets the user pick an address inside a popup, either by tapping one of the customer's recent
 * addresses or by typing into a places autocomplete search bar and choosing a prediction. The
 * constructor sets up the search bar and builds one tappable frame per recent address. The text
 * and retrieval handlers switch the view between the recent list, a spinner and the prediction
 * list. Both selection paths close every open popup, then broadcast the chosen CustomerAddress
 * through MessagingCenter with this page as sender, so a subscriber elsewhere receives the result.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using MiviFen.Models;
using MiviFen.SearchModel;
using MiviFen.Models.Entities;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPopup : PopupPage
    {



        string GooglePlacesApiKey = "";

        List<string> sampleAddresses = new List<string>() { "Address 1 ", "Address 2", "Address 3 ", "Address 4", "Address 5 " };
        CustomerAddressModel addressModel = new CustomerAddressModel();

        private readonly ApiService service = new ApiService();
        public SearchPopup(CustomerAddressModel _addressModel)
        {

            InitializeComponent();

            // The key read from ApiService is kept in a field because the item-selected handler
            // reuses it for the place-details lookup.
            GooglePlacesApiKey = service.apikey;
            search_bar.Focus();
            search_bar.ApiKey = GooglePlacesApiKey;
            search_bar.Type = PlaceType.All;
            // Restricts autocomplete predictions to a single country component.
            search_bar.Components = new Components("country:in");
            search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
            search_bar.TextChanged += Search_Bar_TextChanged;
            // Predictions are requested only once at least two characters are typed.
            search_bar.MinimumSearchText = 2;


            results_list.ItemSelected += Results_List_ItemSelected;
            addressModel = _addressModel;

            // Recent is read without a null check, so the passed model must carry a list; an empty
            // list yields no frames.
            List<CustomerAddress> listrec = addressModel.Recent;
            if (listrec.Count > 0)
            {
                foreach (var addres in listrec)
                {
                    var frame = new Frame
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        StyleId = addres.CustomerAddressId.ToString(),
                    };

                    var stacklayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                            VerticalOptions =LayoutOptions.FillAndExpand,

                        Children
                    = {

                           new Image  {Source ="apartment.png", Margin = new Thickness(10) },

                       new Label {

                               Text = addres.Address,
                               HorizontalOptions=LayoutOptions.CenterAndExpand,
                               MaxLines=3,LineBreakMode=LineBreakMode.WordWrap }

                        }
                    };
                    frame.Content = stacklayout;
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // Each handler captures its own loop variable, so tapping the third frame
                    // sends the third recent address. The loader is pushed and removed right away,
                    // with no work in between.
                    tapGestureRecognizer.Tapped += async (s, e) =>
                    {

                        Loader loader = new Loader();
                        await Navigation.PushPopupAsync(loader);
                        
                        // The loader goes before PopAllPopupAsync, which would close it too.
                        await Navigation.RemovePopupPageAsync(loader);
                        await Navigation.PopAllPopupAsync();
                        // Sends the stored recent address unchanged, with the same sender type and
                        // message as the search path, so one subscriber covers both.
                        MessagingCenter.Send(this, "", addres);



                    };
                    frame.GestureRecognizers.Add(tapGestureRecognizer);

                    RecentPlaceList.Children.Add(frame);
                }
            }
        }

        private void Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {
            // Assigned even when the prediction list is null or empty; the list is made visible
            // only when it has at least one entry.
            results_list.ItemsSource = result.AutoCompletePlaces;
            spinner.IsRunning = false;
            spinner.IsVisible = false;
            if (result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0)
            {
                results_list.IsVisible = true;
            }
        }

        private void Search_Bar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing hides the recents and the old results and shows the spinner until
            // PlacesRetrieved stops it; clearing the text brings the recent addresses back.
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                results_list.IsVisible = false;
                spinner.IsVisible = true;
                spinner.IsRunning = true;
                RecentPlaceStack.IsVisible = false;

            }

            else
            {
                results_list.IsVisible = true;
                spinner.IsRunning = false;
                spinner.IsVisible = false;
                RecentPlaceStack.IsVisible = true;
            }
        }

        private async void Results_List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection also fires when SelectedItem is cleared below; it returns before
            // pushing a loader that nothing would remove.
            if (e.SelectedItem == null) return;

            Loader loader = new Loader();
            
            await Navigation.PushPopupAsync(loader);
            

          
            var item = (AutoCompletePrediction)e.SelectedItem;

            // Clearing the selection lets the same prediction be chosen again, and re-enters this
            // handler with a null item.
            results_list.SelectedItem = null;


            // Fetches full place details for the prediction's id, which carry the coordinates and
            // the formatted address.
            Place place = await Places.GetPlace(item.Place_ID, GooglePlacesApiKey, null);

            if (place != null)
            {
                // Removes the loader, then closes every popup, this page included, before
                // broadcasting the address.
                await Navigation.RemovePopupPageAsync(loader);
                await Navigation.PopAllPopupAsync();
            }
            else
            {
                // Without details only the loader is removed, leaving this popup open so the user
                // can pick again.
                await Navigation.RemovePopupPageAsync(loader);
                return;
            }
            // The new address has only latitude, longitude and text set; its id keeps the default
            // value.
            CustomerAddress address = new CustomerAddress();
            address.Lat = place.Latitude.ToString();
            address.Long = place.Longitude.ToString();
            address.Address = place.FormattedAddress;
            MessagingCenter.Send(this, "", address);

        }

        /// <summary>
        /// Closes every popup without sending any address.
        /// </summary>
        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
