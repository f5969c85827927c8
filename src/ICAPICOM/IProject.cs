/*
 * Declares the COM dispatch interface used to open a project, evaluate it into a report file, load
 * units, read its areas and close it. Each member is bound by its DispId, and the methods return
 * the component's int result instead of raising an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace BelneLia.Interop.AspenIcarus.ICAPICOM
{
    [TypeIdentifier]
    [Guid("37E61A70-4D52-43E5-83F0-658C41621BED")]
    [CompilerGenerated]
    [ComImport()]
    public interface IProject
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        int Open([In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object pvtSystem,
                 [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object pvtProjectName,
                 [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object pvtScenarioName,
                 [In] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object pvtUpdateFromArchive);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        int Evaluate([In] [MarshalAs(UnmanagedType.BStr)] string bstrReportFile,
                     [Optional] [MarshalAs(UnmanagedType.Struct)] out object pvtFatalCount,
                     [Optional] [MarshalAs(UnmanagedType.Struct)] out object pvtErrorCount,
                     [Optional] [MarshalAs(UnmanagedType.Struct)] out object pvtWarningCount);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        int LoadUnits();

        [DispId(18)]
        object Areas
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        int Close();
    }
}
