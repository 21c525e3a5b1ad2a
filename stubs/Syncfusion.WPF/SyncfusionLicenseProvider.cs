// Stand-in for Syncfusion.Licensing (paid, not served). The app's call stays as it is; no key is made or checked here:
// the call is accepted and does nothing else.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
