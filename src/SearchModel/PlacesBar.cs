using Xamarin.Forms;

namespace MiviFen.SearchModel
{
    public delegate void PlacesRetrievedEventHandler(object sender, AutoCompleteResult result);

    /// <summary>
    /// A SearchBar that asks Place Autocomplete on each text change of at least
    /// MinimumSearchText characters and raises PlacesRetrieved with the suggestions.
    /// </summary>
    public class PlacesBar : SearchBar
    {
        public string ApiKey { get; set; }
        public PlaceType Type { get; set; }
        public Components Components { get; set; }
        public int MinimumSearchText { get; set; }

        public event PlacesRetrievedEventHandler PlacesRetrieved;

        public PlacesBar()
        {
            TextChanged += OnTextChanged;
        }

        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (string.IsNullOrEmpty(text) || text.Length < MinimumSearchText)
            {
                return;
            }
            var result = await Places.GetPlaces(text, ApiKey, Type, Components);
            // An answer for text that has since changed is dropped; the newer request answers.
            if (text == Text)
            {
                PlacesRetrieved?.Invoke(this, result);
            }
        }
    }
}
