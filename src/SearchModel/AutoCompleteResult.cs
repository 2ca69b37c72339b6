using System.Collections.Generic;

namespace MiviFen.SearchModel
{
    /// <summary>
    /// The suggestions of one Place Autocomplete request.
    /// </summary>
    public class AutoCompleteResult
    {
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; } = new List<AutoCompletePrediction>();
    }

    /// <summary>
    /// One suggestion: MainText is the place's name, SecondaryText the rest of its address.
    /// </summary>
    public class AutoCompletePrediction
    {
        public string Place_ID { get; set; }
        public string Description { get; set; }
        public string MainText { get; set; }
        public string SecondaryText { get; set; }
    }

    /// <summary>
    /// A place resolved by Place Details.
    /// </summary>
    public class Place
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string FormattedAddress { get; set; }
    }
}
