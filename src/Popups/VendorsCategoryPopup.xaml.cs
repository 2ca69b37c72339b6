/*
 * Shows a popup that lists business types as tappable labels. Tapping one closes all open popups
 * and sends that entry's BusinessTypeId through MessagingCenter. The constructor stores the given
 * list, builds the XAML, then fills ItemsListStack from the list. If a tap fails, the user sees a
 * connectivity alert when offline; when online, the error goes to the crash reporter and its
 * message is shown.
 */
using MiviFen.Models;
using MiviFen.Models.Entities;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendorsCategoryPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Used only in the tap handler's error path, for the connectivity check and the crash
        /// report.
        /// </summary>
        ApiService service = new ApiService();
        List<Lookup_BuisnessTypes> vendorcategoryList=new List<Lookup_BuisnessTypes>();
        public VendorsCategoryPopup(List<Lookup_BuisnessTypes> _vendorcategoryList)
        {
            vendorcategoryList = _vendorcategoryList;
            // Must run before Loadcontent, which adds rows to ItemsListStack, an element defined
            // in the XAML.
            InitializeComponent();
            Loadcontent();
        }

        private  void Loadcontent()
        {

            // Clearing first stops a repeat call from duplicating rows.
            ItemsListStack.Children.Clear();
            foreach (var item in vendorcategoryList)
            {

                var label = new Label
                {
                    Text = item.BusinessType,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#25B18A"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                var leftStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                leftStackLayout.Children.Add(label);

                // StyleId holds the entry's id as text, so an id of 7 becomes "7".
                var frame = new Frame { Content = leftStackLayout, Padding = 5, StyleId = item.BusinessTypeId.ToString() };

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped +=  async(s, e) =>
                {
                    try
                    {
                        // Popups close before the message goes out, so if closing throws, nothing
                        // is sent.
                        await Navigation.PopAllPopupAsync();
                        MessagingCenter.Send(this, "", item.BusinessTypeId);
                    }
                    catch (Exception ex)
                    {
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



                };

                frame.GestureRecognizers.Add(tapGestureRecognizer);
                ItemsListStack.Children.Add(frame);
            }
        }

    }
}
