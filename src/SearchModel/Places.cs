/*
 * Builds Google Maps web-service URLs under ApiService.MapsBase and reads their JSON replies with
 * Newtonsoft's JObject. GetPlace asks Place Details for one id and maps its location and address
 * onto a Place. GetPlaces asks Place Autocomplete and turns each prediction into an
 * AutoCompletePrediction. Both share one static HttpClient and never throw: a failed status, a
 * missing part of the reply or any exception gives null from GetPlace and an empty
 * AutoCompleteResult from GetPlaces.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MiviFen.Models;
using Newtonsoft.Json.Linq;

namespace MiviFen.SearchModel
{
    /// <summary>
    /// Google's Place Autocomplete and Place Details web services, asked at ApiService.MapsBase.
    /// </summary>
    public static class Places
    {
        /// <summary>
        /// One client for every call of both methods, so concurrent lookups share its connections
        /// instead of each opening its own.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Resolves a place id to its coordinates and address; null when the lookup fails.
        /// fields, when given, is sent as the "fields" filter.
        /// </summary>
        public static async Task<Place> GetPlace(string placeId, string apiKey, string fields = null)
        {
            try
            {
                // A null id or key is sent as an empty value rather than throwing in
                // EscapeDataString.
                var url = ApiService.MapsBase + "maps/api/place/details/json?placeid=" + Uri.EscapeDataString(placeId ?? "")
                    + "&key=" + Uri.EscapeDataString(apiKey ?? "");
                if (!string.IsNullOrEmpty(fields))
                {
                    url += "&fields=" + Uri.EscapeDataString(fields);
                }
                var response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                var result = JObject.Parse(await response.Content.ReadAsStringAsync())["result"];
                // A reply without result, geometry or location gives null through the ?. chain and
                // the check below.
                var location = result?["geometry"]?["location"];
                if (location == null)
                {
                    return null;
                }
                // An absent or non-numeric lat or lng makes the cast throw, which the catch turns
                // into null; a missing formatted_address only leaves FormattedAddress null.
                return new Place
                {
                    Latitude = (double)location["lat"],
                    Longitude = (double)location["lng"],
                    FormattedAddress = (string)result["formatted_address"]
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The suggestions for the typed text; none when the request fails.
        /// </summary>
        internal static async Task<AutoCompleteResult> GetPlaces(string input, string apiKey, PlaceType type, Components components)
        {
            try
            {
                // Unlike the key, input is not defaulted, so a null input throws in
                // EscapeDataString and ends in an empty result; PlaceType.All sends an empty types
                // value.
                var url = ApiService.MapsBase + "maps/api/place/autocomplete/json?input=" + Uri.EscapeDataString(input)
                    + "&types=" + (type == PlaceType.All ? "" : type.ToString().ToLowerInvariant())
                    + "&key=" + Uri.EscapeDataString(apiKey ?? "");
                if (components != null)
                {
                    url += "&components=" + Uri.EscapeDataString(components.ToString());
                }
                var response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    return new AutoCompleteResult();
                }
                // as JArray gives null when predictions is missing or not an array, which leaves
                // the list empty.
                var predictions = JObject.Parse(await response.Content.ReadAsStringAsync())["predictions"] as JArray;
                var result = new AutoCompleteResult();
                if (predictions != null)
                {
                    foreach (var p in predictions)
                    {
                        result.AutoCompletePlaces.Add(new AutoCompletePrediction
                        {
                            Place_ID = (string)p["place_id"],
                            Description = (string)p["description"],
                            MainText = (string)p["structured_formatting"]?["main_text"],
                            SecondaryText = (string)p["structured_formatting"]?["secondary_text"]
                        });
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return new AutoCompleteResult();
            }
        }
    }
}
