/*
 * Register installs, for the calling thread, a COM message filter so that calls a busy COM server
 * rejects are retried, and Revoke unregisters it. On any platform other than Win32NT both return
 * without doing anything. The filter accepts every incoming call and lets COM handle messages that
 * arrive while an outgoing call waits.
 */
using System;
using System.Runtime.InteropServices;

namespace SpreadsheetApp
{
    /// <summary>
    /// The Guid must be the interface's COM IID, or COM cannot use this type as a message filter.
    /// </summary>
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleMessageFilter
    {
        /// <summary>
        /// PreserveSig hands the int back as the raw COM result instead of turning it into an
        /// exception.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }

    /// <summary>
    /// COM message filter: retries the calls that a busy out-of-process server rejects.
    /// </summary>
    internal class MessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        public static void Register()
        {
            // Mono on Linux has no ole32: there is no message filter to register
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            IOleMessageFilter oldFilter = null;
            // The previous filter is discarded, so Revoke later leaves the thread with no filter
            // rather than restoring it.
            CoRegisterMessageFilter(new MessageFilter(), out oldFilter);
        }

        public static void Revoke()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // Accepts each incoming call as handled.
            return SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // retry at once while the server is busy
            if (dwRejectType == SERVERCALL_RETRYLATER)
                return 99;
            // A return of -1 cancels the call, so the rejection reaches the caller as a failure.
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // Lets COM do its default processing of messages that arrive while an outgoing call is
            // pending.
            return PENDINGMSG_WAITDEFPROCESS;
        }
    }
}
