// Stands in for the back end's database: the in-memory state of the server stand-in, loaded at start from
// seed.json beside the program. Everything is public and mutable so that a test can
// read the printed OTP, mark an order paid, set an order's status 5-8 or assign the delivery hero.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiviFen.Server;

public class Store
{
    public Settings Settings { get; set; } = new();
    public List<AppVersion> AppVersions { get; set; } = new();
    public List<Customer> Customers { get; set; } = new();
    /// <summary>Pending OTPs by mobile number (the SMS gateway's stand-in also prints them).</summary>
    public Dictionary<string, OtpEntry> Otps { get; set; } = new();
    public List<WalletLog> WalletLogs { get; set; } = new();
    public List<Notification> Notifications { get; set; } = new();
    public List<BusinessType> BusinessTypes { get; set; } = new();
    public List<Vendor> Vendors { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<Coupon> Coupons { get; set; } = new();
    public List<CouponUse> CouponUses { get; set; } = new();
    public List<Marketing> Marketing { get; set; } = new();
    public List<OrderStatus> OrderStatuses { get; set; } = new();
    public List<DeliveryHero> Heroes { get; set; } = new();
    public List<Place> Places { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<CustomerAddress> Addresses { get; set; } = new();
    public List<CrashReport> CrashReports { get; set; } = new();

    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>PascalCase as the C# names are, case-insensitive on read, numbers also read from strings.</summary>
    public static readonly JsonSerializerOptions Json = Configure(new JsonSerializerOptions());

    public static JsonSerializerOptions Configure(JsonSerializerOptions o)
    {
        o.PropertyNamingPolicy = null;
        o.DictionaryKeyPolicy = null;
        o.PropertyNameCaseInsensitive = true;
        o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
        o.ReadCommentHandling = JsonCommentHandling.Skip;
        o.AllowTrailingCommas = true;
        return o;
    }

    public static Store Load(string path) =>
        JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Json) ?? throw new InvalidDataException(path);

    // ---- lookups ----
    public Customer? FindCustomer(int id) => Customers.FirstOrDefault(c => c.CustomerId == id);
    public Customer? FindCustomer(string? mobile) => Customers.FirstOrDefault(c => c.MobileNo == mobile?.Trim());
    public Order? FindOrder(int id) => Orders.FirstOrDefault(o => o.CustomerOrderId == id);
    public Vendor? FindVendor(int id) => Vendors.FirstOrDefault(v => v.VendorRegistrationId == id);
    public string StatusName(int id) => OrderStatuses.FirstOrDefault(s => s.OrderStatusId == id)?.OrderStatusName ?? "";

    public static int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;

    // ---- wallet and notifications ----
    public double Balance(int customerId) =>
        WalletLogs.Where(w => w.CustomerId == customerId).Sum(w => w.IsCredit ? w.Amount : -w.Amount);

    public WalletLog AddWallet(int customerId, double amount, bool credit, string label, int orderId = 0)
    {
        var log = new WalletLog
        {
            WalletLogId = NextId(WalletLogs, w => w.WalletLogId), CustomerId = customerId, Amount = amount,
            IsCredit = credit, TextLabel = label, CustomerOrderId = orderId, CreatedAt = DateTime.Now,
        };
        WalletLogs.Add(log);
        return log;
    }

    public void Notify(int customerId, string title, string message) => Notifications.Add(new Notification
    {
        NotificationId = NextId(Notifications, n => n.NotificationId), CustomerId = customerId,
        Title = title, Message = message, CreatedAt = DateTime.Now,
    });

    /// <summary>The customer as the app receives it, with the current wallet balance.</summary>
    public Customer WithBalance(Customer c)
    {
        c.WalletAmount = Balance(c.CustomerId);
        return c;
    }

    /// <summary>Keeps an address the customer used in an order; the same place again only refreshes it.</summary>
    public void RememberAddress(int customerId, string? address, string lat, string lng, string? mobile)
    {
        if (string.IsNullOrWhiteSpace(address)) return;
        var known = Addresses.FirstOrDefault(a => a.CustomerId == customerId && a.Address == address && a.Lat == lat && a.Long == lng);
        if (known == null)
        {
            known = new CustomerAddress
            {
                CustomerAddressId = NextId(Addresses, a => a.CustomerAddressId), CustomerId = customerId,
                Address = address, Lat = lat, Long = lng,
            };
            Addresses.Add(known);
        }
        known.Mobile = mobile ?? known.Mobile;
        known.UsedAt = DateTime.Now;
    }

    // ---- pricing ----
    public static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        const double R = 6371.0;
        double rad(double d) => d * Math.PI / 180;
        double dLat = rad(lat2 - lat1), dLon = rad(lon2 - lon1);
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                   Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * R * Math.Asin(Math.Sqrt(a));
    }

