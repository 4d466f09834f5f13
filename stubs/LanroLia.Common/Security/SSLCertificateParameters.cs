// Stand-in for the LanroLia platform framework: subject of the service's self-signed certificate.
namespace LanroLia.Common.Security
{
    public class SSLCertificateParameters
    {
        public string CommonName { get; set; }
        public string StateOrProvinceName { get; set; }
        public string CountryName { get; set; }
        public string EmailAddress { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationalUnitName { get; set; }
    }
}
