// Stands in for the three servers the app calls and that can't be reached here:
// - the app's back end under /api/ (the endpoints the app calls, each answering HTTP 200 with {isSuccess, Message, Data});
// - Google's Maps web services under /maps/api/ (reverse geocode, Place Autocomplete, Place Details), from seeded places;
// - the payment gateway's page /Home/CreatePayment/{id}, a billing stand-in that answers unpaid;
// and the SMS gateway, whose stand-in prints each OTP on the console.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MiviFen.Server;

public static class ServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => Store.Configure(o.SerializerOptions));
        builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        MapApi(app, store);
        MapMaps(app, store);
        MapPayment(app, store);
        return app;
    }

    // ---------------------------------------------------------------- helpers
    public record Envelope(bool isSuccess, string Message, object? Data);

    static IResult Ok(object? data, string message = "Success") => Results.Json(new Envelope(true, message, data));
    static IResult Fail(string message) => Results.Json(new Envelope(false, message, null));

    static string Q(HttpRequest r, string name) => r.Query[name].ToString().Trim();
    static int QInt(HttpRequest r, string name) => int.TryParse(Q(r, name), NumberStyles.Integer, Store.Inv, out var v) ? v : 0;

    static async Task<T?> Body<T>(HttpRequest r) where T : class
    {
        try { return await JsonSerializer.DeserializeAsync<T>(r.Body, Store.Json); }
        catch (JsonException) { return null; }
    }

    static string Img(HttpRequest r, string? file) =>
        string.IsNullOrEmpty(file) ? "" : file.StartsWith("http") ? file : $"{r.Scheme}://{r.Host}/images/{file.TrimStart('/')}";

    static string Money(double v) => v.ToString("0.##", Store.Inv);

    /// <summary>An order as CustomerOrderDetailsModel: the stored order plus its status name.</summary>
    static JsonObject Details(Store s, Order o)
    {
        var node = JsonSerializer.SerializeToNode(o, Store.Json)!.AsObject();
        node["OrderStatusName"] = s.StatusName(o.OrderStatusId);
        return node;
    }

    /// <summary>Checks shared by coupon and wallet changes: the order exists, is unpaid and not yet confirmed.</summary>
    static string? Changeable(Order? o) =>
        o == null ? "Order not found"
        : o.isPaid ? "Order is already paid"
        : o.OrderStatusId >= 3 ? $"Order is already {(o.OrderStatusId == 4 ? "rejected" : "confirmed")}"
        : null;

    // ---------------------------------------------------------------- the app's back end
    static void MapApi(WebApplication app, Store s)
    {
        // ---- Login / customer
        app.MapGet("/api/Login/GetAppVersion", (HttpRequest r) =>
        {
            var platform = Q(r, "Platform");
            lock (s)
            {
                var v = s.AppVersions.FirstOrDefault(a => a.Platform.Equals(platform, StringComparison.OrdinalIgnoreCase));
                return v == null ? Fail($"No app version for platform '{platform}'") : Ok(v);
            }
        });

        app.MapGet("/api/Login/CustomerLogin", (HttpRequest r) =>
        {
            lock (s)
            {
                var c = s.FindCustomer(Q(r, "MobileNo"));
                if (c == null) return Fail("Mobile number not registered, please sign up");
                if (Q(r, "DeviceID") != "") c.DeviceID = Q(r, "DeviceID");
                if (Q(r, "DeviceType") != "") c.DeviceType = Q(r, "DeviceType");
                return Ok(s.WithBalance(c), "Login successful");
            }
        });

        app.MapGet("/api/Agent/VerifyMobileNo", (HttpRequest r) =>
        {
            var mobile = Q(r, "MobileNo");
            lock (s)
            {
                if (mobile.Length != 10 || !mobile.All(char.IsAsciiDigit)) return Fail("Please enter a valid 10 digit mobile number");
                if (s.FindCustomer(mobile) != null) return Fail("Mobile number already registered");
                var otp = Random.Shared.Next(1000, 10000).ToString(Store.Inv);
                s.Otps[mobile] = new OtpEntry { Otp = otp, ExpiresAt = DateTime.Now.AddMinutes(s.Settings.OtpMinutes) };
                Console.WriteLine($"SMS to {mobile}: your OTP is {otp}");
                return Ok(new { MobileNo = mobile }, $"OTP sent to {mobile}");
            }
        });

        app.MapPost("/api/Agent/CreateCustomer", async (HttpRequest r) =>
        {
            var m = await Body<CustomerRegisterModel>(r);
            lock (s)
            {
                if (m == null) return Fail("Invalid request");
                var mobile = m.MobileNo?.Trim() ?? "";
                if (s.FindCustomer(mobile) != null) return Fail("Mobile number already registered");
                if (!s.Otps.TryGetValue(mobile, out var pending) || pending.Otp != m.Otp?.Trim() || pending.ExpiresAt < DateTime.Now)
                    return Fail("Invalid OTP");
                s.Otps.Remove(mobile);

                var referrer = string.IsNullOrWhiteSpace(m.ReferalCode) ? null
                    : s.Customers.FirstOrDefault(c => c.ReferralCode.Equals(m.ReferalCode.Trim(), StringComparison.OrdinalIgnoreCase));
                var customer = new Customer
                {
                    CustomerId = Store.NextId(s.Customers, c => c.CustomerId), Name = m.Name?.Trim() ?? "", MobileNo = mobile,
                    ReferralCode = NewReferralCode(s), ReferredBy = referrer?.CustomerId ?? 0,
                    DeviceID = m.DeviceID ?? "", DeviceType = m.DeviceType ?? "", CreatedAt = DateTime.Now,
                };
                s.Customers.Add(customer);
                var bonus = s.Settings.SignupBonus;
                s.AddWallet(customer.CustomerId, bonus, true, "Sign up bonus");
                s.Notify(customer.CustomerId, "Welcome to MiviFen", $"Rs {Money(bonus)} has been added to your wallet as a sign-up bonus");
                if (referrer != null)
                {
                    var rb = s.Settings.ReferralBonus;
                    s.AddWallet(referrer.CustomerId, rb, true, $"Referral bonus ({mobile})");
                    s.Notify(referrer.CustomerId, "Referral bonus", $"Rs {Money(rb)} has been added to your wallet: {(customer.Name == "" ? mobile : customer.Name)} joined with your code");
                }
                return Ok(s.WithBalance(customer), "Registered successfully");
            }
        });

        app.MapGet("/api/Agent/AllMarketingInfo", (HttpRequest r) =>
        {
            lock (s)
                return Ok(s.Marketing.Where(m => m.IsActive)
                    .Select(m => new { m.MarketingId, m.Title, ImageUrl = Img(r, m.Image) }).ToList());
        });

        // ---- Lookup
        app.MapGet("/api/Lookup/GetAllCategory", () =>
        {
            lock (s) return Ok(s.Categories.Select(c => new { c.CategoryId, c.CategoryName }).ToList());
        });

        app.MapPost("/api/Lookup/CrashReportLogs", async (HttpRequest r) =>
        {
            var report = await Body<CrashReport>(r);
            lock (s)
            {
                if (report == null) return Fail("Invalid request");
                report.ReceivedAt = DateTime.Now;
                s.CrashReports.Add(report);
                return Ok(null, "Crash report saved");
            }
        });

        // ---- Vendors
        app.MapGet("/api/Vendor/GetAllBuisnessTypesByVendorRegistration", (HttpRequest r) =>
        {
            lock (s)
                return Ok(s.BusinessTypes.Where(b => s.Vendors.Any(v => v.IsActive && v.BusinessTypeId == b.BusinessTypeId))
                    .Select(b => new { b.BusinessTypeId, BusinessType = b.Name, imagePath = Img(r, b.Image) }).ToList());
        });

        app.MapGet("/api/Vendor/GetAllActiveVendor", (HttpRequest r) =>
        {
            lock (s)
                return Ok(s.Vendors.Where(v => v.IsActive).Select(v => new
                {
                    Id = v.VendorRegistrationId, v.VendorRegistrationId, v.VendorName, v.Address, v.MobileNo, v.BusinessTypeId,
                    BusinessType = s.BusinessTypes.FirstOrDefault(b => b.BusinessTypeId == v.BusinessTypeId)?.Name ?? "",
                    imagePath = Img(r, v.Image), Lat = Store.Coord(v.Lat), Long = Store.Coord(v.Long), v.Ranking,
                    DistanceFromCustomer = 0, // the app sends no position with this call (and hides the field)
                    Items = v.Items.Where(i => i.IsAvailable).Select(i => new
                    {
                        i.ItemId, VendorId = v.VendorRegistrationId, i.ItemName, i.ItemDescription,
                        ImageUrl = Img(r, i.Image), price = i.Price, Quantity = 0, Tprice = 0,
                    }).ToList(),
                }).ToList());
        });

        app.MapGet("/api/Vendor/GetNearestVendorList", (HttpRequest r) =>
        {
            if (!Store.TryCoord(Q(r, "Lat"), 90, out var lat) || !Store.TryCoord(Q(r, "Long"), 180, out var lng))
                return Fail("Invalid location");
            lock (s)
                return Ok(s.Vendors.Where(v => v.IsActive)
                    .Select(v => (v, km: Store.Km(lat, lng, v.Lat, v.Long)))
                    .Where(x => x.km <= s.Settings.NearbyRadiusKm).OrderBy(x => x.km)
                    .Select(x => new
                    {
                        Id = x.v.VendorRegistrationId, Name = x.v.VendorName, x.v.Address, x.v.Ranking,
                        imagePath = Img(r, x.v.Image), DistanceKm = Math.Round(x.km, 2),
                    }).ToList());
        });

        app.MapGet("/api/Vendor/GetPriceFromVendor", (HttpRequest r) =>
        {
            lock (s)
            {
                var vendor = s.FindVendor(QInt(r, "VendorId"));
                if (vendor == null || !vendor.IsActive) return Fail("Store not found");
                if (!Store.TryCoord(Q(r, "DLat"), 90, out var dLat) || !Store.TryCoord(Q(r, "DLong"), 180, out var dLng))
                    return Fail("Please select the delivery address");
                if (!s.InServiceArea(dLat, dLng)) return Fail("Currently Delivery Service available in Hyderabad Only");
                var km = s.RoadKm(vendor.Lat, vendor.Long, dLat, dLng);
                return Ok(new
                {
                    Price = s.DeliveryFee(km), PLat = Store.Coord(vendor.Lat), PLong = Store.Coord(vendor.Long),
                    DLat = Store.Coord(dLat), DLong = Store.Coord(dLng), DistanceKm = km,
                }, $"Delivery charge for {km:0.##} km");
            }
        });

        // ---- Orders
        app.MapPost("/api/CustomerOrder/CreateOrder", async (HttpRequest r) =>
        {
            var m = await Body<CustomerOrderModel>(r);
            lock (s)
            {
                if (m == null || m.CustomerOrder == null) return Fail("Invalid request");
                var customer = s.FindCustomer(m.CustomerOrder.CustomerId ?? m.Customer?.CustomerId ?? 0);
                if (customer == null) return Fail("Customer not found");
                if (string.IsNullOrWhiteSpace(m.PickupPoint?.Address)) return Fail("Please Select Pickup Address");
                if (string.IsNullOrWhiteSpace(m.DeliveryPoint?.Address)) return Fail("Please Select Drop Address");
                if (!Store.TryCoord(m.PickupPoint.Lat, 90, out var pLat) || !Store.TryCoord(m.PickupPoint.Long, 180, out var pLng))
                    return Fail("Invalid pickup location");
                if (!Store.TryCoord(m.DeliveryPoint.Lat, 90, out var dLat) || !Store.TryCoord(m.DeliveryPoint.Long, 180, out var dLng))
                    return Fail("Invalid drop location");
                if (!s.InServiceArea(pLat, pLng) || !s.InServiceArea(dLat, dLng))
                    return Fail("Currently Delivery Service available in Hyderabad Only");
                var categoryId = m.CustomerOrder.CategoryId ?? 0;
                // 0 = no category chosen (the older OrderSummaryPage builds its category picker hidden).
                if (categoryId != 0 && s.Categories.All(c => c.CategoryId != categoryId)) return Fail("Please select a valid category");
                if (m.CustomerOrder.isCOD == true && (m.CustomerOrder.CODAmount ?? 0) <= 0) return Fail("Please enter COD Amount");

                var km = s.RoadKm(pLat, pLng, dLat, dLng);
                var fare = s.PackageFare(km);
                var o = NewOrder(s, customer, m.CustomerOrder, "Package");
                o.CategoryId = categoryId;
                o.FromNumber = m.CustomerOrder.FromNumber ?? m.PickupPoint.Mobile ?? "";
                o.ToNumber = m.CustomerOrder.ToNumber ?? m.DeliveryPoint.Mobile ?? "";
                o.isCOD = m.CustomerOrder.isCOD ?? false;
                o.CODAmount = o.isCOD ? m.CustomerOrder.CODAmount ?? 0 : 0;
                o.PickUpAddress = m.PickupPoint.Address; o.PickUpLat = Store.Coord(pLat); o.PickUpLong = Store.Coord(pLng);
                o.DeliveryAddress = m.DeliveryPoint.Address; o.DeliveryLat = Store.Coord(dLat); o.DeliveryLong = Store.Coord(dLng);
                o.DistanceKm = km;
                o.MinPrice = fare;
                o.MaxPrice = Math.Round(fare * (1 + s.Settings.RangePct / 100), MidpointRounding.AwayFromZero);
                s.Recompute(o);
                s.Orders.Add(o);
                s.RememberAddress(customer.CustomerId, o.PickUpAddress, o.PickUpLat, o.PickUpLong, o.FromNumber);
                s.RememberAddress(customer.CustomerId, o.DeliveryAddress, o.DeliveryLat, o.DeliveryLong, o.ToNumber);
                return Ok(Details(s, o), $"Order #{o.CustomerOrderNo} created");
            }
        });

        app.MapPost("/api/CustomerOrder/CreateOrderForItem", async (HttpRequest r) =>
        {
            var m = await Body<CustomerOrderModel>(r);
            lock (s)
            {
                if (m == null || m.CustomerOrder == null) return Fail("Invalid request");
                var customer = s.FindCustomer(m.CustomerOrder.CustomerId ?? m.Customer?.CustomerId ?? 0);
                if (customer == null) return Fail("Customer not found");
                if (m.Items == null || m.Items.Count == 0) return Fail("Your Cart is Empty");

                // The server's own items and prices; the client's price and Tprice are ignored.
                var lines = new List<(VendorItem item, Vendor vendor, int qty)>();
                foreach (var line in m.Items)
                {
                    var vendor = s.Vendors.FirstOrDefault(v => v.Items.Any(i => i.ItemId == line.ItemId));
                    var item = vendor?.Items.First(i => i.ItemId == line.ItemId);
                    if (vendor == null || item == null || !item.IsAvailable || !vendor.IsActive)
                        return Fail($"{line.ItemName ?? "An item"} is no longer available");
                    if ((line.Quantity ?? 0) < 1) return Fail($"Invalid quantity for {item.ItemName}");
                    lines.Add((item, vendor, line.Quantity!.Value));
                }
                var store = lines[0].vendor;
                if (lines.Any(l => l.vendor != store) || m.Items.Any(i => i.VendorId is int v && v != 0 && v != store.VendorRegistrationId))
                    return Fail("All items in the cart must be from one store");
                if (string.IsNullOrWhiteSpace(m.DeliveryPoint?.Address)) return Fail("Please select the delivery address");
                if (!Store.TryCoord(m.DeliveryPoint.Lat, 90, out var dLat) || !Store.TryCoord(m.DeliveryPoint.Long, 180, out var dLng))
                    return Fail("Please select the delivery address");
                if (!s.InServiceArea(dLat, dLng)) return Fail("Currently Delivery Service available in Hyderabad Only");

                var km = s.RoadKm(store.Lat, store.Long, dLat, dLng);
                var o = NewOrder(s, customer, m.CustomerOrder, "Item");
                o.CategoryId = m.CustomerOrder.CategoryId ?? 0;
                o.VendorId = store.VendorRegistrationId;
                o.VendorName = store.VendorName;
                o.FromNumber = store.MobileNo;
                o.ToNumber = m.CustomerOrder.ToNumber ?? m.DeliveryPoint.Mobile ?? "";
                o.PickUpAddress = store.Address; o.PickUpLat = Store.Coord(store.Lat); o.PickUpLong = Store.Coord(store.Long);
                o.DeliveryAddress = m.DeliveryPoint.Address; o.DeliveryLat = Store.Coord(dLat); o.DeliveryLong = Store.Coord(dLng);
                o.DistanceKm = km;
                o.ItemTotal = lines.Sum(l => l.item.Price * l.qty);
                o.DeliveryCharge = s.DeliveryFee(km);
                o.MinPrice = o.MaxPrice = o.ItemTotal + o.DeliveryCharge;
                o.CartItems = JsonSerializer.Serialize(lines.Select(l => new { l.item.ItemId, l.item.ItemName, Quantity = l.qty, price = l.item.Price }), Store.Json);
                s.Recompute(o);
                s.Orders.Add(o);
                s.RememberAddress(customer.CustomerId, o.DeliveryAddress, o.DeliveryLat, o.DeliveryLong, o.ToNumber);
                return Ok(Details(s, o), $"Order #{o.CustomerOrderNo} created");
            }
        });

        app.MapGet("/api/CustomerOrder/ApplyAndCancelCoupon", (HttpRequest r) =>
        {
            lock (s)
            {
                var o = s.FindOrder(QInt(r, "CustomerOrderId"));
                if (Changeable(o) is string why) return Fail(why);
                var action = Q(r, "Action");
                var code = Q(r, "CouponCode");
                if (action.Equals("Remove", StringComparison.OrdinalIgnoreCase))
                {
                    if (o!.CouponCode == "") return Fail("No coupon is applied on this order");
                    var removed = o.CouponCode;
                    o.CouponCode = ""; o.Discount = 0;
                    s.Recompute(o);
                    s.Notify(o.CustomerId, "Coupon removed", $"Coupon {removed} was removed from order #{o.CustomerOrderNo}");
                    return Ok(new { CouponCode = removed, Discount = 0, o.Price }, "Coupon removed");
                }
                if (!action.Equals("Apply", StringComparison.OrdinalIgnoreCase)) return Fail("Invalid action");
                if (code == "") return Fail("Please Enter Coupon Code");
                if (o!.CouponCode != "") return Fail($"Coupon {o.CouponCode} is already applied");
                var c = s.Coupons.FirstOrDefault(x => x.CouponCode.Equals(code, StringComparison.OrdinalIgnoreCase));
                if (c == null || !c.IsActive) return Fail("Invalid coupon");
                if (DateTime.Now < c.ValidFrom) return Fail("Coupon is not active yet");
                if (DateTime.Now > c.ValidTo) return Fail("Coupon expired");
                if (c.OrderType != "Any" && c.OrderType != o.OrderType) return Fail($"This coupon is valid only on {c.OrderType.ToLowerInvariant()} orders");
                var basePrice = Store.BasePrice(o);
                if (basePrice < c.MinOrderValue) return Fail($"Minimum order value for this coupon is Rs {Money(c.MinOrderValue)}");
                if (c.PerCustomerLimit > 0 && s.CouponUses.Count(u => u.CustomerId == o.CustomerId && u.CouponCode == c.CouponCode) >= c.PerCustomerLimit)
                    return Fail("You have already used this coupon");
                var discount = c.DiscountType == "Percent" ? basePrice * c.Value / 100 : c.Value;
                if (c.DiscountType == "Percent" && c.MaxDiscount > 0) discount = Math.Min(discount, c.MaxDiscount);
                discount = Math.Round(Math.Min(discount, basePrice), MidpointRounding.AwayFromZero);
                o.CouponCode = c.CouponCode; o.Discount = discount;
                s.Recompute(o);
                s.Notify(o.CustomerId, "Coupon applied", $"Coupon {c.CouponCode} applied, Rs {Money(discount)} off on order #{o.CustomerOrderNo}");
                return Ok(new { c.CouponCode, c.Title, Discount = discount, o.Price }, $"Coupon {c.CouponCode} applied, Rs {Money(discount)} off");
            }
        });

        app.MapGet("/api/CustomerOrder/IsWalletUse", (HttpRequest r) =>
        {
            lock (s)
            {
                var o = s.FindOrder(QInt(r, "CustomerOrderId"));
                if (Changeable(o) is string why) return Fail(why);
                if (!bool.TryParse(Q(r, "Action"), out var use)) return Fail("Invalid action");
                var customer = s.FindCustomer(o!.CustomerId);
                if (customer == null) return Fail("Customer not found");
                if (!use)
                {
                    o.UseWallet = false;
                    s.Recompute(o);
                    return Ok(s.WithBalance(customer), "Wallet will not be used for this order");
                }
                if (s.Balance(customer.CustomerId) <= 0) return Fail("Insufficient wallet balance");
                o.UseWallet = true;
                s.Recompute(o);
                return Ok(s.WithBalance(customer), $"Rs {Money(o.WalletUsed)} will be used from wallet");
            }
        });

        // Both forms: ?CustomerOrderId=&OrderStatusId=&PaymentAt=&PaymentFrom=&isPaid=&OnlinePaytmPaymentResponse= and
        // ?CustomerOrderId=&OrderStatusId=. 3 confirms, 4 rejects. isPaid is never taken from the request.
        app.MapGet("/api/CustomerOrder/CustomerUpdateStatus", (HttpRequest r) =>
        {
            lock (s)
            {
                var o = s.FindOrder(QInt(r, "CustomerOrderId"));
                if (o == null) return Fail("Order not found");
                var customer = s.FindCustomer(o.CustomerId);
                if (customer == null) return Fail("Customer not found");
                if (o.OrderStatusId >= 3) return Fail($"Order is already {s.StatusName(o.OrderStatusId).ToLowerInvariant()}");
                var status = QInt(r, "OrderStatusId");
                if (status == 4)
                {
                    o.OrderStatusId = 4; o.UseWallet = false; o.WalletUsed = 0; o.UpdatedAt = DateTime.Now;
                    s.Notify(o.CustomerId, "Order rejected", $"Order #{o.CustomerOrderNo} was rejected");
                    return Ok(Details(s, o), "Order rejected");
                }
                if (status != 3) return Fail("Invalid order status");

                s.Recompute(o); // the wallet covers at most the balance left now
                o.OrderStatusId = 3;
                o.PaymentAt = Q(r, "PaymentAt");
                o.PaymentFrom = Q(r, "PaymentFrom") is { Length: > 0 } from ? from : "Cash";
                if (Q(r, "OnlinePaytmPaymentResponse") != "") o.OnlinePaymentResponse = Q(r, "OnlinePaytmPaymentResponse");
                if (o.WalletUsed > 0) s.AddWallet(o.CustomerId, o.WalletUsed, false, $"Used for order #{o.CustomerOrderNo}", o.CustomerOrderId);
                if (o.CouponCode != "")
                    s.CouponUses.Add(new CouponUse { CouponCode = o.CouponCode, CustomerId = o.CustomerId, CustomerOrderId = o.CustomerOrderId, Discount = o.Discount, UsedAt = DateTime.Now });
                var payAt = o.PaymentAt == "" ? "" : $", pay Rs {Money(o.Price)} at {o.PaymentAt}";
                s.Notify(o.CustomerId, "Order placed", $"Order #{o.CustomerOrderNo} is confirmed{payAt}");
                return Ok(Details(s, o), "Order placed successfully");
            }
        });

        app.MapGet("/api/CustomerOrder/GetCustomerOrderListByCustomerId", (HttpRequest r) =>
        {
            lock (s)
            {
                var c = s.FindCustomer(QInt(r, "CustomerId"));
                if (c == null) return Fail("Customer not found");
                var list = s.Orders.Where(o => o.CustomerId == c.CustomerId)
                    .OrderByDescending(o => o.CreatedAt).ThenByDescending(o => o.CustomerOrderId)
                    .Select(o => Details(s, o)).ToList();
                return Ok(list, list.Count == 0 ? "No orders yet" : "Success");
            }
        });

        app.MapGet("/api/CustomerOrder/GetCustomerOrderByCustomerOrderId", (HttpRequest r) =>
        {
            lock (s)
            {
                var o = s.FindOrder(QInt(r, "CustomerOrderId"));
                if (o == null) return Fail("Order not found");
                var hero = s.Heroes.FirstOrDefault(h => h.HeroId == o.HeroId && o.HeroId != 0);
                return Ok(new { CustomerOrderDetails = Details(s, o), Hero = hero });
            }
        });

        app.MapGet("/api/CustomerOrder/GetCustomerAddressByCustomerId", (HttpRequest r) =>
        {
            lock (s)
            {
                var c = s.FindCustomer(QInt(r, "CustomerId"));
                if (c == null) return Fail("Customer not found");
                var mine = s.Addresses.Where(a => a.CustomerId == c.CustomerId).OrderByDescending(a => a.UsedAt).ToList();
                return Ok(new
                {
                    Recent = mine.DistinctBy(a => a.Address.ToLowerInvariant()).Take(5).ToList(),
                    Favourites = mine.Where(a => a.IsFavourite).ToList(),
                });
            }
        });

        // ---- Wallet / notifications
        app.MapGet("/api/CustomerOrder/GetCustomerWalletLogs", (HttpRequest r) =>
        {
            lock (s)
            {
                var c = s.FindCustomer(QInt(r, "CustomerId"));
                if (c == null) return Fail("Customer not found");
                return Ok(new
                {
                    WalletAmount = Money(s.Balance(c.CustomerId)),
                    WalletLogs = s.WalletLogs.Where(w => w.CustomerId == c.CustomerId)
                        .OrderByDescending(w => w.CreatedAt).ThenByDescending(w => w.WalletLogId)
                        .Select(w => new
                        {
                            w.WalletLogId, w.TextLabel, Transactiondate = w.CreatedAt.ToString("dd MMM yyyy, hh:mm tt", Store.Inv),
                            Symbol = w.IsCredit ? "+" : "-", w.Amount, ColorText = w.IsCredit ? "Green" : "Red",
                        }).ToList(),
                });
            }
        });

        app.MapGet("/api/CustomerOrder/GetCouponLogsByCustomerId", (HttpRequest r) =>
        {
            lock (s)
            {
                var c = s.FindCustomer(QInt(r, "CustomerId"));
                if (c == null) return Fail("Customer not found");
                return Ok(s.Notifications.Where(n => n.CustomerId == c.CustomerId)
                    .OrderByDescending(n => n.CreatedAt).ThenByDescending(n => n.NotificationId)
                    .Select(n => new { n.NotificationId, n.Title, n.Message, CreatedAt = n.CreatedAt.ToString("dd MMM yyyy, hh:mm tt", Store.Inv) })
                    .ToList());
            }
        });
    }

    static string NewReferralCode(Store s)
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        string code;
        do code = "MF" + new string(Enumerable.Range(0, 6).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        while (s.Customers.Any(c => c.ReferralCode == code));
        return code;
    }

    static Order NewOrder(Store s, Customer c, OrderIn input, string type)
    {
        var id = Store.NextId(s.Orders, o => o.CustomerOrderId);
        return new Order
        {
            CustomerOrderId = id, CustomerOrderNo = $"MF{100000 + id}", CustomerId = c.CustomerId, OrderType = type,
            OrderFrom = input.OrderFrom ?? "", PickupTime = input.PickupTime ?? "", DeliveryNotes = input.OrderDetailText ?? "",
            LandMark = input.LandMark ?? "", ProductPic = input.ProductPic ?? "", OrderStatusId = 1,
            CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now,
        };
    }

    // ---------------------------------------------------------------- Google Maps web services
    static void MapMaps(WebApplication app, Store s)
    {
        static object Denied() => new { status = "REQUEST_DENIED", error_message = "You must use an API key to authenticate each request to Google Maps Platform APIs." };
        static object Geometry(Place p) => new { location = new { lat = p.Lat, lng = p.Lng } };

        // Reverse geocode: the seeded place nearest to latlng.
        app.MapGet("/maps/api/geocode/json", (HttpRequest r) =>
        {
            // Any non-empty key is accepted here, and only a missing key gets REQUEST_DENIED.
            // Google also answers REQUEST_DENIED when the key is not valid. The same check guards
            // the autocomplete and details endpoints below.
            if (Q(r, "key") == "") return Results.Json(Denied());
            // "lat,lng" with decimal points; "17,38,78,49" (a comma-decimal culture's) is invalid.
            var parts = Q(r, "latlng").Split(',');
            if (parts.Length != 2 || !Store.TryCoord(parts[0], 90, out var lat) || !Store.TryCoord(parts[1], 180, out var lng))
                return Results.Json(new { status = "INVALID_REQUEST", results = Array.Empty<object>(), error_message = "Invalid request. Invalid 'latlng' parameter." });
            lock (s)
            {
                // This always answers with the one seeded place nearest the point, however far
                // away it is. That single result has no address_components, and its geometry holds
                // only a location. Google's reverse geocode can return several results for a
                // point, each with address_components and a fuller geometry that adds
                // location_type and a viewport.
                var p = s.Places.OrderBy(p => Store.Km(lat, lng, p.Lat, p.Lng)).FirstOrDefault();
                if (p == null) return Results.Json(new { status = "ZERO_RESULTS", results = Array.Empty<object>() });
                return Results.Json(new
                {
                    status = "OK",
                    results = new[] { new { place_id = p.PlaceId, formatted_address = p.FormattedAddress, geometry = Geometry(p), types = new[] { "point_of_interest" } } },
                });
            }
        });

        // Place Autocomplete: seeded places whose name or address contains the input.
        app.MapGet("/maps/api/place/autocomplete/json", (HttpRequest r) =>
        {
            if (Q(r, "key") == "") return Results.Json(Denied());
            var input = Q(r, "input");
            if (input == "") return Results.Json(new { status = "INVALID_REQUEST", predictions = Array.Empty<object>() });
            var country = Q(r, "components").Split('|').Select(c => c.Split(':')).Where(c => c.Length == 2 && c[0] == "country")
                .Select(c => c[1]).ToList();
            lock (s)
            {
                // Places match by a plain case-insensitive substring of their name or address, and
                // every match is returned with no cap. Parameters other than input, components and
                // key, such as language, location or sessiontoken, are ignored. Google ranks its
                // own predictions, returns at most five, adds fields such as matched_substrings
                // and terms, and applies those parameters.
                var found = s.Places
                    .Where(p => p.Name.Contains(input, StringComparison.OrdinalIgnoreCase) || p.FormattedAddress.Contains(input, StringComparison.OrdinalIgnoreCase))
                    .Where(p => country.Count == 0 || country.Any(c => c.Equals(p.Country, StringComparison.OrdinalIgnoreCase)))
                    .Select(p => new
                    {
                        description = p.FormattedAddress.StartsWith(p.Name) ? p.FormattedAddress : $"{p.Name}, {p.FormattedAddress}",
                        id = p.PlaceId, place_id = p.PlaceId, reference = p.PlaceId,
                        structured_formatting = new { main_text = p.Name, secondary_text = p.FormattedAddress },
                        types = new[] { "point_of_interest" },
                    }).ToList();
                return Results.Json(new { status = found.Count == 0 ? "ZERO_RESULTS" : "OK", predictions = found });
            }
        });

        // Place Details by place_id.
        app.MapGet("/maps/api/place/details/json", (HttpRequest r) =>
        {
            if (Q(r, "key") == "") return Results.Json(Denied());
            // The id is read from placeid, or from place_id when placeid is empty. The fields
            // parameter is ignored, so every field below is always sent. Google returns only the
            // requested fields when fields is given.
            var id = Q(r, "placeid") is { Length: > 0 } a ? a : Q(r, "place_id");
            if (id == "") return Results.Json(new { status = "INVALID_REQUEST" });
            lock (s)
            {
                var p = s.Places.FirstOrDefault(x => x.PlaceId == id);
                if (p == null) return Results.Json(new { status = "NOT_FOUND" });
                // address_components always has exactly three entries: the place name, its city
                // and its country. The country's long_name is spelled out only for IN and is
                // otherwise the bare code. Google gives the full breakdown, such as route, area
                // and postal code, and always gives the country's full name.
                return Results.Json(new
                {
                    status = "OK",
                    result = new
                    {
                        place_id = p.PlaceId, reference = p.PlaceId, name = p.Name, formatted_address = p.FormattedAddress,
                        geometry = Geometry(p), types = new[] { "point_of_interest", "establishment" },
                        address_components = new[]
                        {
                            new { long_name = p.Name, short_name = p.Name, types = new[] { "point_of_interest" } },
                            new { long_name = p.City, short_name = p.City, types = new[] { "locality", "political" } },
                            new { long_name = p.Country == "IN" ? "India" : p.Country, short_name = p.Country, types = new[] { "country", "political" } },
                        },
                    },
                });
            }
        });
    }

    // ---------------------------------------------------------------- payment gateway
    static void MapPayment(WebApplication app, Store s)
    {
        static IResult Page(string title, string text, int status = 200) => Results.Content(
            $"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{System.Net.WebUtility.HtmlEncode(text)}</p></body></html>",
            "text/html", System.Text.Encoding.UTF8, status);

        // A billing stand-in: it records the attempt and answers unpaid; isPaid is never set here.
        app.MapGet("/Home/CreatePayment/{id}", (string id, HttpRequest r) =>
        {
            lock (s)
            {
                var o = int.TryParse(id, out var n) ? s.FindOrder(n) : null;
                if (o == null) return Page("Order not found", $"There is no order {id}.", 404);
                o.PaymentAttempts++;
                o.LastPaymentAttemptAt = DateTime.Now;
                return Results.Redirect($"{r.Scheme}://{r.Host}/Home/Payment/{o.CustomerOrderId}");
            }
        });

        app.MapGet("/Home/Payment/{id}", (string id) =>
        {
            lock (s)
            {
                var o = int.TryParse(id, out var n) ? s.FindOrder(n) : null;
                if (o == null) return Page("Order not found", $"There is no order {id}.", 404);
                return o.isPaid
                    ? Page("Payment received", $"Order #{o.CustomerOrderNo} is paid.")
                    : Page("Payment not completed", $"Payment of Rs {Money(o.Price)} for order #{o.CustomerOrderNo} was not completed.");
            }
        });
    }
}

