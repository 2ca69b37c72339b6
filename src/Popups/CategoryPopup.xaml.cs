using MiviFen.Models.Entities;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviFen.Popups
{
    /// <summary>
    /// Lists the package categories as cards. A tap closes every popup and sends the chosen
    /// CategoryId as MessagingCenter &lt;CategoryPopup, int&gt; with the message name "".
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public CategoryPopup(List<Category> categoryList)
        {
            InitializeComponent();
            // The caller may pass null when the categories have not loaded yet: no cards then.
            foreach (var item in categoryList ?? new List<Category>())
            {
                var label = new Label
                {
                    Text = item.CategoryName,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#25B18A"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                var frame = new Frame { Content = label, Padding = 5, StyleId = item.CategoryId.ToString() };

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    await Navigation.PopAllPopupAsync();
                    MessagingCenter.Send(this, "", item.CategoryId);
                };
                frame.GestureRecognizers.Add(tapGestureRecognizer);
                ItemsListStack.Children.Add(frame);
            }
        }
    }
}
