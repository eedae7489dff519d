/*
 * COM interop interface for a session in the Domino namespace: user name, MIME conversion setting,
 * formula evaluation, database lookup, initialization and creation of a DXL exporter. Like the
 * other interop interfaces here, it has no bodies; calls go through the runtime's COM layer by
 * DispId, with strings marshalled as BSTR.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;

namespace Domino
{
    [ComImport]
    [Guid("29131578-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("UserName")]
    public interface ISession
    {
        [DispId(1610743816)]
        bool ConvertMime
        {
            [DispId(1610743816)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743816)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(0)]
        string UserName
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Evaluates a formula string against a NotesDocument and returns the VARIANT result boxed
        /// as object, so the caller must inspect its runtime type.
        /// </summary>
        [DispId(1610743839)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Evaluate([In][MarshalAs(UnmanagedType.BStr)] string pFormula, [In][MarshalAs(UnmanagedType.Interface)] NotesDocument pIDoc);

        /// <summary>
        /// The third argument defaults to true when omitted, so callers that mean otherwise must
        /// pass false explicitly.
        /// </summary>
        [DispId(1610743841)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDatabase GetDatabase([In][MarshalAs(UnmanagedType.BStr)] string pServer, [In][MarshalAs(UnmanagedType.BStr)] string pFile, [In] bool bCreateonfail = true);

        /// <summary>
        /// The password argument is optional; when it is omitted, the declared default is
        /// marshalled as a BSTR.
        /// </summary>
        [DispId(1610743845)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Initialize([In][MarshalAs(UnmanagedType.BStr)] string pPassword = "");

        /// <summary>
        /// Returns a new NotesDXLExporter interface pointer for each call.
        /// </summary>
        [DispId(1610743855)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDXLExporter CreateDXLExporter();
    }
}
