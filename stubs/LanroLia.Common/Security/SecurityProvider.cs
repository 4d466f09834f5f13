// Stand-in for the LanroLia platform framework: certificates kept in the current user's personal store.
using System.Security.Cryptography.X509Certificates;

namespace LanroLia.Common.Security
{
    internal sealed class SecurityProvider : ISecurityProvider
    {
        /// <inheritdoc />
        public bool AddCertificate(byte[] certData)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            using (var certificate = X509CertificateLoader.LoadCertificate(certData))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                return true;
            }
        }
    }
}
