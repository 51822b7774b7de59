/*
 * Manages HTTP.sys configuration for a fixed /websockify/ URL on given ports: URL reservations for
 * http or https, SSL certificate bindings on the IPv4 wildcard address, and a listing of both. It
 * also grants the current Windows user read access to a machine certificate's private key file.
 * The port-taking batch methods turn the port list into a list, return on null or empty input,
 * then run their per-port native calls inside HttpApi.CallHttpApi. Native error codes do not
 * throw: each becomes a CertToolError sent through the static Error event, while bad arguments
 * throw ArgumentException. ApplySSlCert, DeleteSSlCert and RegisterHttpUrlAcl chain the lower
 * methods in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace Quavezo.Share.Tools
{
    public static class CertTool
    {
        /// <summary>
        /// Carries one native failure to Error subscribers: the operation label, the port (0 for
        /// the listing walks), and the Win32 code with its system message. ToString gives one line;
        /// for example Operation "UnbindSslCert" and Port 8443 yield "UnbindSslCert port=8443 -&gt;
        /// Win32 &lt;code&gt;: &lt;message&gt;".
        /// </summary>
        public sealed class CertToolError
        {
            public string Operation            { get; set; }
            public int    Port                 { get; set; }
            public int    Win32ErrorCode       { get; set; }
            public string Message              { get; set; }

            public override string ToString()
            {
                return $"{Operation} port={Port} -> Win32 {Win32ErrorCode}: {Message}";
            }
        }
        /// <summary>
        /// Raised synchronously from inside each failed native call. Callers of the public methods
        /// get no exception for these failures, so a caller that needs to know about them must
        /// subscribe before calling. Because the event is static, handlers stay attached for the
        /// life of the process until they are removed.
        /// </summary>
        public static event Action<CertToolError> Error;

        /// <summary>
        /// The Win32Exception is only used to turn the code into its system message text. A
        /// throwing handler is swallowed so logging cannot abort a batch halfway, but it also stops
        /// later handlers of the multicast delegate from seeing that error.
        /// </summary>
        private static void RaiseError(string op, int port, Win32Exception ex)
        {
            try
            {
                Error?.Invoke(new CertToolError
                {
                    Operation     = op,
                    Port          = port,
                    Win32ErrorCode = ex.NativeErrorCode,
                    Message        = ex.Message
                });
            }
            catch
            {
                // разработчоский лог не должен ломать рабочий поток
            }
        }

        /// <summary>
        /// Application id written into every SSL binding this class creates.
        /// </summary>
        private static readonly Guid AppId = new Guid("{9493B489-1C19-46A3-8C60-59C48B0A3A39}");

        /// <summary>
        /// SDDL descriptor attached to each reservation added by AddUrlAcl; the same one is used
        /// for every port and both schemes.
        /// </summary>
        private const string DefaultSddl = "D:(A;;GX;;;S-1-1-0)";

        private const string WebsockifyPath = "/websockify/";


        public static void BindSslCert(string thumbprint, IEnumerable<int> ports)
        {
            if (ports == null) return;

            // Materialized once, so a lazy sequence is enumerated a single time and the count
            // check matches what the loop visits.
            var portList = ports.ToList();
            if (portList.Count == 0) return;

            var hash = ParseThumbprint(thumbprint);

            HttpApi.CallHttpApi(() =>
            {
                foreach (var p in portList)
                    SetSslCertBinding(p, hash, replaceIfExists: true);
            });
        }

        /// <summary>
        /// Removes the SSL binding for each port. Results 0 and 2 both count as done; other codes
        /// go to Error without stopping the loop.
        /// </summary>
        public static void UnbindSslCert(IEnumerable<int> ports)
        {
            if (ports == null) return;

            var portList = ports.ToList();
            if (portList.Count == 0) return;

            HttpApi.CallHttpApi(() =>
            {
                foreach (var p in portList)
                    DeleteSslCertBinding(p);
            });
        }

        /// <summary>
        /// Builds the native SSL record in unmanaged memory and registers it for the given port.
        /// The endpoint buffer and the hash array stay pinned until the finally block because the
        /// record only holds their addresses; freeing them earlier would leave the native call
        /// reading moved or freed memory.
        /// </summary>
        private static void SetSslCertBinding(int port, byte[] hash, bool replaceIfExists)
        {
            var epStruct = HttpApi.CreateSockaddrStructure(new IPEndPoint(IPAddress.Any, port));
            var hashHandle = GCHandle.Alloc(hash, GCHandleType.Pinned);
            IntPtr setPtr = IntPtr.Zero;

            try
            {
                var keyDesc = new HttpApi.HTTP_SERVICE_CONFIG_SSL_KEY(epStruct.AddrOfPinnedObject());
                // The certificate is looked up by its hash in the machine store named MY; check
                // mode, flags and revocation settings stay at zero.
                var paramDesc = new HttpApi.HTTP_SERVICE_CONFIG_SSL_PARAM
                {
                    AppId                       = AppId,
                    DefaultCertCheckMode        = HttpApi.CertCheckModes.None,
                    DefaultFlags                = HttpApi.HTTP_SERVICE_CONFIG_SSL_FLAG.NONE,
                    DefaultRevocationFreshnessTime = 0,
                    DefaultRevocationUrlRetrievalTimeout = 0,
                    pSslCertStoreName           = "MY",
                    pSslHash                    = hashHandle.AddrOfPinnedObject(),
                    SslHashLength               = hash.Length,
                    pDefaultSslCtlIdentifier    = null,
                    pDefaultSslCtlStoreName     = null
                };

                var set = new HttpApi.HTTP_SERVICE_CONFIG_SSL_SET
                {
                    KeyDesc   = keyDesc,
                    ParamDesc = paramDesc
                };

                // The same buffer and size are reused for the set, the delete and the second set,
                // so the delete in the replace path targets exactly the same address and port key.
                int variableSize = Marshal.SizeOf(set);
                setPtr = Marshal.AllocCoTaskMem(variableSize);
                Marshal.StructureToPtr(set, setPtr, false);

                // Сначала пробуем просто установить (чисто, если привязки нет)
                uint ret = HttpApi.HttpSetServiceConfiguration(
                    IntPtr.Zero,
                    HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                    setPtr,
                    variableSize,
                    IntPtr.Zero);

                // Worked case: port 443 already bound to another certificate returns
                // ERROR_ALREADY_EXISTS; with replaceIfExists the old binding is deleted and the
                // set is retried once. Without the flag the code falls to the final check and
                // reports ALREADY_EXISTS as an error.
                if (ret == HttpApi.ERROR_ALREADY_EXISTS && replaceIfExists)
                {
                    // Привязка уже есть — удаляем и заново ставим нужный сертификат
                    ret = HttpApi.HttpDeleteServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                        setPtr,
                        variableSize,
                        IntPtr.Zero);

                    // On any other delete result the old binding stays and the retry is skipped;
                    // returning here still runs the finally block.
                    if (ret != HttpApi.ERROR_SUCCESS && ret != 2)
                    {
                        RaiseError("BindSslCert.replace.delete",
                            port, new Win32Exception((int)ret));
                        return;
                    }

                    ret = HttpApi.HttpSetServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                        setPtr,
                        variableSize,
                        IntPtr.Zero);
                }

                // Covers the first set and the retry alike, so a failed retry is reported under
                // the same label as a plain failure.
                if (ret != HttpApi.ERROR_SUCCESS)
                    RaiseError("BindSslCert", port, new Win32Exception((int)ret));
            }
            finally
            {
                // The record that points into the pinned objects is freed first, then the pins;
                // the checks guard each release.
                if (setPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(setPtr);
                if (hashHandle.IsAllocated) hashHandle.Free();
                if (epStruct.IsAllocated) epStruct.Free();
            }
        }

        /// <summary>
        /// Only KeyDesc is filled, so ParamDesc keeps default values. Result 2 is accepted like
        /// success, so an absent binding is not reported.
        /// </summary>
        private static void DeleteSslCertBinding(int port)
        {
            var epStruct = HttpApi.CreateSockaddrStructure(new IPEndPoint(IPAddress.Any, port));
            IntPtr setPtr = IntPtr.Zero;
            try
            {
                var keyDesc = new HttpApi.HTTP_SERVICE_CONFIG_SSL_KEY(epStruct.AddrOfPinnedObject());
                var set = new HttpApi.HTTP_SERVICE_CONFIG_SSL_SET { KeyDesc = keyDesc };

                int variableSize = Marshal.SizeOf(set);
                setPtr = Marshal.AllocCoTaskMem(variableSize);
                Marshal.StructureToPtr(set, setPtr, false);

                uint ret = HttpApi.HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                    setPtr,
                    variableSize,
                    IntPtr.Zero);

                if (ret != HttpApi.ERROR_SUCCESS && ret != 2)
                    RaiseError("UnbindSslCert",
                        port, new Win32Exception((int)ret));
            }
            finally
            {
                if (setPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(setPtr);
                if (epStruct.IsAllocated) epStruct.Free();
            }
        }


        public static void AddUrlAcl(string scheme, IEnumerable<int> ports)
        {
            if (ports == null) return;

            var portList = ports.ToList();
            if (portList.Count == 0) return;

            ValidateScheme(scheme);

            HttpApi.CallHttpApi(() =>
            {
                foreach (var p in portList)
                {
                    var url = BuildWebsockifyUrl(scheme, p);

                    // A missing reservation is not reported here; other delete failures are
                    // reported, but the add still runs.
                    DeleteUrlAclSingle(scheme, p, url, raiseOnNotFound: false);

                    var keyDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_KEY(url);
                    var paramDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_PARAM(DefaultSddl);
                    var set = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET
                    {
                        KeyDesc   = keyDesc,
                        ParamDesc = paramDesc
                    };

                    int size = Marshal.SizeOf(set);
                    IntPtr setPtr = Marshal.AllocCoTaskMem(size);
                    try
                    {
                        Marshal.StructureToPtr(set, setPtr, false);

                        uint ret = HttpApi.HttpSetServiceConfiguration(
                            IntPtr.Zero,
                            HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                            setPtr,
                            size,
                            IntPtr.Zero);

                        // ALREADY_EXISTS is accepted without a report; in that case the
                        // reservation keeps the descriptor it already had.
                        if (ret != HttpApi.ERROR_SUCCESS && ret != HttpApi.ERROR_ALREADY_EXISTS)
                            RaiseError(
                                $"AddUrlAcl {scheme}",
                                p, new Win32Exception((int)ret));
                    }
                    finally
                    {
                        // DestroyStructure releases memory that StructureToPtr allocated for the
                        // record's reference fields before the buffer itself is freed.
                        Marshal.DestroyStructure(setPtr, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));
                        Marshal.FreeCoTaskMem(setPtr);
                    }
                }
            });
        }

        /// <summary>
        /// Removes the websockify reservation for each port under the given scheme. The scheme is
        /// checked as in AddUrlAcl, a missing reservation is skipped quietly, and other failures go
        /// to Error.
        /// </summary>
        public static void DeleteUrlAcl(string scheme, IEnumerable<int> ports)
        {
            if (ports == null) return;

            var portList = ports.ToList();
            if (portList.Count == 0) return;

            ValidateScheme(scheme);

            HttpApi.CallHttpApi(() =>
            {
                foreach (var p in portList)
                    DeleteUrlAclSingle(
                        scheme, p, BuildWebsockifyUrl(scheme, p),
                        raiseOnNotFound: false);
            });
        }

        /// <summary>
        /// Deletes one reservation by URL. Result 2 returns quietly when raiseOnNotFound is false,
        /// which both callers pass; with true it is reported like any other non-zero code. Scheme
        /// and port only label the error.
        /// </summary>
        private static void DeleteUrlAclSingle(
            string scheme,
            int port,
            string url,
            bool raiseOnNotFound)
        {
            var keyDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_KEY(url);
            var set     = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET { KeyDesc = keyDesc };

            int size = Marshal.SizeOf(set);
            IntPtr setPtr = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.StructureToPtr(set, setPtr, false);

                uint ret = HttpApi.HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                    setPtr,
                    size,
                    IntPtr.Zero);

                if (ret == 2 && !raiseOnNotFound)
                    return;                                                  

                if (ret != HttpApi.ERROR_SUCCESS)
                    RaiseError(
                        $"DeleteUrlAcl {scheme}",
                        port, new Win32Exception((int)ret));
            }
            finally
            {
                Marshal.DestroyStructure(setPtr, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(setPtr);
            }
        }


        /// <summary>
        /// Result of ListWebsockifyRegistrations. Every list starts empty, so a fresh instance
        /// never holds null. A port can appear more than once when several matching entries share
        /// it.
        /// </summary>
        public sealed class WebsockifyRegistrations
        {
            public IReadOnlyList<int> HttpUrlAclPorts  { get; set; } = Array.Empty<int>();
            public IReadOnlyList<int> HttpsUrlAclPorts { get; set; } = Array.Empty<int>();
            public IReadOnlyList<int> SslCertPorts     { get; set; } = Array.Empty<int>();
        }

        private static readonly Regex WebsockifyUrlRegex = new Regex(
            @"^(?<scheme>https?)://(?<host>\+|\*|[^:/]+):(?<port>\d+)/websockify/?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Lists websockify reservations by scheme, plus the SSL bindings whose port matches a
        /// reservation of either scheme. The URL walk must finish first because its ports build the
        /// filter for the SSL walk. Only the port is compared, so a binding on any IP address with
        /// a reserved port counts.
        /// </summary>
        public static WebsockifyRegistrations ListWebsockifyRegistrations()
        {
            var httpPorts  = new List<int>();
            var httpsPorts = new List<int>();
            var sslPorts   = new List<int>();

            HttpApi.CallHttpApi(() =>
            {
                EnumerateUrlAcls(url =>
                {
                    var m = WebsockifyUrlRegex.Match(url ?? string.Empty);
                    if (!m.Success)
                        return;

                    // A digit run too large for int, such as 99999999999, fails TryParse and the
                    // entry is skipped.
                    if (!int.TryParse(m.Groups["port"].Value, out int port))
                        return;

                    // Lowercased because the regex ignores case, so "HTTPS" lands in the https
                    // list.
                    var sch = m.Groups["scheme"].Value.ToLowerInvariant();
                    if (sch == "http")
                        httpPorts.Add(port);
                    else if (sch == "https")
                        httpsPorts.Add(port);
                });

                var ourPorts = new HashSet<int>(httpPorts.Concat(httpsPorts));
                EnumerateSslCerts(ep =>
                {
                    if (ourPorts.Contains(ep.Port))
                        sslPorts.Add(ep.Port);
                });
            });

            return new WebsockifyRegistrations
            {
                HttpUrlAclPorts  = httpPorts,
                HttpsUrlAclPorts = httpsPorts,
                SslCertPorts     = sslPorts
            };
        }

        /// <summary>
        /// Walks all URL reservations with QueryNext, using the token as the index of the entry to
        /// fetch: 0, 1, 2 and so on. Each round probes with no buffer to learn the size, then
        /// allocates and reads. Code 259 ends the walk normally; any other unexpected result is
        /// reported with port 0 and also ends it, so later entries are not listed.
        /// </summary>
        private static void EnumerateUrlAcls(Action<string> onUrl)
        {
            uint token = 0;
            while (true)
            {
                // The key's URL is null because with QueryNext the token, not the URL, selects the
                // entry.
                var keyDesc = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_KEY(null);
                var query = new HttpApi.HTTP_SERVICE_CONFIG_URLACL_QUERY
                {
                    QueryDesc = HttpApi.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext,
                    KeyDesc   = keyDesc,
                    dwToken   = token
                };

                int queryLen = Marshal.SizeOf(query);
                IntPtr queryPtr = Marshal.AllocCoTaskMem(queryLen);
                IntPtr outputPtr = IntPtr.Zero;

                try
                {
                    Marshal.StructureToPtr(query, queryPtr, false);

                    int returnLength = 0;
                    // Probe for size
                    uint r = HttpApi.HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                        queryPtr, queryLen,
                        IntPtr.Zero, 0,
                        out returnLength,
                        IntPtr.Zero);

                    if (r == 259)               // ERROR_NO_MORE_ITEMS
                        break;

                    if (r == HttpApi.ERROR_INSUFFICIENT_BUFFER)
                    {
                        outputPtr = Marshal.AllocCoTaskMem(returnLength);
                        r = HttpApi.HttpQueryServiceConfiguration(
                            IntPtr.Zero,
                            HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                            queryPtr, queryLen,
                            outputPtr, returnLength,
                            out returnLength,
                            IntPtr.Zero);

                        if (r != HttpApi.ERROR_SUCCESS)
                        {
                            RaiseError("ListUrlAcls", 0, new Win32Exception((int)r));
                            break;
                        }

                        var set = (HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET)
                            Marshal.PtrToStructure(outputPtr,
                                typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_SET));

                        onUrl(set.KeyDesc.pUrlPrefix);
                        // continue leaves the try, so the finally block frees this round's buffers
                        // before the next token is queried.
                        token++;
                        continue;
                    }

                    RaiseError("ListUrlAcls", 0, new Win32Exception((int)r));
                }
                finally
                {
                    Marshal.DestroyStructure(queryPtr, typeof(HttpApi.HTTP_SERVICE_CONFIG_URLACL_QUERY));
                    Marshal.FreeCoTaskMem(queryPtr);
                    if (outputPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(outputPtr);
                }
                // Every path that does not continue reaches this break, errors included, so a
                // failing token ends the loop instead of repeating it.
                break;
            }
        }

        /// <summary>
        /// Same token walk as EnumerateUrlAcls, over SSL bindings, passing each binding's IP
        /// endpoint to the callback.
        /// </summary>
        private static void EnumerateSslCerts(Action<IPEndPoint> onEndpoint)
        {
            uint token = 0;
            while (true)
            {
                var query = new HttpApi.HTTP_SERVICE_CONFIG_SSL_QUERY
                {
                    QueryDesc = HttpApi.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext,
                    dwToken   = token
                };

                int queryLen = Marshal.SizeOf(query);
                IntPtr queryPtr = Marshal.AllocCoTaskMem(queryLen);
                IntPtr outputPtr = IntPtr.Zero;

                try
                {
                    Marshal.StructureToPtr(query, queryPtr, false);

                    int returnLength = 0;
                    uint r = HttpApi.HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                        queryPtr, queryLen,
                        IntPtr.Zero, 0,
                        out returnLength,
                        IntPtr.Zero);

                    if (r == 259)
                        break;

                    if (r == HttpApi.ERROR_INSUFFICIENT_BUFFER)
                    {
                        outputPtr = Marshal.AllocCoTaskMem(returnLength);
                        r = HttpApi.HttpQueryServiceConfiguration(
                            IntPtr.Zero,
                            HttpApi.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                            queryPtr, queryLen,
                            outputPtr, returnLength,
                            out returnLength,
                            IntPtr.Zero);

                        if (r != HttpApi.ERROR_SUCCESS)
                        {
                            RaiseError("ListSslCerts", 0, new Win32Exception((int)r));
                            break;
                        }

                        var set = (HttpApi.HTTP_SERVICE_CONFIG_SSL_SET)
                            Marshal.PtrToStructure(outputPtr,
                                typeof(HttpApi.HTTP_SERVICE_CONFIG_SSL_SET));

                        // The catch also covers the callback, so an exception thrown by onEndpoint
                        // is dropped and the walk goes on.
                        try
                        {
                            // An entry whose sockaddr cannot be read is skipped silently so one
                            // odd binding does not stop the walk.
                            onEndpoint(HttpApi.ReadSockaddrStructure(set.KeyDesc.pIpPort));
                        } 
                        catch { }

                        token++;
                        continue;
                    }

                    RaiseError("ListSslCerts", 0, new Win32Exception((int)r));
                }
                finally
                {
                    Marshal.FreeCoTaskMem(queryPtr);
                    if (outputPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(outputPtr);
                }
                break;
            }
        }

        /// <summary>
        /// Switches the ports to HTTPS: it removes both reservations, reserves the https URL, drops
        /// any old binding, then binds the thumbprint. The explicit unbind means the bind usually
        /// does not need its replace path. The thumbprint is parsed only in the last step, so an
        /// invalid one throws after the https reservation exists and the old binding is gone. Null
        /// ports become an empty list, so every step returns at once.
        /// </summary>
        public static void ApplySSlCert(string thumbprint, IEnumerable<int> ports)
        {
            // Materialized once, so every step sees the same ports even if the source would yield
            // different items on another pass.
            var ownedPorts = ports?.ToList() ?? new List<int>();

            DeleteUrlAcl("http", ownedPorts);
            DeleteUrlAcl("https", ownedPorts);

            AddUrlAcl("https", ownedPorts);
            UnbindSslCert(ownedPorts);
            BindSslCert(thumbprint, ownedPorts);
        }

        /// <summary>
        /// Removes both URL reservations and the SSL binding for each port. Failures are only
        /// reported through Error, so the remaining steps still run.
        /// </summary>
        public static void DeleteSSlCert(IEnumerable<int> ports)
        {
            var ownedPorts = ports?.ToList() ?? new List<int>();

            DeleteUrlAcl("https", ownedPorts);
            DeleteUrlAcl("http", ownedPorts);
            UnbindSslCert(ownedPorts);
        }

        /// <summary>
        /// Re-creates the http reservation with DefaultSddl for each port; https reservations and
        /// SSL bindings are left as they are.
        /// </summary>
        public static void RegisterHttpUrlAcl(IEnumerable<int> ports)
        {
            var ownedPorts = ports?.ToList() ?? new List<int>();

            DeleteUrlAcl("http", ownedPorts);
            AddUrlAcl("http", ownedPorts);
        }

        private static string BuildWebsockifyUrl(string scheme, int port)
            => $"{scheme}://+:{port}{WebsockifyPath}";

        /// <summary>
        /// The check is case-sensitive, so every URL built from a checked scheme is lowercase.
        /// </summary>
        private static void ValidateScheme(string scheme)
        {
            if (scheme != "http" && scheme != "https")
                throw new ArgumentException(
                    $"scheme must be 'http' or 'https', got '{scheme}'", nameof(scheme));
        }

        /// <summary>
        /// Keeps only hex digits and uppercases them, so "ab:cd ef" becomes "ABCDEF"; null becomes
        /// empty.
        /// </summary>
        private static string SanitizeThumbprint(string s)
            => Regex.Replace(s ?? "", "[^0-9A-Fa-f]", "").ToUpperInvariant();

        /// <summary>
        /// Turns the cleaned hex into bytes two characters at a time: "ABCDEF" gives 0xAB, 0xCD,
        /// 0xEF. Empty or odd-length input such as "ABC" throws ArgumentException quoting the
        /// original text.
        /// </summary>
        private static byte[] ParseThumbprint(string thumbprint)
        {
            var cleaned = SanitizeThumbprint(thumbprint);
            if (cleaned.Length == 0 || cleaned.Length % 2 != 0)
                throw new ArgumentException(
                    $"Invalid thumbprint: '{thumbprint}'", nameof(thumbprint));

            byte[] bytes = new byte[cleaned.Length / 2];
            for (int i = 0; i < cleaned.Length; i += 2)
                bytes[i / 2] = Convert.ToByte(cleaned.Substring(i, 2), 16);
            return bytes;
        }


        /// <summary>
        /// Finds the certificate with this thumbprint in the machine's personal store, locates its
        /// private key file and adds a Read allow rule for the current Windows user. It returns
        /// false with a message in error instead of throwing, and for an exception it stores the
        /// full exception text. Only the first matching certificate is handled. An odd-length
        /// thumbprint is not rejected here; it simply matches nothing.
        /// </summary>
        public static bool GrantPrivateKeyAccessToCurrentUser(
            string thumbprint, out string error)
        {
            error = null;
            string cleaned = SanitizeThumbprint(thumbprint);
            if (string.IsNullOrEmpty(cleaned))
            {
                error = "Пустой thumbprint";
                return false;
            }

            try
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    // Opened without write access; only the key file's ACL changes, not the store.
                    store.Open(OpenFlags.OpenExistingOnly);
                    var certs = store.Certificates.GetEnumerator();
                    while (certs.MoveNext())
                    {
                        var cert = certs.Current;
                        // Compared with the cleaned value and ignoring case, so spaces or colons
                        // in the input do not prevent a match.
                        if (!string.Equals(cert.Thumbprint, cleaned, StringComparison.OrdinalIgnoreCase))
                            continue;

                        string keyFilePath = TryResolvePrivateKeyFilePath(
                            cert, out string internalError);

                        if (keyFilePath == null)
                        {
                            // internalError is null when no probe threw but no key file was found,
                            // hence the fallback text.
                            error = internalError ?? "Не удалось определить файл приватного ключа";
                            return false;
                        }

                        return GrantReadAccessToFile(
                            keyFilePath, WindowsIdentity.GetCurrent().User, out error);
                    }
                }

                error = $"Сертификат {cleaned} не найден в LocalMachine\\My";
                return false;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Looks for the key file in two ways and returns the first path that exists on disk, or
        /// null. The CSP probes use the container's unique name under the machine key folder; the
        /// CNG probe uses the key's unique name under the CNG key folder. A failing CSP probe does
        /// not stop the CNG one, and their exception texts are joined into error with " | ".
        /// </summary>
        private static string TryResolvePrivateKeyFilePath(
            X509Certificate2 cert, out string error)
        {
            error = null;

            try
            {
                // For a key that is not a CSP RSA key the cast gives null and the method moves on
                // to the next probe.
                var rsa = cert.PrivateKey as System.Security.Cryptography.RSACryptoServiceProvider;
                if (rsa != null)
                {
                    string uniqueName = rsa.CspKeyContainerInfo.UniqueKeyContainerName;
                    if (!string.IsNullOrEmpty(uniqueName))
                    {
                        string path = Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Microsoft", "Crypto", "RSA", "MachineKeys"),
                            uniqueName);
                        if (File.Exists(path))
                            return path;
                    }
                }

                var dsa = cert.PrivateKey as System.Security.Cryptography.DSACryptoServiceProvider;
                if (dsa != null)
                {
                    string uniqueName = dsa.CspKeyContainerInfo.UniqueKeyContainerName;
                    if (!string.IsNullOrEmpty(uniqueName))
                    {
                        string path = Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Microsoft", "Crypto", "RSA", "MachineKeys"),
                            uniqueName);
                        if (File.Exists(path))
                            return path;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "CSP probe failed: " + ex.Message;
            }

            try
            {
                // A CNG key file is found through the key's unique name in the CNG key directory.
                // The directory itself is never returned, so no grant reaches the other keys.
                string cngDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Microsoft", "Crypto", "Keys");
                // RSA is tried first, then ECDSA; a key that is neither leaves cngKey null, so no
                // path is built and null is returned.
                var cngKey = (cert.GetRSAPrivateKey() as System.Security.Cryptography.RSACng)?.Key
                          ?? (cert.GetECDsaPrivateKey() as System.Security.Cryptography.ECDsaCng)?.Key;
                string cngPath = cngKey?.UniqueName == null ? null : Path.Combine(cngDir, cngKey.UniqueName);
                if (cngPath != null && File.Exists(cngPath))
                    return cngPath;
            }
            catch (Exception ex)
            {
                error = (error == null ? "" : error + " | ")
                      + "CNG probe failed: " + ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Adds an Allow Read rule for sid to the path's current ACL and writes it back, keeping
        /// the rules already there. For a directory the rule carries ObjectInherit, so files inside
        /// receive it too. It returns false with a message when the path does not exist or when
        /// reading or writing the ACL throws.
        /// </summary>
        private static bool GrantReadAccessToFile(
            string path, SecurityIdentifier sid, out string error)
        {
            error = null;
            try
            {
                // A path can be a file or a directory.
                if (File.Exists(path))
                {
                    var sec = File.GetAccessControl(path);
                    sec.AddAccessRule(
                        new FileSystemAccessRule(sid,
                            FileSystemRights.Read,
                            AccessControlType.Allow));
                    File.SetAccessControl(path, sec);
                    return true;
                }
                else if (Directory.Exists(path))
                {
                    var sec = Directory.GetAccessControl(path);
                    sec.AddAccessRule(
                        new FileSystemAccessRule(sid,
                            FileSystemRights.Read,
                            InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow));
                    Directory.SetAccessControl(path, sec);
                    return true;
                }

                error = $"Path not found: {path}";
                return false;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }
    }
}
