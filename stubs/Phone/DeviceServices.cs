// The phone stand-in (platform, screen, touch), not a real platform: the DependencyService
// implementations an Android platform project of this app would register, answering for the
// stand-in phone (StandIn.PhoneDevice): its location setting, its settings screen, and no UPI
// payment app installed.
using MiviFen.Services;
using StandIn;

namespace MiviFen.Phone
{
    // Whether the device's location setting is on (`location off|on`).
    sealed class PhoneLocationCheck : ICheckLocationEnabled
    {
        public bool CheckLocationEnabled() => PhoneDevice.LocationOn;
    }

    // Opens the system's location settings; the user sees them and comes back (`location on`
    // turns the setting on).
    sealed class PhoneLocationSettings : ILocSettings
    {
        public void OpenSettings() => PhoneHost.Current?.Notice("opened: location settings");
    }

    // A phone with no UPI app: each request says so.
    sealed class PhoneWithoutUpiApp : IAppPaymentService
    {
        public void GooglePay(string amount) => Say("GooglePay", amount);

        public void PhonePay(string amount) => Say("PhonePay", amount);

        public void BhimPay(string amount) => Say("BhimPay", amount);

        static void Say(string app, string amount)
            => PhoneHost.Current?.Notice($"{app}({amount}): no UPI app on this phone");
    }
}
