/*
 * Declares the httpapi.dll service-configuration functions and their struct layouts for adding,
 * deleting and querying URL reservations and SSL certificate bindings. Work is wrapped in
 * CallHttpApi, which starts the API in configuration mode and always terminates it afterwards.
 * Callers marshal the structs into unmanaged memory themselves. IP endpoints pass in and out as
 * raw sockaddr bytes through CreateSockaddrStructure and ReadSockaddrStructure.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Quavezo.Share.Tools
{
    /// <summary>
    /// The configuration calls of the HTTP Server API (httpapi.dll) that CertTool uses, with the
    /// structs laid out as in http.h.
    /// </summary>
    internal static class HttpApi
    {
        public const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// HttpQueryServiceConfiguration returns this when the output buffer is too small;
        /// pReturnLength then gives the size needed, so the call can be repeated with a larger
        /// buffer.
        /// </summary>
        public const uint ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// HttpSetServiceConfiguration returns this when a record for the key already exists; the
        /// old record has to be deleted before a new one can be set.
        /// </summary>
        public const uint ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Starts only the configuration functions, not request handling; HttpTerminate must be
        /// given the same flag.
        /// </summary>
        public const uint HTTP_INITIALIZE_CONFIG = 0x00000002;

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr pReserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpTerminate(uint flags, IntPtr pReserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpSetServiceConfiguration(
            IntPtr serviceHandle,
            HTTP_SERVICE_CONFIG_ID configId,
            IntPtr pConfigInformation,
            int configInformationLength,
            IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpDeleteServiceConfiguration(
            IntPtr serviceHandle,
            HTTP_SERVICE_CONFIG_ID configId,
            IntPtr pConfigInformation,
            int configInformationLength,
            IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpQueryServiceConfiguration(
            IntPtr serviceHandle,
            HTTP_SERVICE_CONFIG_ID configId,
            IntPtr pInputConfigInfo,
            int inputConfigInfoLength,
            IntPtr pOutputConfigInfo,
            int outputConfigInfoLength,
            out int pReturnLength,
            IntPtr pOverlapped);

        /// <summary>
        /// The values 0, 1 and 2 come from member order and are passed to native code as they are,
        /// so the members must keep this order.
        /// </summary>
        public enum HTTP_SERVICE_CONFIG_ID
        {
            HttpServiceConfigIPListenList,
            HttpServiceConfigSSLCertInfo,
            HttpServiceConfigUrlAclInfo
        }

        /// <summary>
        /// Exact looks up the one record named by the key; Next walks all records, with dwToken as
        /// the zero-based index.
        /// </summary>
        public enum HTTP_SERVICE_CONFIG_QUERY_TYPE
        {
            HttpServiceConfigQueryExact,
            HttpServiceConfigQueryNext
        }

        public enum CertCheckModes : uint
        {
            None = 0
        }

        [Flags]
        public enum HTTP_SERVICE_CONFIG_SSL_FLAG : uint
        {
            NONE = 0
        }

        /// <summary>
        /// Two ushorts, so Pack = 2 adds no padding: version 1.0 passes as four bytes by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                HttpApiMajorVersion = majorVersion;
                HttpApiMinorVersion = minorVersion;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_KEY
        {
            /// <summary>
            /// Points at a sockaddr, such as the pinned buffer from CreateSockaddrStructure, which
            /// must stay pinned until the call returns.
            /// </summary>
            public IntPtr pIpPort;

            public HTTP_SERVICE_CONFIG_SSL_KEY(IntPtr pIpPort)
            {
                this.pIpPort = pIpPort;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_SSL_PARAM
        {
            /// <summary>
            /// Byte count of the certificate hash that pSslHash points at; for example, 20 for a
            /// SHA-1 thumbprint.
            /// </summary>
            public int SslHashLength;
            public IntPtr pSslHash;
            public Guid AppId;
            /// <summary>
            /// Null means the default MY store.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)] public string pSslCertStoreName;
            public CertCheckModes DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlIdentifier;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDefaultSslCtlStoreName;
            public HTTP_SERVICE_CONFIG_SSL_FLAG DefaultFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_SET
        {
            public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_SSL_PARAM ParamDesc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
            public uint dwToken;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_URLACL_KEY
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pUrlPrefix;

            public HTTP_SERVICE_CONFIG_URLACL_KEY(string urlPrefix)
            {
                pUrlPrefix = urlPrefix;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_URLACL_PARAM
        {
            /// <summary>
            /// An SDDL string; the tests pass one that allows generic execute to Everyone
            /// (S-1-1-0).
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)] public string pStringSecurityDescriptor;

            public HTTP_SERVICE_CONFIG_URLACL_PARAM(string securityDescriptor)
            {
                pStringSecurityDescriptor = securityDescriptor;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public uint dwToken;
        }

        /// <summary>
        /// Runs the action between HttpInitialize and HttpTerminate for the configuration store; a
        /// failed initialize throws.
        /// </summary>
        public static void CallHttpApi(Action body)
        {
            // If initialization fails, the returned code is thrown as a Win32Exception and body
            // never runs.
            uint ret = HttpInitialize(new HTTPAPI_VERSION(1, 0), HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            if (ret != ERROR_SUCCESS)
                throw new Win32Exception((int)ret);

            try
            {
                body();
            }
            finally
            {
                // The result of HttpTerminate is not checked, so an exception thrown by body is
                // the one the caller sees.
                HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The endpoint's sockaddr bytes, pinned; the caller frees the handle.
        /// </summary>
        public static GCHandle CreateSockaddrStructure(IPEndPoint ipEndPoint)
        {
            // Serialize gives the native sockaddr layout with the family first: 16 bytes for IPv4
            // and 28 for IPv6.
            SocketAddress socketAddress = ipEndPoint.Serialize();
            byte[] sockaddr = new byte[socketAddress.Size];
            for (int i = 0; i < socketAddress.Size; i++)
                sockaddr[i] = socketAddress[i];

            // Pinning stops the garbage collector from moving the bytes while native code holds
            // their address (AddrOfPinnedObject); the handle stays allocated until the caller
            // calls Free.
            return GCHandle.Alloc(sockaddr, GCHandleType.Pinned);
        }

        /// <summary>
        /// Reads a sockaddr_in or sockaddr_in6 back into an endpoint.
        /// </summary>
        public static IPEndPoint ReadSockaddrStructure(IntPtr pSockaddrStructure)
        {
            // The first two bytes of a sockaddr hold its address family.
            var family = (AddressFamily)Marshal.ReadInt16(pSockaddrStructure);
            // Any family other than InterNetwork is read as IPv6: sockaddr_in is 16 bytes and
            // sockaddr_in6 is 28.
            int size = family == AddressFamily.InterNetwork ? 16 : 28;
            var socketAddress = new SocketAddress(family, size);
            for (int i = 0; i < size; i++)
                socketAddress[i] = Marshal.ReadByte(pSockaddrStructure, i);

            // Only the template's family matters; Create builds a new endpoint from the copied
            // bytes and ignores the template's own address and port.
            var template = family == AddressFamily.InterNetwork
                ? new IPEndPoint(IPAddress.Any, 0)
                : new IPEndPoint(IPAddress.IPv6Any, 0);
            return (IPEndPoint)template.Create(socketAddress);
        }
    }
}
