/*
 * Runs CertTool against the machine's real HTTP configuration store. It makes https reservations
 * with SSL bindings plus an http reservation, checks which ports ListWebsockifyRegistrations
 * reports, then deletes them all. Errors are collected through CertTool's static Error event,
 * which RecordErrors listens to only while its action runs. Other tests check that bad arguments
 * throw ArgumentException, that empty or null port lists do nothing, and that a failed private-key
 * grant explains itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Quavezo.Share.Tools;
using Xunit;

namespace Quavezo.Tests
{
    public class CertToolTests
    {
        private const string Thumbprint = "0A:1B:2C:3D:4E:5F:60:71:82:93:A4:B5:C6:D7:E8:F9:0A:1B:2C:3D";

        private static List<CertTool.CertToolError> RecordErrors(Action action)
        {
            var errors = new List<CertTool.CertToolError>();
            Action<CertTool.CertToolError> handler = errors.Add;
            CertTool.Error += handler;
            try
            {
                action();
            }
            finally
            {
                // Unsubscribing in finally keeps the static event from collecting errors into a
                // list from a finished test.
                CertTool.Error -= handler;
            }
            return errors;
        }

        [Fact]
        public void Reservations_and_bindings_are_made_listed_and_removed()
        {
            var ports = new[] { 16901, 16902 };

            var errors = RecordErrors(() =>
            {
                CertTool.ApplySSlCert(Thumbprint, ports);
                // A second hash on port 16901 must still leave one entry for that port: a
                // duplicate would make the SslCertPorts comparison below fail.
                CertTool.BindSslCert("ffeeddccbbaa99887766554433221100ffeeddcc", new[] { 16901 });
                CertTool.RegisterHttpUrlAcl(new[] { 16903 });
                // Made without CertTool and with a path after the port, so the listing must leave
                // it out: HttpUrlAclPorts holds only 16903.
                ReserveUrl("http://+:16904/other/");
            });

            Assert.Empty(errors);
            var registrations = CertTool.ListWebsockifyRegistrations();
            Assert.Equal(ports, registrations.HttpsUrlAclPorts);
            // SSL ports are sorted before comparing because their order is not fixed; the
            // reservation lists are compared in the order returned.
            Assert.Equal(ports, registrations.SslCertPorts.OrderBy(port => port));
            Assert.Equal(new[] { 16903 }, registrations.HttpUrlAclPorts);

            errors = RecordErrors(() =>
            {
                CertTool.DeleteSSlCert(ports);
                CertTool.DeleteUrlAcl("http", new[] { 16903 });
            });

            Assert.Empty(errors);
            registrations = CertTool.ListWebsockifyRegistrations();
            Assert.Empty(registrations.HttpsUrlAclPorts);
            Assert.Empty(registrations.HttpUrlAclPorts);
            Assert.Empty(registrations.SslCertPorts);
        }

        [Fact]
        public void Bad_arguments_throw_before_any_call_and_no_ports_do_nothing()
        {
            // Upper-case "HTTPS" is rejected like "ftp", so the scheme must match exactly; "xyz"
            // and "ABC" are both refused as thumbprints.
            Assert.Throws<ArgumentException>(() => CertTool.AddUrlAcl("HTTPS", new[] { 16905 }));
            Assert.Throws<ArgumentException>(() => CertTool.DeleteUrlAcl("ftp", new[] { 16905 }));
            Assert.Throws<ArgumentException>(() => CertTool.BindSslCert("xyz", new[] { 16905 }));
            Assert.Throws<ArgumentException>(() => CertTool.BindSslCert("ABC", new[] { 16905 }));

            // The same bad values with an empty or null port list return quietly: nothing is
            // checked when there is nothing to apply.
            CertTool.BindSslCert("xyz", new int[0]);
            CertTool.AddUrlAcl("bad", null);
            CertTool.ApplySSlCert("xyz", null);

            var registrations = CertTool.ListWebsockifyRegistrations();
            Assert.DoesNotContain(16905, registrations.HttpsUrlAclPorts);
        }

        [Fact]
        public void Private_key_access_reports_what_it_cannot_find()
        {
            Assert.False(CertTool.GrantPrivateKeyAccessToCurrentUser(" : ", out string error));
            Assert.False(string.IsNullOrEmpty(error));

            // Opening for ReadWrite without OpenExistingOnly creates LocalMachine\My if it is
            // missing, so the failure below concerns the certificate rather than the store.
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                store.Open(OpenFlags.ReadWrite);

            Assert.False(CertTool.GrantPrivateKeyAccessToCurrentUser(Thumbprint, out error));
            // The message shows the thumbprint with its colons removed.
            Assert.Contains("0A1B2C3D4E5F60718293A4B5C6D7E8F90A1B2C3D", error);
            Assert.Contains("LocalMachine\\My", error);
        }

        /// <summary>
        /// A reservation that is not websockify's, made as another program would.
        /// </summary>
        private static void ReserveUrl(string url)
        {
            HttpApi.CallHttpApi(() =>
            {
                var set = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET
                {
                    KeyDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_KEY(url),
                    ParamDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_PARAM("D:(A;;GX;;;S-1-1-0)")
                };
                int size = Marshal.SizeOf(set);
                IntPtr setPtr = Marshal.AllocCoTaskMem(size);
                Marshal.StructureToPtr(set, setPtr, false);
                Assert.Equal(HttpApi.ERROR_SUCCESS, HttpApi.HttpSetServiceConfiguration(
                    IntPtr.Zero, HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, setPtr, size, IntPtr.Zero));
                // Frees the strings that StructureToPtr allocated for the LPWStr fields before the
                // block itself is freed.
                Marshal.DestroyStructure(setPtr, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(setPtr);
            });
        }
    }
}
