/*
 * COM interop interface for a view in the Domino namespace: its name (the default member at DispId
 * 0), folder flag, AutoUpdate switch and SelectionFormula, plus document traversal. A walk starts
 * with GetFirstDocument, and each document returned is then passed back to GetNextDocument to
 * fetch the one after it, so the caller has to keep the current document in hand for the whole
 * loop.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;

namespace Domino
{
    [ComImport]
    [Guid("29131579-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface IView
    {
        /// <summary>
        /// Readable and writable; the setter takes a plain bool with no string marshalling.
        /// </summary>
        [DispId(1610743810)]
        bool AutoUpdate
        {
            [DispId(1610743810)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1610743810)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(1610743823)]
        bool IsFolder
        {
            [DispId(1610743823)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        [DispId(1610743853)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDocument GetFirstDocument();

        /// <summary>
        /// Takes the current document as an interface pointer; passing a document from another view
        /// or a released object breaks the chain.
        /// </summary>
        [DispId(1610743855)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDocument GetNextDocument([In][MarshalAs(UnmanagedType.Interface)] NotesDocument pICurrent);

        /// <summary>
        /// A formula string that can be both read and written, marshalled as BSTR both ways.
        /// </summary>
        [DispId(1610743874)]
        string SelectionFormula
        {
            [DispId(1610743874)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1610743874)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }
}