    public bool InServiceArea(double lat, double lng) =>
        Km(Settings.CenterLat, Settings.CenterLong, lat, lng) <= Settings.ServiceRadiusKm;

    public double RoadKm(double lat1, double lon1, double lat2, double lon2) =>
        Math.Round(Km(lat1, lon1, lat2, lon2) * Settings.RoadFactor, 2);

    public double PackageFare(double km) =>
        Math.Round(Settings.BaseFare + Settings.PerKm * Math.Max(0, km - Settings.BaseKm), MidpointRounding.AwayFromZero);

    public double DeliveryFee(double km) =>
        Math.Round(Settings.ItemBaseFare + Settings.ItemPerKm * Math.Max(0, km - Settings.ItemBaseKm), MidpointRounding.AwayFromZero);

    /// <summary>What the order was priced at before coupon and wallet.</summary>
    public static double BasePrice(Order o) => o.OrderType == "Item" ? o.ItemTotal + o.DeliveryCharge : o.MinPrice;

    /// <summary>Payable = base - discount - wallet, floored at 0; the wallet covers at most what is left.</summary>
    public void Recompute(Order o)
    {
        double afterCoupon = Math.Max(0, BasePrice(o) - o.Discount);
        o.WalletUsed = o.UseWallet ? Math.Min(Math.Max(0, Balance(o.CustomerId)), afterCoupon) : 0;
        o.Price = Math.Max(0, afterCoupon - o.WalletUsed);
        o.UpdatedAt = DateTime.Now;
    }

    /// <summary>Reads a coordinate as the app sends it: double.ToString() in any culture ("17.38" or "17,38").</summary>
    public static bool TryCoord(string? text, double limit, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        var t = text.Trim();
        if (!t.Contains('.') && t.Count(ch => ch == ',') == 1) t = t.Replace(',', '.');
        return double.TryParse(t, NumberStyles.Float, Inv, out value) && !double.IsNaN(value) && Math.Abs(value) <= limit;
    }

    public static string Coord(double v) => v.ToString("0.######", Inv);
}

public class Settings
{
    public double BaseFare { get; set; } = 40;
    public double BaseKm { get; set; } = 2;
    public double PerKm { get; set; } = 10;
    public double RangePct { get; set; } = 20;
    public double RoadFactor { get; set; } = 1;
    public double ItemBaseFare { get; set; } = 20;
    public double ItemBaseKm { get; set; } = 2;
    public double ItemPerKm { get; set; } = 6;
    public double CenterLat { get; set; } = 17.3850;
    public double CenterLong { get; set; } = 78.4867;
    public double ServiceRadiusKm { get; set; } = 40;
    public double NearbyRadiusKm { get; set; } = 10;
    public double SignupBonus { get; set; } = 10;
    public double ReferralBonus { get; set; } = 10;
    public int OtpMinutes { get; set; } = 10;
}

public class AppVersion
{
    public string Platform { get; set; } = "";
    public string LatestVersion { get; set; } = "";
    public string URL { get; set; } = "";
}

