/*
 * Shows the tracking page for one customer order. The constructor stores the order id and starts
 * GetOrderStatus, which shows a loader popup and fetches the order through ApiService; on success
 * it stores the order details and the assigned hero, then calls LoadContent. LoadContent fills the
 * labels, sets the progress grids from the status id, draws the star row and binds the cart items.
 * The call button later reads the hero stored by the fetch.
 */
using System;
using System.Collections.Generic;
using MiviFen.Models;
using MiviFen.Models.Entities;
using MiviFen.Popups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MiviFen.User
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTracking : ContentPage
    {
        ApiService service = new ApiService();
        OrderDriver _orderDriver;
        CustomerOrderDetailsModel CustomerOrderDetails;
        DeliveryHeroRegistration _deliveryHero;
        int orderId = 0;


        public OrderTracking(int id)
        {
            InitializeComponent();
            this.orderId = id;
            // GetOrderStatus is async void and not awaited, so the constructor returns while the
            // fetch is still running, and the page first appears with its XAML defaults.
            GetOrderStatus();


        }
        async void GetOrderStatus()
        {
            var loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                ResponseObj<OrderDetailsModel> res = await service.GetCustomerOrderByCustomerOrderId(orderId);
                if (res.isSuccess)
                {
                    OrderDetailsModel orderDetails = res.Data;
                    CustomerOrderDetails = orderDetails.CustomerOrderDetails;
                    _deliveryHero = orderDetails.Hero;
                    LoadContent();
                }
                else
                {
                    await DisplayAlert("Alert!", res.Message, "Ok");
                }
            }
            catch (Exception ex)
            {
                // Failures are split by connectivity: with no connection only a message is shown,
                // otherwise the exception is sent as a crash report before its message is
                // displayed.
                if (!service.InternetStatus())
                    await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                else
                {
                    await service.PushCrashReport(ex);
                    await DisplayAlert("Alert !", ex.Message, "Ok");
                }
            }

            // Reached after both the success path and the handled-error paths, and only once any
            // awaited alert has been dismissed.
            await Navigation.RemovePopupPageAsync(loader);
        }





        void LoadContent()
        {
            // Driver details and the delivery fee are filled only when a hero is assigned;
            // otherwise DriverFrame keeps its XAML visibility.
            if (_deliveryHero != null)
            {
                DriverFrame.IsVisible = true;
                lblDriverName.Text = _deliveryHero.HeroName;
                lblMobileNo.Text = _deliveryHero.MobileNo;
                lblPlateNo.Text = "Plate No : " + _deliveryHero.PlateNo;
                // The photo path is appended to the service's image base URL, and the resulting
                // string converts implicitly to an ImageSource.
                imgDriver.Source = service.imgUrl + _deliveryHero.Photo;
                lblDeliveryFee.Text = "Rs : " + CustomerOrderDetails.Price.ToString();
            }
            lblOrderId.Text = "Order# " + CustomerOrderDetails.CustomerOrderNo;
            lblNotes.Text = CustomerOrderDetails.DeliveryNotes;
            lblFromAddress.Text = CustomerOrderDetails.PickUpAddress;
            lblToAddress.Text = CustomerOrderDetails.DeliveryAddress;
            if (CustomerOrderDetails.DeliveryNotes != null && CustomerOrderDetails.DeliveryNotes != "")
            {
                NotesStack.IsVisible = true;
            }
            // Statuses 3 and 4 leave the four step grids as defined in XAML, and 5 to 8 each show
            // one more step. For example, 7 shows the accept, on-the-way and pick-up grids but
            // hides delivered. Any other id changes nothing.
            if (CustomerOrderDetails.OrderStatusId != 3 && CustomerOrderDetails.OrderStatusId != 4)
            {
                if (CustomerOrderDetails.OrderStatusId == 5)
                {
                    DriverAcceptGrid.IsVisible = true;
                    OnTheWayGrid.IsVisible = false;
                    PickUpGrid.IsVisible = false;
                    DeliveredGrid.IsVisible = false;
                }
                else if (CustomerOrderDetails.OrderStatusId == 6)
                {
                    DriverAcceptGrid.IsVisible = true;
                    OnTheWayGrid.IsVisible = true;
                    PickUpGrid.IsVisible = false;
                    DeliveredGrid.IsVisible = false;
                }
                else if (CustomerOrderDetails.OrderStatusId == 7)
                {
                    DriverAcceptGrid.IsVisible = true;
                    OnTheWayGrid.IsVisible = true;
                    PickUpGrid.IsVisible = true;
                    DeliveredGrid.IsVisible = false;
                }
                else if (CustomerOrderDetails.OrderStatusId == 8)
                {
                    DriverAcceptGrid.IsVisible = true;
                    OnTheWayGrid.IsVisible = true;
                    PickUpGrid.IsVisible = true;
                    DeliveredGrid.IsVisible = true;
                }
            }

            int noOfStars = 5;
            int assigned = 3;
            // With assigned fixed at 3, i = 0, 1, 2 add star1.png and i = 3, 4 add star0.png,
            // giving three filled stars out of five.
            for (int i = 0; i < noOfStars; i++)
            {
                if (assigned > i)
                {
                    StarStack.Children.Add(new Image() { Source = "star1.png" });
                }
                else
                {
                    StarStack.Children.Add(new Image() { Source = "star0.png" });
                }
            }
            // CartItems holds JSON text, and the literal string "null" is how a serialized null
            // appears, so both forms hide the item list.
            if (CustomerOrderDetails.CartItems != null && CustomerOrderDetails.CartItems != "null")
            {
                Itemsstack.IsVisible = true;
                List<Item> result = JsonConvert.DeserializeObject<List<Item>>(CustomerOrderDetails.CartItems);
                BindableLayout.SetItemsSource(ItemsList, result);
            }
            else
            {
                Itemsstack.IsVisible = false;
            }
        }

        private async void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new HomePage());
        }

        private void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Dials the assigned hero's mobile number by opening a tel: URI with the platform's
            // handler.
            Device.OpenUri(new Uri("tel:" + _deliveryHero.MobileNo));
        }
    }
}
