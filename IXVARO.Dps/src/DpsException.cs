/*
 * Defines the exceptions raised by the document processing stages. Types deriving from
 * DpsProcessExceptionBase carry a SubProcessFlags stage fixed by their constructors. GetObjectData
 * writes that stage and the serialization constructor reads it back, so it survives crossing from
 * a child process. The other types derive directly from Exception, or from FileAccessException,
 * with the usual four constructors. ListingException also carries the Expanders value and folds it
 * into its Message.
 */
using System;
using IXVARO.FileIdentification;
using System.Runtime.Serialization;

namespace IXVARO.Dps
{
    [Serializable]
    public class AnalyzerWriterException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Both public constructors tag the exception with the Expand stage.
        /// </summary>
        public AnalyzerWriterException(string message) : this(message, null) { }

        public AnalyzerWriterException(string message, Exception inner) : base(Dps.SubProcessFlags.Expand, message, inner) { }

        protected AnalyzerWriterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Derives from Exception rather than DpsProcessExceptionBase, so it carries no
    /// AssociatedProcess stage.
    /// </summary>
    [Serializable]
    public class LangRecognitionException : Exception
    {
        public LangRecognitionException() { }
        public LangRecognitionException(string message) : base(message) { }
        public LangRecognitionException(string message, Exception inner) : base(message, inner) { }
        protected LangRecognitionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ListingException : DpsProcessExceptionBase
    {
        /// <summary>
        /// The stage is fixed at Expand, and the lister argument is kept in Lister.
        /// </summary>
        public ListingException(Expanders lister, string message) : this(lister, message, null) { }

        public ListingException(Expanders lister, string message, Exception inner) : base(Dps.SubProcessFlags.Expand, message, inner) { Lister = lister; }

        /// <summary>
        /// This constructor restores Lister from the serialized data.
        /// </summary>
        protected ListingException(SerializationInfo info, StreamingContext context) : base(info, context) { foreach (SerializationEntry e in info) if (e.Name == "Lister") Lister = (Expanders)info.GetValue(e.Name, typeof(Expanders)); }

        /// <summary>
        /// Calls the base first, so the standard fields and AssociatedProcess are written, and then
        /// adds Lister. The "Lister" name must match the one the serialization constructor scans
        /// for; renaming only one side loses the value after deserialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); info.AddValue("Lister", Lister); }
        
        public Expanders Lister { get; set; }

        /// <summary>
        /// Prefixes the base text with the lister, producing text of the form "Lister:
        /// &lt;lister&gt; Message: &lt;original&gt;".
        /// </summary>
        public override string Message
        {
            get { return String.Format("Lister: {0} Message: {1}", Lister.ToString(), base.Message); }
        }
    }

    [Serializable]
    public class EncryptedFileException : Exception
    {
        public EncryptedFileException() { }
        public EncryptedFileException(string message) : base(message) { }
        public EncryptedFileException(string message, Exception inner) : base(message, inner) { }
        protected EncryptedFileException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DpsFileIdentificationException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Tagged with the Identify stage.
        /// </summary>
        public DpsFileIdentificationException(string message) : this(message, null) { }

        public DpsFileIdentificationException(string message, Exception inner) : base(Dps.SubProcessFlags.Identify, message, inner) { }

        protected DpsFileIdentificationException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }

    [Serializable]
    public class MetadataExtractionException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Tagged with the Meta stage.
        /// </summary>
        public MetadataExtractionException(string message) : this(message, null) { }

        public MetadataExtractionException(string message, Exception inner) : base(Dps.SubProcessFlags.Meta, message, inner) { }

        protected MetadataExtractionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Plain exception with no stage, like the other types that derive directly from Exception.
    /// </summary>
    [Serializable]
    public class MailStoreTimeoutException : Exception
    {
        public MailStoreTimeoutException() { }
        public MailStoreTimeoutException(string message) : base(message) { }
        public MailStoreTimeoutException(string message, Exception inner) : base(message, inner) { }
        protected MailStoreTimeoutException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ContentExtractonException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Tagged with the Content stage.
        /// </summary>
        public ContentExtractonException(string message) : this(message, null) { }

        public ContentExtractonException(string message, Exception inner) : base(Dps.SubProcessFlags.Content, message, inner) { }

        protected ContentExtractonException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class HashingException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Tagged with the Hash stage.
        /// </summary>
        public HashingException(string message) : this(message, null) { }

