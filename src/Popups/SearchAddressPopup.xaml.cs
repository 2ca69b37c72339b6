using System;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.SearchModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    /// <summary>
    /// A Google Places search. The chosen suggestion is resolved with Places.GetPlace and sent as
    /// MessagingCenter &lt;SearchAddressPopup, CustomerAddress&gt; with the message name "",
    /// carrying Lat, Long and Address.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchAddressPopup : PopupPage
    {
        private readonly ApiService service = new ApiService();

        public SearchAddressPopup()
        {
            InitializeComponent();

            search_bar.Focus();
            search_bar.ApiKey = service.apikey;
            search_bar.Type = PlaceType.All;
            // Restricts autocomplete suggestions to addresses in India.
            search_bar.Components = new Components("country:in");
            search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
            search_bar.TextChanged += Search_Bar_TextChanged;
            search_bar.MinimumSearchText = 2;

            results_list.ItemSelected += Results_List_ItemSelected;
        }

        private void Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {
            results_list.ItemsSource = result.AutoCompletePlaces;
            spinner.IsRunning = false;
            spinner.IsVisible = false;
            results_list.IsVisible = result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0;
        }

        private void Search_Bar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The spinner runs until PlacesRetrieved answers, which happens only from
            // MinimumSearchText characters on.
            bool searching = !string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length >= search_bar.MinimumSearchText;
            results_list.IsVisible = false;
            spinner.IsVisible = searching;
            spinner.IsRunning = searching;
        }

        private async void Results_List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below re-enters this handler with null.
            if (e.SelectedItem == null) return;

            var item = (AutoCompletePrediction)e.SelectedItem;
            results_list.SelectedItem = null;

            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);

            Place place = await Places.GetPlace(item.Place_ID, service.apikey);
            if (place == null)
            {
                // On a failed lookup the customer stays on the search.
                await Navigation.RemovePopupPageAsync(loader);
                return;
            }
            // Closes every popup, this one and the loader included, before sending the address.
            await Navigation.PopAllPopupAsync();
            CustomerAddress address = new CustomerAddress();
            address.Lat = place.Latitude.ToString();
            address.Long = place.Longitude.ToString();
            address.Address = place.FormattedAddress;
            MessagingCenter.Send(this, "", address);
        }

        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
