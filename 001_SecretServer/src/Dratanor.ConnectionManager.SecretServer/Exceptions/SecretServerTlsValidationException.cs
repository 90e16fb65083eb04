/*
 * Reports that TLS certificate chain validation failed, with a fixed message telling the user how
 * to proceed.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerTlsValidationException : ConnectionManagerException
    {
        /// <summary>
        /// Paragraphs are separated by \r\n breaks; for self-signed certificates the text points to
        /// the site edit dialog's option to ignore TLS validation errors.
        /// </summary>
        public SecretServerTlsValidationException() : base("Could not validate the Dratanor Server's TLS certificate, as one of the certificates in the chain is untrusted. "
            + "Please contact the authority that issued your server certificates."
            + "\r\n\r\n"
            + "In the rare case of using a self-signed certificate for your Dratanor Server, "
            + "as of Connection Manager v1.7.2 \r\nthere is now a checkbox "
            + "in the site 'edit' dialog to 'Ignore TLS validation errors'."
            + "\r\nEnable this, and save.")
        {
        }
    }
}
