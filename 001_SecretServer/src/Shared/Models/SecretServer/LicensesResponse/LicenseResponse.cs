using System;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Only LicenseEndDate is nullable; both flags read false when absent, so a missing answer
    /// looks the same as an unlicensed one.
    /// </summary>
    public class LicenseResponse
    {

        // Summary:
        //     Gets or Sets IsLicensed
        public bool IsLicensed { get; set; }

        // Summary:
        //     Gets or Sets IsTrial
        public bool IsTrial { get; set; }

      
        // Summary:
        //     Gets or Sets LicenseEndDate
        public DateTime? LicenseEndDate { get; set; }
    }
}
