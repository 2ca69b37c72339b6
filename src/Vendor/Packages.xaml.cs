/*
 * Builds, in code, a page that shows two subscription-offer cards stacked one under the other. The
 * constructor loads the XAML first and then fills the layout named mainstk, which the XAML must
 * declare. Each card comes from its own builder method. Both builders return the same structure: a
 * green rounded frame holding a title, a pay/get line, and a row with the discount figure and a
 * Subscribe button. All amounts are fixed text, so nothing on the page is computed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Vendor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Packages : ContentPage
    {
        public Packages()
        {
            // This call loads the XAML and assigns named elements such as mainstk, so it must run
            // before LoadContent. If the order were swapped, mainstk would still be null and
            // adding children would throw.
            InitializeComponent();
            // Runs only once per page instance, so the cards are added exactly once and are never
            // rebuilt.
            LoadContent();
        }

        /// <summary>
        /// Adds the cards in call order, which is also their top-to-bottom order on screen. Each
        /// builder returns a new view tree, so no element is shared between the two cards.
        /// </summary>
        void LoadContent()
        {
            mainstk.Children.Add(AddPackage1());
            mainstk.Children.Add(AddPackage2());

        }


        /// <summary>
        /// Builds the monthly card as one nested object initializer and returns it as a View, so
        /// the caller needs no knowledge of its inner layout.
        /// </summary>
        private View AddPackage1()
        {
            // The frame provides the rounded green background. Its StackLayout stacks the title,
            // the description and a horizontal row vertically.
            return new Frame()
            {
                CornerRadius = 8,
                BackgroundColor=Color.ForestGreen,
                Content = new StackLayout()
                {
                    Children =
                    {
                        new Label()
                        {
                            Text = "Monthly Package",
                            TextColor=Color.White,
                            FontSize=20,
                            FontAttributes=FontAttributes.Bold,
                            HorizontalOptions=LayoutOptions.Center,
                            VerticalOptions=LayoutOptions.Center
                        },
                        new Label()
                        {
                            Text = "Pay Rs 2100 and get 3000 in your wallet ",
                            TextColor=Color.LightGray,
                            FontSize=12,
                            FontAttributes=FontAttributes.Bold,
                            VerticalOptions=LayoutOptions.Center
                        },
                        new StackLayout()
                        {
                            Orientation=StackOrientation.Horizontal,
                            Children={
                                new Label()
                                {
                                    // The discount is literal text rather than derived from the
                                    // amounts above: 3000 credited minus 2100 paid gives 900.
                                    // Changing either amount means editing this string by hand. In
                                    // this row the label sits at Start, while the button's
                                    // EndAndExpand takes the remaining width and pushes it to the
                                    // right edge, with a 10-unit right margin.
                                    Text = "900 Off*",
                                    TextColor=Color.Yellow,
                                    FontSize=30,
                                    FontAttributes=FontAttributes.Bold,
                                    HorizontalOptions=LayoutOptions.Start,
                                    VerticalOptions=LayoutOptions.Center
                                },
                                new Button()
                                {
                                    Text="Subscribe >>",
                                    BackgroundColor=Color.Transparent,
                                    Margin=new Thickness(0,0,10,0),
                                    CornerRadius=8,
                                    TextColor=Color.White,
                                    BorderColor=Color.White,
                                    BorderWidth=1,
                                    HorizontalOptions=LayoutOptions.EndAndExpand,
                                    VerticalOptions=LayoutOptions.Center,
                                    HeightRequest=35

                                }
                            }
                        }
                    }
                }

            };
        }

        /// <summary>
        /// Same structure and styling as AddPackage1; only the title, amounts and discount text
        /// differ. A change to one card's layout must be repeated here to keep the two cards
        /// matching.
        /// </summary>
        private View AddPackage2()
        {
            return new Frame()
            {
                CornerRadius = 8,
                BackgroundColor=Color.ForestGreen,
                Content = new StackLayout()
                {
                    Children =
                    {
                        new Label()
                        {
                            Text = "Quaterly Package",
                            TextColor=Color.White,
                            FontSize=20,
                            FontAttributes=FontAttributes.Bold,
                            HorizontalOptions=LayoutOptions.Center,
                            VerticalOptions=LayoutOptions.Center
                        },
                        new Label()
                        {
                            Text = "Pay Rs 3500 and get 5000 in your wallet ",
                            TextColor=Color.LightGray,
                            FontSize=12,
                            FontAttributes=FontAttributes.Bold,
                            VerticalOptions=LayoutOptions.Center
                        },
                        new StackLayout()
                        {
                            Orientation=StackOrientation.Horizontal,
                            Children={
                                new Label()
                                {
                                    // This figure is also hand-written to match the line above:
                                    // 5000 credited minus 3500 paid gives 1500.
                                    Text = "1500 Off*",
                                    TextColor=Color.Yellow,
                                    FontSize=30,
                                    FontAttributes=FontAttributes.Bold,
                                    HorizontalOptions=LayoutOptions.Start,
                                    VerticalOptions=LayoutOptions.Center
                                },
                                new Button()
                                {
                                    Text="Subscribe >>",
                                    BackgroundColor=Color.Transparent,
                                    Margin=new Thickness(0,0,10,0),
                                    CornerRadius=8,
                                    TextColor=Color.White,
                                    BorderColor=Color.White,
                                    BorderWidth=1,
                                    HorizontalOptions=LayoutOptions.EndAndExpand,
                                    VerticalOptions=LayoutOptions.Center,
                                    HeightRequest=35

                                }
                            }
                        }
                    }
                }

            };
        }


    }
}