public class Customer
{
    public int CustomerId { get; set; }
    public string Name { get; set; } = "";
    public string MobileNo { get; set; } = "";
    public string ReferralCode { get; set; } = "";
    public int ReferredBy { get; set; }
    public string DeviceID { get; set; } = "";
    public string DeviceType { get; set; } = "";
    /// <summary>Filled from the wallet ledger each time the customer is sent.</summary>
    public double WalletAmount { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class OtpEntry
{
    public string Otp { get; set; } = "";
    public DateTime ExpiresAt { get; set; }
}

public class WalletLog
{
    public int WalletLogId { get; set; }
    public int CustomerId { get; set; }
    public double Amount { get; set; }
    public bool IsCredit { get; set; }
    public string TextLabel { get; set; } = "";
    public int CustomerOrderId { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class Notification
{
    public int NotificationId { get; set; }
    public int CustomerId { get; set; }
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}

public class BusinessType
{
    public int BusinessTypeId { get; set; }
    public string Name { get; set; } = "";
    public string Image { get; set; } = "";
}

public class Vendor
{
    public int VendorRegistrationId { get; set; }
    public string VendorName { get; set; } = "";
    public string Address { get; set; } = "";
    public string MobileNo { get; set; } = "";
    public int BusinessTypeId { get; set; }
    public double Lat { get; set; }
    public double Long { get; set; }
    public string Image { get; set; } = "";
    public int Ranking { get; set; }
    public bool IsActive { get; set; } = true;
    public List<VendorItem> Items { get; set; } = new();
}

public class VendorItem
{
    public int ItemId { get; set; }
    public string ItemName { get; set; } = "";
    public string ItemDescription { get; set; } = "";
    public double Price { get; set; }
    public string Image { get; set; } = "";
    public bool IsAvailable { get; set; } = true;
}

public class Category
{
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = "";
}

public class Coupon
{
    public string CouponCode { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>"Flat" (Value rupees off) or "Percent" (Value % off, capped at MaxDiscount when above 0).</summary>
    public string DiscountType { get; set; } = "Flat";
    public double Value { get; set; }
    public double MaxDiscount { get; set; }
    public double MinOrderValue { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>Uses per customer; 0 = no limit.</summary>
    public int PerCustomerLimit { get; set; }
    /// <summary>"Any", "Package" or "Item".</summary>
    public string OrderType { get; set; } = "Any";
}

public class CouponUse
{
    public string CouponCode { get; set; } = "";
    public int CustomerId { get; set; }
    public int CustomerOrderId { get; set; }
    public double Discount { get; set; }
    public DateTime UsedAt { get; set; }
}

public class Marketing
{
    public int MarketingId { get; set; }
    public string Title { get; set; } = "";
    public string Image { get; set; } = "";
    public bool IsActive { get; set; } = true;
}

public class OrderStatus
{
    public int OrderStatusId { get; set; }
    public string OrderStatusName { get; set; } = "";
}

public class DeliveryHero
{
    public int HeroId { get; set; }
    public string HeroName { get; set; } = "";
    public string MobileNo { get; set; } = "";
    public string PlateNo { get; set; } = "";
    /// <summary>A path the app appends to its imgUrl, so it starts with "/".</summary>
    public string Photo { get; set; } = "";
}

/// <summary>A place the Google Maps stand-in knows.</summary>
public class Place
{
    public string PlaceId { get; set; } = "";
    public string Name { get; set; } = "";
    public string FormattedAddress { get; set; } = "";
    public string City { get; set; } = "";
    public string Country { get; set; } = "IN";
    public double Lat { get; set; }
    public double Lng { get; set; }
}

public class CustomerAddress
{
    public int CustomerAddressId { get; set; }
    public int CustomerId { get; set; }
    public string Address { get; set; } = "";
    public string Lat { get; set; } = "";
    public string Long { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Building_Flat_No { get; set; } = "";
    public string LandMark { get; set; } = "";
    public bool IsFavourite { get; set; }
    public DateTime UsedAt { get; set; }
}

/// <summary>An order, sent to the app as CustomerOrderDetailsModel (plus OrderStatusName).</summary>
public class Order
{
    public int CustomerOrderId { get; set; }
    public string CustomerOrderNo { get; set; } = "";
    public int CustomerId { get; set; }
    /// <summary>"Package" or "Item".</summary>
    public string OrderType { get; set; } = "Package";
    public int CategoryId { get; set; }
    public string OrderFrom { get; set; } = "";
    public string FromNumber { get; set; } = "";
    public string ToNumber { get; set; } = "";
    public bool isCOD { get; set; }
    public double CODAmount { get; set; }
    public string PickupTime { get; set; } = "";
    public string DeliveryNotes { get; set; } = "";
    public string LandMark { get; set; } = "";
    public string ProductPic { get; set; } = "";
    public string PickUpAddress { get; set; } = "";
    public string PickUpLat { get; set; } = "";
    public string PickUpLong { get; set; } = "";
    public string DeliveryAddress { get; set; } = "";
    public string DeliveryLat { get; set; } = "";
    public string DeliveryLong { get; set; } = "";
    public double DistanceKm { get; set; }
    public double MinPrice { get; set; }
    public double MaxPrice { get; set; }
    public double ItemTotal { get; set; }
    public double DeliveryCharge { get; set; }
    public string CouponCode { get; set; } = "";
    public double Discount { get; set; }
    public bool UseWallet { get; set; }
    public double WalletUsed { get; set; }
    /// <summary>What is left to pay: base - Discount - WalletUsed.</summary>
    public double Price { get; set; }
    public int OrderStatusId { get; set; } = 1;
    public string PaymentAt { get; set; } = "";
    public string PaymentFrom { get; set; } = "";
    public bool isPaid { get; set; }
    public string OnlinePaymentResponse { get; set; } = "";
    public int PaymentAttempts { get; set; }
    public DateTime LastPaymentAttemptAt { get; set; }
    public int VendorId { get; set; }
    public string VendorName { get; set; } = "";
    /// <summary>A JSON string of [{ItemId, ItemName, Quantity, price}], or null for a package.</summary>
    public string? CartItems { get; set; }
    /// <summary>The delivery hero's HeroId; 0 = none yet.</summary>
    public int HeroId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class CrashReport
{
    public string? OS { get; set; }
    public string? DeviceLanguage { get; set; }
    public string? DeviceName { get; set; }
    public string? DeviceModel { get; set; }
    public string? OsVersion { get; set; }
    public string? AppVersion { get; set; }
    public string? Screen { get; set; }
    public string? Method { get; set; }
    public string? ErrorMessage { get; set; }
    public string? UserId { get; set; }
    public string? StackError { get; set; }
    public DateTime ReceivedAt { get; set; }
}
