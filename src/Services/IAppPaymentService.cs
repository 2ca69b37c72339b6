namespace MiviFen.Services
{
    /// <summary>
    /// Opens a UPI payment app; implemented by the platform project.
    /// </summary>
    public interface IAppPaymentService
    {
        void GooglePay(string amount);
        void PhonePay(string amount);
        void BhimPay(string amount);
    }
}
