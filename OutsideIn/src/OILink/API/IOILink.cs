/*
 * Declares the operations that a link to the Outside In engine offers, on top of the process
 * control it inherits from IProcessOwner. The calls are grouped by prefix: DA calls open, inspect,
 * configure and close documents and archive tree records; EX calls create, run and close exports;
 * FI calls identify file formats; the rest handle callbacks, metrics, age and liveness. The
 * signatures pass IOIHandle values from one call to the next. A handle from DAOpenDocument goes
 * into DASetOption and EXOpenExport, and the export handle from EXOpenExport goes into EXRunExport
 * and EXCloseExport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using OILink.API;
using OutsideIn;
using OutsideIn.Annotations;
using OutsideIn.Common.Interface;
using OutsideIn.Options;

namespace OILink.API
{
    public interface IOILink : IProcessOwner
    {

        string ConversionId
        {
            get;
            set;
        }

        RootFileCreated RootFileCreationNotifier
        {
            get;
            set;
        }

        /// <summary>
        /// When callers leave out bCloseAllOpenSrcDocs, it defaults to true.
        /// </summary>
        void DACloseDocument(IOIHandle hdoc, bool bCloseAllOpenSrcDocs = true);

        void DACloseTreeRecord(IOIHandle handle);

        IOILinkFileIdResult DAGetFileId(IOIHandle hdoc);

        IObjectInfo DAGetObjectInfo(IOIHandle objecthandle);

        IGetTreeResponse DAGetTree(IOIHandle hdoc);

        /// <summary>
        /// The overloads differ by input form: an IBasicIO with an explicit InputType, a FileInfo,
        /// or a memory-mapped file. The overloads with fiId pass a file id, and the others leave it
        /// out.
        /// </summary>
        IOIHandle DAOpenDocument(IBasicIO source, int fiId, InputType ioType);

        IOIHandle DAOpenDocument(FileInfo finfo);

        IOIHandle DAOpenDocument(FileInfo finfo, int fiId);

        IOIHandle DAOpenDocument(IOIMemMapFile MemMapFileInfo);

        IOIHandle DAOpenDocument(IOIMemMapFile MemMapFileInfo, int fiId);

        /// <summary>
        /// Opens a child object below an already open parent handle, addressed by a type and four
        /// data values.
        /// </summary>
        IOIHandle DAOpenDocumentObject(IOIHandle parent, long type, long data1, long data2, long data3, long data4);

        /// <summary>
        /// Takes the same input forms as DAOpenDocument, but works on an existing handle and
        /// returns nothing instead of a new handle.
        /// </summary>
        void DAOpenNextDocument(IOIHandle hdoc, IBasicIO source, int fiId, InputType ioType);

        void DAOpenNextDocument(IOIHandle hexp, FileInfo source);

        void DAOpenNextDocument(IOIHandle hexp, FileInfo source, int fiId);

        void DAOpenNextDocument(IOIHandle hexp, IOIMemMapFile MemMapFileInfo);

        void DAOpenNextDocument(IOIHandle hexp, IOIMemMapFile MemMapFileInfo, int fiId);

        IOIHandle DAOpenSubdocumentById(IOIHandle hdoc, int id, int flags);

        /// <summary>
        /// A tree record is addressed either by index or by flags plus two data values;
        /// DASaveTreeRecord accepts the same two forms.
        /// </summary>
        IOIHandle DAOpenTreeRecord(IOIHandle hdoc, int index);

        IOIHandle DAOpenTreeRecord(IOIHandle hdoc, int flags, int data1, int data2);

        void DASaveInputObject(IOIHandle hdoc, IBasicIO sink);

        void DASaveInputObject(IOIHandle hdoc, FileInfo sink);

        /// <summary>
        /// Writes a tree record to an IBasicIO or FileInfo sink and returns an ITreeNode.
        /// </summary>
        ITreeNode DASaveTreeRecord(IOIHandle hdoc, int index, IBasicIO sink);

        ITreeNode DASaveTreeRecord(IOIHandle hdoc, int index, FileInfo sink);

        ITreeNode DASaveTreeRecord(IOIHandle hdoc, int flags, int data1, int data2, IBasicIO sink);

        ITreeNode DASaveTreeRecord(IOIHandle hdoc, int flags, int data1, int data2, FileInfo sink);

        /// <summary>
        /// There is one overload per value type; optionId picks the option, and the overload chosen
        /// at compile time fixes how the value is typed. The MailHeaders overload is the only one
        /// without an optionId.
        /// </summary>
        void DASetOption(IOIHandle hdoc, int optionId, IBasicIO basicIO);

        void DASetOption(IOIHandle hdoc, int optionId, bool bData);

        void DASetOption(IOIHandle hdoc, int optionId, ShortDateFormat data);

        void DASetOption(IOIHandle hdoc, int optionId, PageInfo data);

        void DASetOption(IOIHandle hdoc, int optionId, IFontInfo data);

        void DASetOption(IOIHandle hdoc, int optionId, IMargins margins);

        void DASetOption(IOIHandle hdoc, int optionId, float fData);

        void DASetOption(IOIHandle hdoc, int optionId, IFontList fontlist);

        void DASetOption(IOIHandle hdoc, int optionId, int longData);

        void DASetOption(IOIHandle hdoc, MailHeaders mailhdrs);

        void DASetOption(IOIHandle hdoc, int optionId, MarginText margindata);

        void DASetOption(IOIHandle hdoc, int optionId, IFontAliases fontaliases);

        void DASetOption(IOIHandle hdoc, int optionId, short wData);

        void DASetOption(IOIHandle hdoc, int optionId, string strValue);

        void DASetOption(IOIHandle hdoc, int optionId, List<string> stringslist);

        void DASetOption(IOIHandle hdoc, int optionId, ITiffOptions tiffOptions);

        void EXAddKeyValuePairs(IOIHandle hexport, Dictionary<string, string> stringPairs);

        void EXApplyHilites(IOIHandle handle, string json);

        void EXCloseExport(IOIHandle hexport);

        /// <summary>
        /// Task-returning counterpart of EXCloseExport.
        /// </summary>
        Task EXCloseExportAsync(IOIHandle hexport);

        long EXCountPages(IOIHandle handle, int FormatId);

        /// <summary>
        /// Only the IBasicIO sink overload takes IsUsingStreams; the FileInfo overload has no such
        /// flag.
        /// </summary>
        IOIHandle EXOpenExport(IOIHandle hdoc, IFileFormat outputFormat, IBasicIO sink, IOILinkCallback callback, bool IsUsingStreams);

        IOIHandle EXOpenExport(IOIHandle hdoc, IFileFormat outputFormat, FileInfo sink, IOILinkCallback callback);

        void EXRedactText(IOIHandle handle, uint StartACC, uint EndACC, string Label);

        IExportStatus EXRunExport(IOIHandle hexport);

        IExportStatus EXRunExport(IOIHandle hexport, bool runToCompletionAndClose);

        /// <summary>
        /// The three overloads identify the same kind of input, given as an IBasicIO, a FileInfo or
        /// a path string, and each passes FIFlags.
        /// </summary>
        int FIGetFileId(IBasicIO source, int FIFlags);

        int FIGetFileId(FileInfo finfo, int FIFlags);

        int FIGetFileId(String path, int FIFlags);

        int getAge();

        int GetIoIdForFile(FileInfo fileinfo);

        void increaseAge(int count);

        bool isAlive(bool PossibleInterruptError);

        void SetCallback(IOILinkCallback cb);

        void SetMetricsDict(MetricsCollector MetricsHandler, bool GenerateHash);

        void UpdateOILinkMetricsData();

        string UTGetTogglesList();

        DirectoryInfo getInputDirectory();

        DirectoryInfo getTemplateDirectory();

        void SetHiliteStampImages(IOIHandle hdoc, List<IStampImage> stamps);

        void SetHilites(IOIHandle handle, List<IHighlightData> hilites);

        /// <summary>
        /// Pairs with SetCumulativeOptions, which receives options as a single JSON string.
        /// </summary>
        bool CanHandleCumulativeSet { get; }

        void SetCumulativeOptions(string jsonOptions);

    }
}
