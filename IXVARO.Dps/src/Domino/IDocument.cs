/*
 * Declares a COM interop interface for a document object in the Domino namespace, exposing its
 * creation and modification times, identifiers, size, embedded-object flag and item lookups.
 * ComImport, Guid and TypeIdentifier let the runtime treat it as the COM type with the same GUID,
 * and each DispId names the dispatch member a call maps to. No member has a body: InternalCall
 * hands every call to the runtime's COM layer, and the MarshalAs attributes convert strings to
 * BSTR and some results from VARIANT.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;

namespace Domino
{
    [ComImport]
    [Guid("29131567-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("UniversalID")]
    public interface IDocument
    {
        /// <summary>
        /// Comes back as a VARIANT boxed into object, so callers must check and convert the runtime
        /// type themselves; LastModified works the same way.
        /// </summary>
        [DispId(1610743810)]
        object Created
        {
            [DispId(1610743810)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(1610743818)]
        bool HasEmbedded
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743818)]
            get;
        }

        [DispId(1610743830)]
        object LastModified
        {
            [DispId(1610743830)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(1610743832)]
        string NoteID
        {
            [DispId(1610743832)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743833)]
        string NotesURL
        {
            [DispId(1610743833)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743844)]
        int Size
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743844)]
            get;
        }

        /// <summary>
        /// DispId 0 is the default dispatch member, matching DefaultMember("UniversalID") on the
        /// interface.
        /// </summary>
        [DispId(0)]
        string UniversalID
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The only setter in this interface; the string goes in as a BSTR.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// Looks up an attachment by file name and returns an interface pointer typed as
        /// NotesEmbeddedObject.
        /// </summary>
        [DispId(1610743856)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesEmbeddedObject GetAttachment([In][MarshalAs(UnmanagedType.BStr)] string pFilename);

        [DispId(1610743857)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesItem GetFirstItem([In][MarshalAs(UnmanagedType.BStr)] string pName);

        /// <summary>
        /// Returns the VARIANT as dynamic, so member access on the result is bound at runtime and a
        /// wrong assumption about its shape fails only when that code runs.
        /// </summary>
        [DispId(1610743858)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        dynamic GetItemValue([In][MarshalAs(UnmanagedType.BStr)] string pName);

        /// <summary>
        /// Lets a caller test for an item by name before calling GetFirstItem or GetItemValue.
        /// </summary>
        [DispId(1610743859)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool HasItem([In][MarshalAs(UnmanagedType.BStr)] string pName);
    }
}