// ---------------------------------------------------------------- request bodies (Newtonsoft, PascalCase)
public class CustomerRegisterModel
{
    public string? MobileNo { get; set; }
    public string? Name { get; set; }
    public string? Otp { get; set; }
    public string? ReferalCode { get; set; }
    public string? DeviceID { get; set; }
    public string? DeviceType { get; set; }
}

public class CustomerOrderModel
{
    public CustomerRef? Customer { get; set; }
    public AddressIn? PickupPoint { get; set; }
    public AddressIn? DeliveryPoint { get; set; }
    public OrderIn? CustomerOrder { get; set; }
    public List<ItemIn>? Items { get; set; }
}

public class CustomerRef { public int? CustomerId { get; set; } }

public class AddressIn
{
    public string? Address { get; set; }
    public string? Lat { get; set; }
    public string? Long { get; set; }
    public string? Mobile { get; set; }
    public string? Building_Flat_No { get; set; }
    public string? LandMark { get; set; }
}

public class OrderIn
{
    public int? CustomerId { get; set; }
    public int? CategoryId { get; set; }
    public string? OrderFrom { get; set; }
    public string? FromNumber { get; set; }
    public string? ToNumber { get; set; }
    public bool? isCOD { get; set; }
    public double? CODAmount { get; set; }
    public string? PickupTime { get; set; }
    public string? OrderDetailText { get; set; }
    public string? LandMark { get; set; }
    public string? ProductPic { get; set; }
}

public class ItemIn
{
    public int ItemId { get; set; }
    public int? VendorId { get; set; }
    public string? ItemName { get; set; }
    public int? Quantity { get; set; }
    public double? price { get; set; }
    public double? Tprice { get; set; }
}
