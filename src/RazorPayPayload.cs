/*
 * Request and response shapes for creating a Razorpay order. The lower-case snake_case names match
 * the JSON keys directly, so no mapping attributes are needed.
 */
using System.Collections.Generic;

namespace MiviFen
{
    public class RazorPayload
    {
        /// <summary>
        /// Declared as an int, so an amount can only be a whole number.
        /// </summary>
        public int amount { get; set; }
        public string currency { get; set; }
        public string receipt { get; set; }
        public int payment_capture { get; set; }
    }

    public class RazorResp
    {
        public string id { get; set; }
        public string entity { get; set; }
        public int amount { get; set; }
        public int amount_paid { get; set; }
        public int amount_due { get; set; }
        public string currency { get; set; }
        public string receipt { get; set; }
        /// <summary>
        /// offer_id and notes are typed as object, so any JSON value, including null, deserializes
        /// without a concrete type.
        /// </summary>
        public object offer_id { get; set; }
        public string status { get; set; }
        public int attempts { get; set; }
        public List<object> notes { get; set; }
        public int created_at { get; set; }
    }

}
