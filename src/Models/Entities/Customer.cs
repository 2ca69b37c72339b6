namespace MiviFen.Models.Entities
{
    /// <summary>
    /// The signed-in customer, kept as JSON in Properties["UserData"].
    /// </summary>
    public class Customer
    {
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string MobileNo { get; set; }
    }

    /// <summary>
    /// The sign-up request body of Agent/CreateCustomer.
    /// </summary>
    public class CustomerRegisterModel
    {
        public string MobileNo { get; set; }
        public string Name { get; set; }
        public string Otp { get; set; }
        public string ReferalCode { get; set; }
        public string DeviceID { get; set; }
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// The answer of Agent/VerifyMobileNo; the app reads none of its fields.
    /// </summary>
    public class OTPMobileVerification
    {
    }
}
