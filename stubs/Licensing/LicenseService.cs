// Stand-in for the maker's licensing library (Dratanor.Licensing): its licence service answers the user's licence
// level from the maker's licence server. That server can't be reached from here, so this stand-in always refuses:
// the user holds no licence, and every check for a higher level fails.
namespace Dratanor.Licensing.Common.Constants
{
    public static class LicensingGlobalConstants
    {
        public const string LicenseLevelNoLicense = "NoLicense";
        public const string LicenseLevelProfessional = "Professional";
    }
}

namespace Dratanor.Licensing
{
    using Dratanor.Licensing.Common.Constants;

    public interface ILicenseService
    {
        bool ValidateLicenseLevel(string licenseLevel);
    }

    public sealed class LicenseService : ILicenseService
    {
        public bool ValidateLicenseLevel(string licenseLevel) => licenseLevel == LicensingGlobalConstants.LicenseLevelNoLicense;
    }
}
