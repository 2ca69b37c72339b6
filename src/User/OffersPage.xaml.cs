/*
 * Loads marketing offers into OfferlistStack after setting the navigation bar to white with black
 * text. The constructor starts the async void OfferList, which shows a loader and calls the
 * service. It binds the data when there is at least one item and otherwise shows an alert.
 * Exceptions lead to an internet check and, when online, a crash report. The loader is removed at
 * the end.
 */
using System;
using System.Collections.Generic;
using MiviFen.Models;
using MiviFen.Models.Entities;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class OffersPage : ContentPage {

		ApiService service = new ApiService();


		public OffersPage () {
			(Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.White;
			(Application.Current.MainPage as NavigationPage).BarTextColor = Color.Black;
			InitializeComponent ();
			OfferList();
		}

		private async void OfferList () {
			var loader = new Popups.Loader();
			await Navigation.PushPopupAsync(loader);
			try {
				var response = await service.AllMarketingInfo();
				if (response.isSuccess) {
					// An empty list leaves the layout unbound and shows an informational alert
					// instead.
					if(response.Data.Count>0)
					{
						BindableLayout.SetItemsSource(OfferlistStack, response.Data);
					}
					else
					{
						await DisplayAlert("Elneto","Currently there is no offer available", "OK");
					}
                }
				else {
					await DisplayAlert("Alert !", response.Message, "Ok");
				}
			}
			catch (Exception ex) {
				if (!service.InternetStatus())
				{
					await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
				}
				else
				{
					await service.PushCrashReport(ex);
					await DisplayAlert("Alert !", ex.Message, "Ok");
				}
			}
			await Navigation.RemovePopupPageAsync(loader);
		}

		void ImageButton_Clicked (System.Object sender, System.EventArgs e) {
			// The back button pops this page off the navigation stack.
			Navigation.PopAsync();
		}
	}
}
