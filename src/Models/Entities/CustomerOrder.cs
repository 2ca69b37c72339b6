using System.Collections.Generic;

namespace MiviFen.Models.Entities
{
    /// <summary>
    /// The order part of a CreateOrder or CreateOrderForItem request.
    /// </summary>
    public class CustomerOrder
    {
        public int CustomerId { get; set; }
        public int CategoryId { get; set; }
        public string OrderFrom { get; set; }
        public string FromNumber { get; set; }
        public string ToNumber { get; set; }
        public string LandMark { get; set; }
        public string OrderDetailText { get; set; }
        public bool isCOD { get; set; }
        public double CODAmount { get; set; }
        public string PickupTime { get; set; }
        public string ProductPic { get; set; }
    }

    /// <summary>
    /// The request body of CreateOrder (package) and CreateOrderForItem (cart, with Items).
    /// </summary>
    public class CustomerOrderModel
    {
        public Customer Customer { get; set; }
        public CustomerAddress PickupPoint { get; set; }
        public CustomerAddress DeliveryPoint { get; set; }
        public CustomerOrder CustomerOrder { get; set; }
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// An order as the server returns it, also a row of My Orders. CartItems is a JSON string of
    /// the ordered items, or null for a package order.
    /// </summary>
    public class CustomerOrderDetailsModel
    {
        public int CustomerOrderId { get; set; }
        public string CustomerOrderNo { get; set; }
        public double MinPrice { get; set; }
        public double MaxPrice { get; set; }
        public double Price { get; set; }
        public int OrderStatusId { get; set; }
        public string OrderStatusName { get; set; }
        public string PaymentFrom { get; set; }
        public string VendorName { get; set; }
        public string PickUpAddress { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryNotes { get; set; }
        public string CartItems { get; set; }
        public List<Item> Items { get; set; }
        public bool isPaid { get; set; }
    }

    /// <summary>
    /// One order with its delivery hero (null until one is assigned).
    /// </summary>
    public class OrderDetailsModel
    {
        public CustomerOrderDetailsModel CustomerOrderDetails { get; set; }
        public DeliveryHeroRegistration Hero { get; set; }
    }

    /// <summary>
    /// The driver of an order; Photo is a path under ApiService.imgUrl.
    /// </summary>
    public class DeliveryHeroRegistration
    {
        public string HeroName { get; set; }
        public string MobileNo { get; set; }
        public string PlateNo { get; set; }
        public string Photo { get; set; }
    }

    /// <summary>
    /// The delivery price from a vendor to a drop point, with the vendor's coordinates.
    /// </summary>
    public class OrderPriceModel
    {
        public string PLat { get; set; }
        public string PLong { get; set; }
        public double Price { get; set; }
    }

    /// <summary>
    /// Named only by ApiService.OrderMultipleDeliveryAdress, which nothing calls.
    /// </summary>
    public class CustomerMultipleOrderModel
    {
    }

    /// <summary>
    /// Named only by an unused field of OrderTracking.
    /// </summary>
    public class OrderDriver
    {
    }

    /// <summary>
    /// Named only by ApiService.PayTMService, which nothing calls.
    /// </summary>
    public class RequestDataToMyPytm
    {
    }
}
