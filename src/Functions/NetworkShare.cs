using System;
using System.Runtime.InteropServices;

namespace EVMENO.Functions
{
    /// <summary>
    /// Opens a connection to a network share with a user and password through mpr.dll, so that
    /// files can then be copied to it.
    /// </summary>
    public static class NetworkShare
    {
        private const int RESOURCETYPE_DISK = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetUseConnection(IntPtr hwndOwner, NETRESOURCE lpNetResource, string lpPassword,
            string lpUserId, int dwFlags, IntPtr lpAccessName, IntPtr lpBufferSize, IntPtr lpResult);

        /// <summary>
        /// Returns 0 when connected, else the Windows error code.
        /// </summary>
        public static int ConnectToShare(string uri, string user, string password)
        {
            var recurso = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = uri };
            return WNetUseConnection(IntPtr.Zero, recurso, password, user, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
