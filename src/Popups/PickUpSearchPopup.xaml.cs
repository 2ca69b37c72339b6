/*
 * Shows a popup where the user picks a pickup address, either by typing into an autocomplete place
 * search or by tapping one of the customer's recent addresses. The constructor wires the search
 * bar and results list events and builds a tappable frame for each recent address. Typing shows a
 * spinner and hides the recents until PlacesRetrieved fills the results list. Picking a prediction
 * fetches the place details while a Loader popup is shown. Both paths close every open popup and
 * then broadcast the chosen CustomerAddress through MessagingCenter with this page as sender, so
 * subscribers get the result only after the popup stack is gone.
 */
using System;
using MiviFen.SearchModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MiviFen.Models.Entities;
using System.Collections.Generic;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickUpSearchPopup : PopupPage
    {
        // Define a GooglePlacesApiKey variable for Build
        // Get Your API Key From
        // https://developers.google.com/places/web-service/get-api-key
        string GooglePlacesApiKey = "YOUR_GOOGLE_PLACES_API_KEY";

        private List<string> sampleAddresses = new List<string> { "Address 1 ", "Address 2", "Address 3 ", "Address 4", "Address 5 " };
        CustomerAddressModel addressModel = new CustomerAddressModel();
        public PickUpSearchPopup(CustomerAddressModel _addressModel)
        {
            InitializeComponent();

            search_bar.Focus();

            // Initialize Search Control Control
            search_bar.ApiKey = GooglePlacesApiKey;
            search_bar.Type = PlaceType.All;
            // Predictions are limited by the country component filter given here.
            search_bar.Components = new Components("country:in");
            search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
            search_bar.TextChanged += Search_Bar_TextChanged;

            search_bar.MinimumSearchText = 2;
            results_list.ItemSelected += Results_List_ItemSelected;

            addressModel = _addressModel;
            // Recent must not be null, because its Count is read without a check. An empty list
            // leaves RecentPlaceList with no children.
            List<CustomerAddress> recents = addressModel.Recent;

            // load recents address
            if (recents.Count > 0)
            {
                foreach (CustomerAddress addres in recents)
                {
                    // StyleId holds the address id as text, tying each frame to its
                    // CustomerAddress.
                    Frame frame = new Frame
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        StyleId = addres.CustomerAddressId.ToString()
                    };

                    StackLayout stack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    stack.Children.Add(new Image
                    {
                        Source = "apartment.png",
                        Margin = 10
                    });

                    stack.Children.Add(new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = addres.Address,
                        MaxLines = 3,
                        LineBreakMode = LineBreakMode.TailTruncation
                    });

                    frame.Content = stack;
                    var tap = new TapGestureRecognizer();
                    // The lambda captures the foreach variable, and each iteration has its own
                    // copy of it, so every frame passes its own address to LoadNewPlace.
                    tap.Tapped += (s, e) => LoadNewPlace(addres);

                    frame.GestureRecognizers.Add(tap);

                    RecentPlaceList.Children.Add(frame);
                }
            }
        }

        private void Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {
            // ItemsSource is assigned even when the result is null or empty. The list is made
            // visible only when there is at least one prediction; otherwise it stays hidden, as
            // TextChanged left it.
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
            // Non-empty text hides the results and recents and shows the spinner until
            // PlacesRetrieved arrives. Cleared text brings back the recents and the results list
            // and stops the spinner.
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
            // Setting SelectedItem to null below raises ItemSelected again with a null item, and
            // this return ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            Loader loader = new Loader();
            await this.Navigation.PushPopupAsync(loader, true);

            var prediction = (AutoCompletePrediction)e.SelectedItem;

            results_list.SelectedItem = null;

            // Retrieve more information about the selected place.
            var place = await Places.GetPlace(prediction.Place_ID, GooglePlacesApiKey, null);

            // When the details lookup yields null, only the loader is removed, so the search popup
            // stays open and the user can choose another prediction.
            if (place == null)
            {
                await this.Navigation.RemovePopupPageAsync(loader, true);
                return;
            }

            await this.Navigation.RemovePopupPageAsync(loader, true);
            // PopAllPopupAsync also closes this page, and the address is sent only after that.
            await this.Navigation.PopAllPopupAsync(true);

            CustomerAddress newAddress = new CustomerAddress();
            // Coordinates are stored as strings using the default ToString, which formats them
            // with the current culture.
            newAddress.Lat = place.Latitude.ToString();
            newAddress.Long = place.Longitude.ToString();
            newAddress.Address = place.FormattedAddress;

            MessagingCenter.Send(this, "", newAddress);
        }

        private async void LoadNewPlace(CustomerAddress _addres)
        {
            Loader loader = new Loader();
            await this.Navigation.PushPopupAsync(loader, true);

            await this.Navigation.RemovePopupPageAsync(loader, true);
            await this.Navigation.PopAllPopupAsync(true);

            MessagingCenter.Send(this, "", _addres);
        }

        /// <summary>
        /// Back closes every popup without sending any address.
        /// </summary>
        private async void BtnBack_Clicked(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PopAllPopupAsync(true);
        }
    }
}
