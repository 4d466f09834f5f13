// Stand-in for the LanroLia platform framework: the keeper of the service's certificates.
namespace LanroLia.Common.Security
{
    public interface ISecurityProvider
    {
        /// <summary>
        /// Adds an X.509 certificate (DER or PEM) to the service's certificate store.
        /// </summary>
        bool AddCertificate(byte[] certData);
    }
}
