/*
 * Fetches the signed-in customer's coupon logs and shows each one as a tappable card in MainStack.
 * The constructor starts GetAllMyNotifications, which shows a loader popup and reads the customer
 * from the "UserData" application property. It then asks the service for that customer's logs and,
 * on success, stores them and has LoadContent build one frame per entry. Failures show an alert,
 * and a crash report is pushed only when the internet check passes. The loader is removed on every
 * path that reaches the end.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiviFen.Models;
using MiviFen.Models.Entities;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class NotificationPage : ContentPage {

		ApiService service = new ApiService();

		List<CouponLogs> Notificationlist = new List<CouponLogs>();


		public NotificationPage () {
			InitializeComponent ();

			// Not awaited, so the constructor returns while the loader and the fetch are still
			// running.
			GetAllMyNotifications();
        }

		private async Task<bool> GetAllMyNotifications () {
			var loader = new Popups.Loader();
			await Navigation.PushPopupAsync(loader);
			try {
				// Throws if "UserData" was never stored, and the catch below then handles it.
				var _UserData = Application.Current.Properties["UserData"].ToString();
				Customer user = JsonConvert.DeserializeObject<Customer>(_UserData);
				
				var res = await service.GetCouponLogsByCustomerId(user.CustomerId);
				if (res.isSuccess) 
				{
					Notificationlist = res.Data;

					LoadContent();
				}
				else {
					await DisplayAlert("Alert !", res.Message, "Ok");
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
			// Reached after success, an error response or a handled exception alike.
			await Navigation.RemovePopupPageAsync(loader);
			return true;
		}

		private void LoadContent () {

			// Appends to MainStack without clearing it first.
			foreach (var item in Notificationlist)
			{
				MainStack.Children.Add(GetNotificationFrame(item));
			}
			
		}

		private View GetNotificationFrame (CouponLogs notification) {
			Label lbltitle = new Label {
				Text = notification.Title,
				FontAttributes = FontAttributes.Bold,
				FontSize = 18,
				TextColor = Color.FromHex("#4BC25A")
			};

			Label lblmessage = new Label {
				Text = notification.Message,
				FontSize = 12,
				MaxLines = 1
			};
			StackLayout stkcontiner = new StackLayout {
				Children =
				{
					lbltitle,
					lblmessage
				}
			};
			var tgr = new TapGestureRecognizer();
			tgr.Tapped += (s, e) => {

				// Tapping shows the full message, because the card's label is cut to one line.
				DisplayAlert(notification.Title,notification.Message, "ok");

			};

			Frame notificationFrame = new Frame {
				Padding = 10,
				CornerRadius = 10,
				Content = stkcontiner,
				GestureRecognizers = {
					tgr
				}
			};

			return notificationFrame;
		}

		void stkMyOrder_Tapped (System.Object sender, System.EventArgs e) {

		}

		void stkHome_Tapped (System.Object sender, System.EventArgs e) {
			// Pushes a new HomePage onto the stack rather than popping back.
			Navigation.PushAsync(new HomePage());
		}

		void stkProfile_Tapped (System.Object sender, System.EventArgs e) {

		}
	}
}
