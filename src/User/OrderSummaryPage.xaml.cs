/*
 * Builds an order-entry form in code for a given pickup and delivery address, submits it as a new
 * order, and can build a fare-estimate card whose Accept and Reject buttons send a status update.
 * The constructor reads the signed-in customer from application properties and then starts an
 * asynchronous category fetch. LoadContent builds the form only once categories arrive, and builds
 * it again each time a category selection message comes in. CodSwitch_Toggled and
 * Btnconfirm_Clicked find controls by their child positions inside MainStack, so LoadContent's
 * layout order is a contract between them. Fields such as isCOD, base64 and _customerOrder carry
 * state from event handlers to the submit and status-update calls.
 */
using MiviFen.Custom;
using MiviFen.Models.Entities;
using MiviFen.Models;
using MiviFen.Popups;
using Newtonsoft.Json;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSummaryPage : ContentPage
    {
        private const string url = "http://203.0.113.10:9696/api/";

        /// <summary>
        /// Holds the order details returned by a successful CreateOrder call.
        /// BtnCustomerStatus_Clicked reads its CustomerOrderId, so that handler depends on a submit
        /// having succeeded first.
        /// </summary>
        private CustomerOrderDetailsModel _customerOrder;
        /// <summary>
        /// Shared wrapper used for every server call, for the connectivity check that picks which
        /// alert to show, and for sending crash reports from catch blocks.
        /// </summary>
        private ApiService service = new ApiService();
        private Category category;
        /// <summary>
        /// Stays null until GetCategoryList succeeds. It is passed to CategoryPopup and searched
        /// when a selection arrives.
        /// </summary>
        private List<Category> categorylist;
        /// <summary>
        /// Becomes the text of the category label on each rebuild. It starts as a placeholder and
        /// is replaced by the chosen category's name.
        /// </summary>
        private string categoryName = " Select Category";
        private Customer customer;
        CustomerAddress pickup;
        CustomerAddress delivery;
        CustomerOrder customerOrder;
        CustomerOrderModel customerOrderModel;
        int categoryId;
        /// <summary>
        /// Mirrors the COD switch. It is set only in CodSwitch_Toggled and decides whether
        /// Btnconfirm_Clicked requires a COD amount.
        /// </summary>
        bool isCOD;
        /// <summary>
        /// A data URI built from the chosen photo, for example "data:image/jpg;base64,..." for a
        /// file ending in ".JPG". It is null until a photo is chosen and is sent as ProductPic.
        /// </summary>
        string base64;
        /// <summary>
        /// Set as "image/&lt;extension&gt;" by the gallery branch of the image picker.
        /// </summary>
        string mimeType;
        public OrderSummaryPage(CustomerAddress _pickup, CustomerAddress _delivery)
        {
            InitializeComponent();

            // The constructor relies on a "UserData" entry already being stored in
            // Application.Current.Properties as a Customer serialized to JSON. The deserialized
            // CustomerId is later copied into the order.
            var serializeObject = Application.Current.Properties["UserData"].ToString();
            customer = JsonConvert.DeserializeObject<Customer>(serializeObject);
            pickup = _pickup;
            delivery = _delivery;
            // GetCategoryList is async void, so the constructor does not wait for it. The page
            // stays empty, with no submit button, until the fetch completes and LoadContent runs.
            GetCategoryList();

            // Listens for messages sent from any CategoryPopup under the empty message name with
            // an int argument, which is treated as the selected category id.
            MessagingCenter.Subscribe<CategoryPopup, int>(this, "", (sender, item) =>
            {
                categoryId = item;
                // SingleOrDefault returns null when no category has this id, which leaves the
                // label blank. It throws if two categories share the id.
                categoryName = categorylist.SingleOrDefault(obj => obj.CategoryId == item)?.CategoryName;
                // Rebuilding creates fresh controls, so text typed earlier in the notes, price or
                // time controls is discarded on every selection.
                LoadContent();
            });

        }

        /// <summary>
        /// Shows a loader popup while categories load. The catch shows a connectivity alert when
        /// offline; otherwise it reports the exception and shows its message. The loader is removed
        /// on every path because all exceptions are caught before the final line.
        /// </summary>
        private async void GetCategoryList()
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                ResponseObj<List<Category>> response = await service.GetAllCategory();

                if (response.isSuccess)
                {
                    categorylist = response.Data;
                    // The form is first built here, only after the list exists. If the call fails,
                    // only an alert is shown and the form is never built.
                    LoadContent();
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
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
            await Navigation.RemovePopupPageAsync(loader);
        }

        private void LoadContent()
        {
            // Both containers are cleared so that each call replaces the previous form instead of
            // appending a second copy.
            MainStack.Children.Clear();
            footerStk.Children.Clear();

            // Shows the pickup address as Building_Flat_No, a comma and a space, then Address. The
            // small rounded frame is only a coloured marker.
            StackLayout pickupStack = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text ="From address",
                        FontSize=12,
                        Margin=new Thickness(20,0,0,0)
                    },
                    new StackLayout()
                    {
                        Orientation=StackOrientation.Horizontal,
                        Children=
                        {
                            new Frame()
                            {
                                CornerRadius=25,
                                HeightRequest=15,
                                WidthRequest=20,
                                Padding=0,
                                HorizontalOptions=LayoutOptions.Start,
                                BackgroundColor=Color.FromHex("#B7E7BD")
                            },
                            new Label()
                            {
                                Text=pickup.Building_Flat_No  + ", " + pickup.Address,
                                TextColor=Color.FromHex("#4BC25A")
                            }
                        }
                    }
                }
            };

            StackLayout deliveryStack = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text ="To address",
                        FontSize=12,
                        Margin=new Thickness(20,0,0,0)
                    },
                    new StackLayout()
                    {
                        Orientation=StackOrientation.Horizontal,
                        Children=
                        {
                            new Frame()
                            {
                                CornerRadius=25,
                                HeightRequest=15,
                                WidthRequest=20,
                                Padding=0,
                                HorizontalOptions=LayoutOptions.Start,
                                BackgroundColor=Color.FromHex("#B7E7BD")
                            },
                            new Label()
                            {
                                Text=delivery.Building_Flat_No + ", " + delivery.Address,
                                TextColor=Color.FromHex("#4BC25A")
                            }
                        }
                    }
                }
            };

            // Tapping this frame opens CategoryPopup with the current list. The chosen id comes
            // back through the MessagingCenter subscription set up in the constructor, not through
            // this command.
            Frame categoryFrame = new Frame()
            {
                Padding = new Thickness(10,5,10,5),
                BackgroundColor = Color.FromHex("#EDEDEE"),
                CornerRadius = 6,

                Content= new Label()
                {
                    TextColor = Color.FromHex("#4BC25A"),
                    FontSize = 16,
                    Text = categoryName,
                },

                GestureRecognizers={
                    new TapGestureRecognizer()
                    {
                        Command=new Command(async()=> await Navigation.PushPopupAsync(new CategoryPopup(categorylist))),
                    }
                }

            };

            // Built hidden (IsVisible false), so the category chooser is not shown. categoryId
            // therefore stays 0 unless a selection message arrives.
            StackLayout pkcategorystack = new StackLayout
            {
                IsVisible=false,
                Children =
                {
                    new Label()
                    {
                        Text ="Package Category",
                        FontSize=12,
                    },
                    categoryFrame
                }
            };

            StackLayout weightSizestack = new StackLayout()
            {
                Orientation=StackOrientation.Horizontal,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                Spacing=20,
                Children=
                {
                    new StackLayout()
                    {
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Children=
                        {
                            new Label()
                            {
                                Text="Weight",
                                FontSize=12,
                            },
                            new MyEntry()
                            {
                                Keyboard=Keyboard.Numeric
                            }
                        }
                    },

                    new StackLayout()
                    {
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Children=
                        {
                            new Label()
                            {
                                Text="Size",
                                FontSize=12,
                            },
                            new MyEntry()
                            {
                                Keyboard=Keyboard.Numeric
                            }
                        }
                    }
                }
            };

            StackLayout mobileNoStack = new StackLayout()
            {
                Children=
                {
                    new Label()
                    {
                        Text="Mobile No",
                        FontSize=12,
                    },
                    new MyEntry()
                }
            };

            // Position matters: Btnconfirm_Clicked reads Children[1] as a Frame whose Content is
            // the Editor. Wrapping the Editor in anything else would break that cast.
            StackLayout noteStack = new StackLayout()
            {
                Children=
                {
                    new Label()
                    {
                        Text="Notes",
                        FontSize=12,
                    },
                    new Frame()
                    {
                       Padding = 12,
                       BackgroundColor = Color.FromHex("#EDEDEE"),
                       CornerRadius = 5,
                       Content=new Editor()
                       {
                         HeightRequest=100
                       }
                    }

                }
            };

            // The switch starts off. The handler attached below reads state through MainStack
            // indices rather than through sender.
            Switch codSwitch = new Switch()
            {
                IsToggled=false,
                OnColor=Color.FromHex("#4BC25A"),
                VerticalOptions=LayoutOptions.Center
            };
            codSwitch.Toggled += CodSwitch_Toggled;

            // Children must stay in this order: 0 switch, 1 rupee label, 2 price entry, 3 prompt
            // label. The toggle handler and the submit handler index into them. The price entry
            // allows at most 4 characters, so the largest amount it can hold is 9999.
            StackLayout isCODstack = new StackLayout()
            {
                Orientation=StackOrientation.Horizontal,
                Children=
                {
                    codSwitch,

                    new Label()
                    {
                        Text="₹ ",
                        FontSize=18,
                        TextColor=Color.FromHex("#4BC25A"),
                        FontAttributes=FontAttributes.Bold,
                        VerticalOptions=LayoutOptions.Center,
                        IsVisible=false
                    },
                    new Entry()
                    {
                        TextColor=Color.FromHex("#4BC25A"),
                        MaxLength=4,
                        WidthRequest=60,
                        Placeholder="Price",
                        Keyboard=Keyboard.Numeric,
                        IsVisible=false
                    },

                    new Label()
                    {
                        Text="COD to be Collected?",
                        TextColor=Color.FromHex("#4BC25A"),
                        FontAttributes=FontAttributes.Bold,
                        VerticalOptions=LayoutOptions.Center
                    }
                }
            };

            // The picker defaults to the current time of day. On submit, the picked TimeSpan is
            // added to today's date and formatted as the pickup time.
            StackLayout timePickerStk = new StackLayout()
            {
                Orientation=StackOrientation.Horizontal,
                Children=
                {
                    new Label()
                    {
                        Text="Schedule Time :",
                        FontSize=18,
                        TextColor=Color.FromHex("#4BC25A"),
                        FontAttributes=FontAttributes.Bold,
                        VerticalOptions=LayoutOptions.Center
                    },
                    new TimePicker()
                    {
                        VerticalOptions=LayoutOptions.Center,
                        Time = DateTime.Now.TimeOfDay,
                        TextColor=Color.FromHex("#4BC25A"),
                    }
                }
            };

            // Kept in a local variable so that the picker command below can set its Source
            // directly after a photo is chosen.
            Image PhotoImage = new Image();

            StackLayout imgpickerStk = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text="Image",
                        FontSize=12,
                    },
                    new Frame()
                    {
                        Padding = new Thickness(10,20,10,20),
                        BackgroundColor = Color.FromHex("#EDEDEE"),
                        CornerRadius = 5,

                        Content= new StackLayout()
                        {
                            Children=
                            {
                                PhotoImage
                            }
                        },

                        GestureRecognizers={
                            new TapGestureRecognizer()
                            {
                                Command = new Command( async ()=>  {

                                    // Returns the text of the tapped button. "Cancel" or
                                    // dismissing the sheet matches neither branch, so nothing
                                    // changes.
                                    var choice = await DisplayActionSheet( null,"Cancel",null,"Gallery","Camera" );

                                    if (choice == "Camera")
                                    {
                                        // Initialize is awaited before the capability checks below
                                        // are read.
                                        await CrossMedia.Current.Initialize();

                                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                                        {
                                            await DisplayAlert("No Camera ", "No camera available. ", "OK");
                                            return;
                                        }
                                        // TakePhotoAsync returns null when the user cancels, which
                                        // leaves the current image and base64 unchanged.
                                        var photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());

                                        if (photo != null)
                                        {
                                            // FromStream takes a factory, so the image gets its
                                            // own stream from GetStream. The bytes for encoding
                                            // are read from a second stream opened on the next
                                            // line.
                                            PhotoImage.Source = ImageSource.FromStream(() => photo.GetStream());

                                            var stream = photo.GetStream();
                                            var bytes = new byte[stream.Length];
                                            await stream.ReadAsync(bytes, 0, (int)stream.Length);
                                            string photoString = Convert.ToBase64String(bytes);
                                            string photoPath = photo.Path;
                                            // Takes the text after the last '.' and lowercases it.
                                            // For "/x/IMG_1.JPG" this gives "jpg". A path with no
                                            // dot yields the whole path lowercased.
                                            string extension = photoPath.Split('.')[photoPath.Split('.').Length - 1].ToLower();
                                            base64 = "data:image/" + extension + ";base64," + photoString;
                                        }

                                    }
                                    if (choice == "Gallery")
                                    {
                                        await CrossMedia.Current.Initialize();

                                        if (!CrossMedia.Current.IsPickPhotoSupported)
                                        {
                                            await DisplayAlert("Not supported", "Your device does not currently support this functionality", "Ok");
                                            return;
                                        }
                                        // PhotoSize.Medium asks the plugin to return a
                                        // reduced-size image instead of the full-resolution file.
                                        var photo = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                                        {
                                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                                        });

                                        if (photo != null)
                                        {
                                            PhotoImage.Source = ImageSource.FromStream(() => photo.GetStream());
                                            var stream = photo.GetStream();
                                            var bytes = new byte[stream.Length];
                                            await stream.ReadAsync(bytes, 0, (int)stream.Length);

                                            string photoString = Convert.ToBase64String(bytes);
                                            string photoPath = photo.Path;
                                            string extension = photoPath.Split('.')[photoPath.Split('.').Length - 1].ToLower();
                                            base64 = "data:image/" + extension + ";base64," + photoString;
                                            mimeType = string.Format("image/{0}", extension);
                                        }
                                    }
                                })
                            }
                        },
                    }
                }
            };
            StackLayout recorderstk = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text="Voice Note",
                        FontSize=12,
                    },

                    new Frame()
                    {
                       Padding = 6,
                       BackgroundColor = Color.FromHex("#EDEDEE"),
                       CornerRadius = 5,

                       Content=new StackLayout()
                       {
                            Children=
                            {
                                new Frame()
                                {
                                    CornerRadius=25,
                                    HeightRequest=20,
                                    WidthRequest=20,
                                    Padding=0,
                                    HorizontalOptions=LayoutOptions.Start,
                                    BackgroundColor=Color.FromHex("#FF3726")
                                },
                            }
                       }
                    }
                }
            };

            // The order of these children fixes the indices used elsewhere: 3 is notes, 4 is COD
            // and 5 is time. Inserting or reordering entries here breaks CodSwitch_Toggled and
            // Btnconfirm_Clicked.
            StackLayout mainstack = new StackLayout()
            {
                Spacing = 15,
                Children =
                {
                  pickupStack,
                  deliveryStack,
                  pkcategorystack,
                  noteStack,
                  isCODstack,
                  timePickerStk
                }
            };

            // The submit button goes into footerStk, not MainStack, so the submit handler can hide
            // it on its own after submitting.
            Button btnConfirm = new Button()
            {
                Text = "   Submit & Calculate Fare  ",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#4BC25A"),
            };
            btnConfirm.Clicked += Btnconfirm_Clicked;

            MainStack.Children.Add(mainstack);
            footerStk.Children.Add(btnConfirm);

        }

        /// <summary>
        /// Reaches the COD row as MainStack.Children[0].Children[4]. When on, it sets isCOD and
        /// swaps the prompt label for the rupee sign and price entry. When off, it does the
        /// reverse.
        /// </summary>
        private void CodSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if ((((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[0] as Switch).IsToggled)
            {
                isCOD = true;
                (((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[1] as Label).IsVisible = true;
                ((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[2].IsVisible = true;
                ((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[3].IsVisible = false;
            }
            else
            {
                isCOD = false;
                (((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[1] as Label).IsVisible = false;
                ((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[2].IsVisible = false;
                ((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[3].IsVisible = true;
            }
        }


        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a CustomerOrder from the addresses and the form, wraps it with the customer and
        /// both points in a CustomerOrderModel, and sends it with CreateOrder. On success it opens
        /// PaymentPage with the returned details.
        /// </summary>
        private async void Btnconfirm_Clicked(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            await Navigation.PushPopupAsync(loader);
            try
            {
                customerOrder = new CustomerOrder();
                customerOrder.FromNumber = pickup.Mobile;
                customerOrder.ToNumber = delivery.Mobile;
                customerOrder.LandMark = delivery.LandMark;
                // Index 3 is the notes block. Its Editor's Text is null if nothing was typed.
                customerOrder.OrderDetailText = ((((MainStack.Children[0] as StackLayout).Children[3] as StackLayout).Children[1] as Frame).Content as Editor).Text;

                if (isCOD)
                {
                    string price = ((((MainStack.Children[0] as StackLayout).Children[4] as StackLayout).Children[2] as Entry)).Text;
                    if (price != null && price != string.Empty)
                    {
                        customerOrder.CODAmount = Convert.ToDouble(price);
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Please enter COD Amount", "Ok");
                        // This early return skips the cleanup at the end of the method, so the
                        // loader is removed here first.
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                }

                customerOrder.isCOD = isCOD;
                customerOrder.CategoryId = categoryId;
                customerOrder.CustomerId = customer.CustomerId;
                // Null when no photo was chosen.
                customerOrder.ProductPic = this.base64;

                // The picked time is applied to today's date. For example, a picked 14:05 is
                // formatted below with "hh:mm tt" as "02:05 PM", using 12-hour time with an AM/PM
                // marker.
                DateTime newDateTime = DateTime.Today.Add((((MainStack.Children[0] as StackLayout).Children[5] as StackLayout).Children[1] as TimePicker).Time);

                customerOrder.PickupTime = newDateTime.ToString("hh:mm tt");

                customerOrderModel = new CustomerOrderModel();
                customerOrderModel.Customer = customer;
                customerOrderModel.PickupPoint = pickup;
                customerOrderModel.DeliveryPoint = delivery;
                customerOrderModel.CustomerOrder = customerOrder;

                ResponseObj<CustomerOrderDetailsModel> response = await service.CreateOrder(customerOrderModel);

                if (response.isSuccess)
                {
                    // Stored so that BtnCustomerStatus_Clicked can later send a status update for
                    // this order id.
                    _customerOrder = response.Data;

                    await Navigation.PushAsync(new PaymentPage(_customerOrder));
                }
                else
                {
                    // A failed response is checked against connectivity. Offline gives a
                    // connectivity alert and returns early. Otherwise the server message is shown
                    // and HomePage is pushed.
                    if (!service.InternetStatus())
                    {
                        await DisplayAlert("Alert !", "Please Check Internet Connectivity", "Ok");
                        await Navigation.RemovePopupPageAsync(loader);
                        return;
                    }
                    else
                    {
                        await DisplayAlert("MiviFen!", response.Message, "Ok");
                        await Navigation.PushAsync(new HomePage());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions follow the same split: offline shows a connectivity alert, anything
                // else is reported and its message shown. Execution then continues to the cleanup
                // below.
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
            // Reached after success, a server-side failure or an exception, but not after the
            // early returns for a missing COD amount or for no connectivity. In each of these
            // cases the submit button is hidden.
            await Navigation.RemovePopupPageAsync(loader);

            footerStk.IsVisible = false;
            // Scrolls to a y offset equal to the scroll view's own height, which moves the view
            // towards the bottom of the content.
            await scroll.ScrollToAsync(0, scroll.Height, true);

        }


        /// <summary>
        /// Builds a card showing the estimated charge range with Reject and Accept buttons. Each
        /// button's StyleId holds the status code, 4 for Reject and 3 for Accept, which
        /// BtnCustomerStatus_Clicked converts to an int.
        /// </summary>
        private View EstimationStack(CustomerOrderDetailsModel customerOrder)
        {
            Button btnReject = new Button()
            {
                StyleId="4",
                Text = "Reject",
                BackgroundColor = Color.FromHex("#FF8087"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 12,
                HeightRequest = 40
            };

            Button btnAccept = new Button()
            {
                StyleId="3",
                Text = "Accept",
                BackgroundColor = Color.FromHex("#4BC25A"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 12,
                HeightRequest = 40
            };

            btnReject.Clicked += BtnCustomerStatus_Clicked;
            btnAccept.Clicked += BtnCustomerStatus_Clicked;

            StackLayout stackLayout = new StackLayout()
            {
                Spacing = 20,
                Padding = 20,
                BackgroundColor = Color.FromHex("#EDEDEE"),
                Children =
                {
                    new Label()
                    {
                        Text = "Estimated Delivery Charges",
                        TextColor = Color.FromHex("#4BC25A")
                    },


                    new Label()
                    {
                        Text = "Rs " + Convert.ToInt32(customerOrder.MinPrice) + " - " + Convert.ToInt32(customerOrder.MaxPrice),
                        TextColor = Color.FromHex("#4BC25A"),
                        FontAttributes=FontAttributes.Bold,
                        FontSize=25,
                        HorizontalOptions=LayoutOptions.Center
                    },

                    new StackLayout
                    {
                        Orientation=StackOrientation.Horizontal,
                        Children=
                        {
                            btnReject,
                            btnAccept
                        }
                    },

                }
            };

            return stackLayout;
        }

        /// <summary>
        /// Sends the status from the tapped button's StyleId for _customerOrder's id. If no order
        /// was created, reading _customerOrder throws, and the catch reports the error and alerts.
        /// Both accepted statuses then push HomePage.
        /// </summary>
        private async void BtnCustomerStatus_Clicked(object sender, EventArgs e)
        {
            Loader loader = new Loader();
            try
            {
                await Navigation.PushPopupAsync(loader);

                Button btn = (Button)sender;
                int status = Convert.ToInt32(btn.StyleId);
                ResponseObj<CustomerOrder> response = await service.CustomerUpdateStatus(_customerOrder.CustomerOrderId, status);

                if (response.isSuccess)
                {
                    if (status == 3)
                    {
                        await Navigation.PushAsync(new HomePage());
                    }
                    else
                    {
                        await Navigation.PushAsync(new HomePage());
                    }
                }
                else
                {
                    await DisplayAlert("Alert !", response.Message, "Ok");
                }
                // Runs only when nothing throws; the catch removes the loader otherwise.
                await Navigation.RemovePopupPageAsync(loader);

            }
            catch (Exception ex)
            {
                await service.PushCrashReport(ex);
                await DisplayAlert("Alert !", ex.Message, "Ok");
                await Navigation.RemovePopupPageAsync(loader);
            }

        }


        /// <summary>
        /// Pushes HomePage onto the stack rather than popping back.
        /// </summary>
        private async void BtnReject_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage());
        }
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the pop finishes.
            Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true marks the hardware back press as handled, so only the PopAsync above
            // runs and the default back handling is skipped.
            return true;
        }
    }
}
