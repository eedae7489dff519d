/*
 * Declares the engine's COM collection of layout blocks: blocks are read by index, counted,
 * removed with DeleteAt and created with AddNew, and foreach works through the inherited
 * IEnumerable.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;

#pragma warning disable CS0108

namespace FREngine
{
    [ComImport]
    [Guid("11001002-0000-1056-976E-008048d53ae3")]
    [TypeIdentifier]
    public interface ILayoutBlocks : IEnumerable
    {
        /// <summary>
        /// IndexerName exposes this indexer to reflection and other .NET languages as Element
        /// instead of Item.
        /// </summary>
        [IndexerName("Element")]
        [DispId(0)]
        IBlock this[[In] int Index]
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;
        }

        [DispId(3)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void DeleteAt([In] int Index);

        /// <summary>
        /// Only the block type is required; the region and position default to null and -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBlock AddNew([In] BlockTypeEnum BlockType, [In][MarshalAs(UnmanagedType.Interface)] Region BlockRegion = null, [In] int Position = -1);

    }
}
