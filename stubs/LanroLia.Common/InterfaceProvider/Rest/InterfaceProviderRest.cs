// Stand-in for the LanroLia platform framework: the REST interface provider component, a Kestrel web host.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LanroLia.Common.ComponentModel;
using LanroLia.Common.InterfaceProvider.Rest.Configuration;
using LanroLia.Common.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace LanroLia.Common.InterfaceProvider.Rest
{
    /// <summary>
    /// Serves the REST API on the HTTP port and, with a self-signed certificate, the HTTPS port.
    /// </summary>
    public abstract class InterfaceProviderRest : PlatformComponent
    {
        protected IPlatform _platform;
        private IHost _webHost;

        protected InterfaceProviderRest(ComponentInfo info) : base(info)
        {
        }

        protected abstract InterfaceProviderRestSettings LoadSettings(IPlatform platform);

        protected abstract IWebHostBuilder ConfigureAspCore(IWebHostBuilder webHost, InterfaceProviderRestSettings settings);

        /// <summary>
        /// Address to listen on: this machine's first IPv4 address, loopback when it has none.
        /// </summary>
        protected virtual IPAddress GetCurrentIp()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
        }

        protected override bool OnInitialize(IPlatform platform)
        {
            _platform = platform;
            var settings = LoadSettings(platform);
            var ip = GetCurrentIp();
            var certificate = CreateCertificate(platform.Services.GetService<SSLCertificateParameters>() ?? new SSLCertificateParameters(), ip);

            _webHost = new HostBuilder()
                .ConfigureWebHost(webHost => ConfigureAspCore(webHost
                    .UseContentRoot(settings.LocalPath)
                    .UseKestrel(options =>
                    {
                        options.Listen(ip, settings.API_port);
                        options.Listen(ip, settings.API_SSL_port, listen => listen.UseHttps(certificate));
                    }), settings))
                .Build();
            _webHost.StartAsync().GetAwaiter().GetResult();
            Logger?.Info($"REST interface listens on http://{ip}:{settings.API_port} and https://{ip}:{settings.API_SSL_port}");
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _webHost != null)
            {
                _webHost.StopAsync().GetAwaiter().GetResult();
                _webHost.Dispose();
                _webHost = null;
            }

            base.Dispose(disposing);
        }

        private static X509Certificate2 CreateCertificate(SSLCertificateParameters parameters, IPAddress ip)
        {
            var subject = new X500DistinguishedNameBuilder();
            subject.AddCommonName(parameters.CommonName ?? Dns.GetHostName());
            if (parameters.StateOrProvinceName != null) subject.AddStateOrProvinceName(parameters.StateOrProvinceName);
            if (parameters.CountryName != null) subject.AddCountryOrRegion(parameters.CountryName);
            if (parameters.EmailAddress != null) subject.AddEmailAddress(parameters.EmailAddress);
            if (parameters.OrganizationName != null) subject.AddOrganizationName(parameters.OrganizationName);
            if (parameters.OrganizationalUnitName != null) subject.AddOrganizationalUnitName(parameters.OrganizationalUnitName);

            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest(subject.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(ip);
                names.AddDnsName("localhost");
                names.AddDnsName(Dns.GetHostName());
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }
}
