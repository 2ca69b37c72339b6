using System.Collections.Generic;

namespace MiviFen.Models
{
    /// <summary>
    /// The reply of Google's Geocoding web service, as far as the pages read it. A class, not a
    /// namespace, so that LocationModel.RootObject resolves under "using MiviFen.Models".
    /// </summary>
    public class LocationModel
    {
        public class RootObject
        {
            public List<Result> results { get; set; }
        }

        public class Result
        {
            public string place_id { get; set; }
            public string formatted_address { get; set; }
        }
    }
}
