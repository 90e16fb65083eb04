/*
 * Contract for fetching the user's certificate, or one chosen by thumbprint.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
  public interface IUserCertificateProvider
  {
    X509Certificate2 GetUserCertificate();
    X509Certificate2 GetCertByThumbprint(string thumbprint);
  }
}