        public HashingException(string message, Exception inner) : base(Dps.SubProcessFlags.Hash, message, inner) { }

        protected HashingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EDLCompatibilityException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Also tagged with the Hash stage, so code that sorts by AssociatedProcess groups it with
        /// HashingException.
        /// </summary>
        public EDLCompatibilityException(string message) : this(message, null) { }

        public EDLCompatibilityException(string message, Exception inner) : base(Dps.SubProcessFlags.Hash, message, inner) { }

        protected EDLCompatibilityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ExtractionException : Exception
    {
        public ExtractionException() { }
        public ExtractionException(string message) : base(message) { }
        public ExtractionException(string message, Exception inner) : base(message, inner) { }
        protected ExtractionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ConversionException : Exception 
    {
        public ConversionException() { }
        public ConversionException(string message) : base(message) { }
        public ConversionException(string message, Exception inner) : base(message, inner) { }
        protected ConversionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Has no access modifier, so the class is internal and can be caught by name only inside this
    /// assembly.
    /// </summary>
    [Serializable]
    class BufferAccessException : Exception
    {
        public BufferAccessException() { }
        public BufferAccessException(string message) : base(message) { }
        public BufferAccessException(string message, Exception inner) : base(message, inner) { }
        protected BufferAccessException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
 
    [Serializable]
    public class FileAccessException : Exception
    {
        public FileAccessException() { }
        public FileAccessException(string message) : base(message) { }
        public FileAccessException(string message, Exception inner) : base(message, inner) { }
        protected FileAccessException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Derives from FileAccessException, so a handler for FileAccessException also catches it; it
    /// also implements IRetryableException.
    /// </summary>
    [Serializable]
    public class RetryableFileAccessException : FileAccessException, IRetryableException
    {
        public RetryableFileAccessException() { }
        public RetryableFileAccessException(string message) : base(message) { }
        public RetryableFileAccessException(string message, Exception inner) : base(message, inner) { }
        protected RetryableFileAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// No constructor takes this value, so the thrower sets it after construction.
        /// </summary>
        public int RetryLimit { get; set; }
    }

    [Serializable]
    public class ParseException : DpsProcessExceptionBase
    {
        /// <summary>
        /// Unlike the other stage-bearing types, here the caller picks the stage, and the file
        /// category is kept in FileCat.
        /// </summary>
        public ParseException(FileCategory fileCat, SubProcessFlags affectedProcess, string message) : this(fileCat, affectedProcess, message, null) { }

        public ParseException(FileCategory fileCat, SubProcessFlags affectedProcess, string message, Exception inner) : base(affectedProcess, message, inner) { FileCat = fileCat; }

        protected ParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public FileCategory FileCat { get; set; }

     }

    /// <summary>
    /// Common base for all exceptions thrown from child processes. 
    /// This type is used when receiving exceptions from a child-process. This allows
    /// the caller to know which part of the dps workflow caused the error.
    /// </summary>
    [Serializable]
    public abstract class DpsProcessExceptionBase : Exception
    {
        /// <summary>
        /// Set by the constructors. The serialization constructor restores it, so an exception
        /// received from a child process carries its stage.
        /// </summary>
        public SubProcessFlags AssociatedProcess { get; private set; }

        /// <summary>
        /// Both regular constructors store the stage. The private setter means it changes only here
        /// or during deserialization.
        /// </summary>
        protected DpsProcessExceptionBase(SubProcessFlags affectedProcess, string message) : base(message) { AssociatedProcess = affectedProcess; }

        protected DpsProcessExceptionBase(SubProcessFlags affectedProcess, string message, Exception inner) : base(message, inner) { AssociatedProcess = affectedProcess; }

        /// <summary>
        /// Scans the entries instead of calling GetValue directly, so data without an
        /// "AssociatedProcess" entry leaves the default value rather than throwing.
        /// ListingException restores Lister the same way.
        /// </summary>
        protected DpsProcessExceptionBase(SerializationInfo info, StreamingContext context) : base(info, context) { foreach (SerializationEntry e in info) if (e.Name == "AssociatedProcess") AssociatedProcess = (SubProcessFlags)info.GetValue(e.Name, typeof(SubProcessFlags)); }

        /// <summary>
        /// Writes the stage under the name the constructor above scans for. Subclasses that add
        /// state, such as ListingException, call this base method first.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); info.AddValue("AssociatedProcess", AssociatedProcess); }
    }
}
