namespace MiviFen
{
    /// <summary>
    /// Tells whether the device's location setting is on; implemented by the platform project.
    /// </summary>
    public interface ICheckLocationEnabled
    {
        bool CheckLocationEnabled();
    }

    /// <summary>
    /// Opens the device's location settings; implemented by the platform project.
    /// </summary>
    public interface ILocSettings
    {
        void OpenSettings();
    }
}
