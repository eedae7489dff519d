/*
 * Declares COM interop types for a Notes database: an enum of embedded-item kinds and the
 * IDatabase interface. No member has a .NET body. The runtime forwards each call to the COM
 * object, and each member is matched by its DispId.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Domino {
    
    /// <summary>
    /// TypeIdentifier makes this enum equivalent to any other declaration with the same scope and
    /// name, so values can cross assembly boundaries without a shared interop assembly.
    /// </summary>
    [TypeIdentifier("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.EMBED_TYPE")]
    public enum EMBED_TYPE {
        
        /// <summary>
        /// These integers are passed unchanged across COM, so they must stay as declared.
        /// </summary>
        EMBED_OBJECTLINK = 1452,
        
        EMBED_OBJECT = 1453,
        
        EMBED_ATTACHMENT = 1454,
    }
    
    /// <summary>
    /// ComImport with this Guid binds the interface to an existing COM interface. DefaultMember
    /// names FilePath, which carries DispId 0, the COM automation default value.
    /// </summary>
    [ComImport()]
    [DefaultMember("FilePath")]
    [TypeIdentifier()]
    [Guid("29131563-2EED-1069-BF5D-00DD011186B7")]
    public interface IDatabase {

        [DispId(0)]
        string FilePath {
            // InternalCall with Runtime code type means the CLR supplies the call to the COM
            // object, and BStr marshals the result as a COM string.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743809)]
        NotesDocumentCollection AllDocuments {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743809)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// A read/write property: the setter sends the value in to the COM object under the same
        /// DispId as the getter.
        /// </summary>
        [DispId(1610743820)]
        bool FolderReferencesEnabled {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743820)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743820)]
            [param: In()]
            set;
        }

        [DispId(1610743843)]
        string TemplateName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743843)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743844)]
        string Title {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743844)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743844)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The value comes back as a VARIANT and is exposed as dynamic, so callers reach its
        /// members through late binding.
        /// </summary>
        [DispId(1610743847)]
        dynamic Views {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1610743847)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(1610743859)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        NotesDocument GetDocumentByUNID([In()] [MarshalAs(UnmanagedType.BStr)] string pUnid);

        /// <summary>
        /// Only the URL is required. The other parameters have defaults that C# builds into each
        /// call site, so callers may omit trailing arguments.
        /// </summary>
        [DispId(1610743860)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        NotesDocument GetDocumentByURL([In()] [MarshalAs(UnmanagedType.BStr)] string pURL, [In()] int lReload=0, [In()] bool bUrllist=false, [In()] [MarshalAs(UnmanagedType.BStr)] string pCharset="", [In()] [MarshalAs(UnmanagedType.BStr)] string pWebuser="", [In()] [MarshalAs(UnmanagedType.BStr)] string pWebpasswd="", [In()] [MarshalAs(UnmanagedType.BStr)] string pProxyuser="", [In()] [MarshalAs(UnmanagedType.BStr)] string pProxypasswd="", [In()] bool bNowait=false);
        
        /// <summary>
        /// Looks up a view by name and returns the COM interface for it.
        /// </summary>
        [DispId(1610743866)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        NotesView GetView([In()] [MarshalAs(UnmanagedType.BStr)] string pName);
    }
}
