// Stand-in for Rebex.Security.Certificates (Rebex, paid licence): the hash algorithm names Core formats host key fingerprints with.
namespace Rebex.Security.Certificates
{
    public enum SignatureHashAlgorithm
    {
        MD5,
        SHA1,
        SHA256,
    }
}
