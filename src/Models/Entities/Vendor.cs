using System.Collections.Generic;

namespace MiviFen.Models.Entities
{
    /// <summary>
    /// A store with its menu. Id must hold the same value as VendorRegistrationId: the pages bind
    /// Id and look the store up by VendorRegistrationId.
    /// </summary>
    public class VendorRegistration
    {
        public int Id { get; set; }
        public int VendorRegistrationId { get; set; }
        public int BusinessTypeId { get; set; }
        public string VendorName { get; set; }
        public string Address { get; set; }
        public string MobileNo { get; set; }
        public string imagePath { get; set; }
        public double DistanceFromCustomer { get; set; }
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// A store near the customer; Id is the store's VendorRegistrationId.
    /// </summary>
    public class NearestVendorModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public double Ranking { get; set; }
        public string imagePath { get; set; }
    }

    /// <summary>
    /// A kind of store (spelling as the API names it).
    /// </summary>
    public class Lookup_BuisnessTypes
    {
        public int BusinessTypeId { get; set; }
        public string BusinessType { get; set; }
        public string imagePath { get; set; }
    }

    /// <summary>
    /// Named only by ApiService.GetVendorByVendorRegistrationId, which nothing calls.
    /// </summary>
    public class VendorDetailsModel
    {
    }

    /// <summary>
    /// Named only by ApiService.GetItemCategoryBy, which nothing calls.
    /// </summary>
    public class ItemCategory
    {
    }

    /// <summary>
    /// Named only by ApiService.GetAllItemCategoryList, which nothing calls.
    /// </summary>
    public class ItemCategoryModel
    {
    }
}
