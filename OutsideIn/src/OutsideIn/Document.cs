/*
 * An opened source document that holds options and annotations through its OptionsCache and
 * IAnnotatable bases. Besides Close, it reports the document's object info and file format. It
 * also lists archive nodes by index and saves nodes or embedded input objects to a file name, a
 * FileInfo or a Stream.
 */
using System.IO;
using OutsideIn.Annotations;
using OutsideIn.Options;
using OutsideIn.Common.Interface;

namespace OutsideIn
{
   public interface Document : OptionsCache, IAnnotatable
   {
      void Close();

      ObjectInfo GetObjectInfo();

      FileFormat GetFileId(FileIdInfoFlagValue dwFlags);

      int GetArchiveNodeCount();

      ArchiveNode GetArchiveNode(int NodeNum);

      void SaveArchiveNode(int nNodeNum, string strFileName);

      void SaveArchiveNode(ArchiveNode ArcNode, string strFileName);

      void SaveArchiveNode(int nNodeNum, FileInfo fileinfo);

      void SaveArchiveNode(ArchiveNode ArcNode, FileInfo fileinfo);

      /// <summary>
      /// Addresses a node by flags and two parameters instead of by an index or an ArchiveNode.
      /// </summary>
      void SaveArchiveNode(uint flags, uint params1, uint params2, string strFileName);
      void SaveArchiveNode(uint flags, uint params1, uint params2, FileInfo fileinfo);

      int GetNativeProcessId();

      void SaveInputObject(SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, string strFileName);
      void SaveInputObject(SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, FileInfo fileinfo);
      void SaveInputObject(SubObjectTypeValue objType, uint data1, uint data2, uint data3, uint data4, Stream file);

      OILink.ExporterType ExpType { get; }
   }
}
