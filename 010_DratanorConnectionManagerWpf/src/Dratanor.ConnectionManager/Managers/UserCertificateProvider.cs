/*
 * Finds a client certificate in the current user's personal certificate store. Either the user
 * picks one in the standard selection dialog, or it is found by thumbprint. Both methods return
 * null when no certificate is chosen or found.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dratanor.ConnectionManager.Common.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public class UserCertificateProvider : IUserCertificateProvider
    {
        public X509Certificate2 GetUserCertificate()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Single-selection dialog. Cancelling returns an empty collection, so FirstOrDefault
            // yields null.
            return X509Certificate2UI.SelectFromCollection(store.Certificates,
                    "Select Certificate", "Choose a client certificate to authenticate.",
                    X509SelectionFlag.SingleSelection).OfType<X509Certificate2>()
                .FirstOrDefault();
        }

        public X509Certificate2 GetCertByThumbprint(string thumbprint)
        {
            // Spaces are removed and letters upper-cased on both sides, so "ab cd 12" matches a
            // stored "ABCD12".
            thumbprint = thumbprint.Replace(" ", "").ToUpperInvariant();
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);

                return store.Certificates.Cast<X509Certificate2>()
                    .FirstOrDefault(c => c.Thumbprint?.Replace(" ", "").ToUpperInvariant() == thumbprint);
            }
        }
    }
}
