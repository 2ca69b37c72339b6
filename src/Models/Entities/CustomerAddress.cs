using System.Collections.Generic;

namespace MiviFen.Models.Entities
{
    /// <summary>
    /// A pickup or drop point; Lat and Long are text, as the pages store and send them.
    /// </summary>
    public class CustomerAddress
    {
        public int CustomerAddressId { get; set; }
        public string Address { get; set; }
        public string Building_Flat_No { get; set; }
        public string LandMark { get; set; }
        public string Lat { get; set; }
        public string Long { get; set; }
        public string Mobile { get; set; }
    }

    /// <summary>
    /// The customer's saved addresses. Both lists start empty, because the search popups read
    /// their Count with no null check.
    /// </summary>
    public class CustomerAddressModel
    {
        public List<CustomerAddress> Recent { get; set; } = new List<CustomerAddress>();
        public List<CustomerAddress> Favourites { get; set; } = new List<CustomerAddress>();
    }
}
