/*
 * Declares the engine's page as a COM interface identified by its GUID: its Layout can be read or
 * replaced, PreprocessAnalyzeRecognize runs processing with optional parameters, and Flush takes a
 * save flag and returns a bool.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable CS0108

namespace FREngine
{
    [ComImport]
    [Guid("11001081-0000-1056-976E-008048d53ae3")]
    [TypeIdentifier]
    public interface IFRPage
    {
        [DispId(3)]
        Layout Layout
        {
            // Both accessors marshal the Layout as a COM interface pointer.
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void PreprocessAnalyzeRecognize([In][MarshalAs(UnmanagedType.Interface)] PageProcessingParams PageProcessingParams = null);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        bool Flush([In] bool IsSaveRequired);

    }
}
