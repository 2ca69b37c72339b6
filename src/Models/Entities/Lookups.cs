using System.Collections.Generic;

namespace MiviFen.Models.Entities
{
    /// <summary>
    /// A package category.
    /// </summary>
    public class Category
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// The answer of ApplyAndCancelCoupon: the rupees taken off the order.
    /// </summary>
    public class Coupon
    {
        public double Discount { get; set; }
    }

    /// <summary>
    /// A notification of the customer.
    /// </summary>
    public class CouponLogs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// An offer banner.
    /// </summary>
    public class Marketing
    {
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// The wallet balance (as text) and its ledger rows.
    /// </summary>
    public class CustomerWalletLogModel
    {
        public string WalletAmount { get; set; }
        public List<CustomerWalletLog> WalletLogs { get; set; }
    }

    /// <summary>
    /// One wallet ledger row. ColorText is a colour name such as "Green" or "Red": the binding to
    /// Label.TextColor converts it through Xamarin.Forms' ColorTypeConverter.
    /// </summary>
    public class CustomerWalletLog
    {
        public string TextLabel { get; set; }
        public string Transactiondate { get; set; }
        public string Symbol { get; set; }
        public double Amount { get; set; }
        public string ColorText { get; set; }
    }

    /// <summary>
    /// The latest app version for a platform and where to get it.
    /// </summary>
    public class VersionApp
    {
        public string LatestVersion { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// The body of Lookup/CrashReportLogs.
    /// </summary>
    public class CrashReport
    {
        public string OS { get; set; }
        public string DeviceLanguage { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string OsVersion { get; set; }
        public string AppVersion { get; set; }
        public string Screen { get; set; }
        public string Method { get; set; }
        public string ErrorMessage { get; set; }
        public string UserId { get; set; }
        public string StackError { get; set; }
    }
}
