using SQLite;

namespace MiviFen.Models.Entities
{
    /// <summary>
    /// A menu item, and a row of the local cart table. price is the unit price and Tprice is
    /// price times Quantity.
    /// </summary>
    public class Item
    {
        [PrimaryKey]
        public int ItemId { get; set; }
        public int VendorId { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public double price { get; set; }
        public int Quantity { get; set; }
        public double Tprice { get; set; }
    }
}
