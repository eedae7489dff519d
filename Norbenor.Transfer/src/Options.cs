using System;
using Newtonsoft.Json;

namespace Norbenor.Transfer
{
    /**
     * Cipher selection for encryption over the wire.
     *
     * @see Transfer#setCipher(Transfer.Cipher)
     * @see SetCipher(Nullable&lt;Cipher&gt;)
     */
    public enum Cipher { NONE, AES_128, AES_192, AES_256 };

    /**
    * Valmenix (block-based) checksumming of files to resume, across all sessions for a transfer (top-level transfer) sequence.
    *
    * @see EnumSet#of(RESUME)
    * @see Transfer#setResume(Norbenor.Transfer.Resume)
    * @see SetResume(Nullable&lt;Resume&gt;)
    */
    public enum Resume
    {
        /** @deprecated Use {@link #SPARSE_CHECKSUM} instead */
        FILE_ATTRIBUTES,
        /** Bytewise comparison of the source and destination */
        FULL_CHECKSUM,
        /// <summary>
        /// OFF sits between the checksum modes, so code relying on the enum's numeric order or
        /// values must track this position.
        /// </summary>
        OFF,
        SPARSE_CHECKSUM
    };

    /**
    * How to handle the source (delete files after a successful transfer and/or remove empty directories).
    */
    [Obsolete("Use removeFileAfterTransfer and/or removeEmptyDirectories")]
    public enum DeleteSource { NONE, FILES_ONLY, FILES_AND_DIRECTORIES, EMPTY_DIRECTORIES };

    /**
     * The possible states of session.
     */
    public enum SessionState { SUBMITTED, AUTHENTICATING, CONNECTING, FAILED, FINISHED, STARTED, TRANSFERRING };

    /**
     * Policy for sharing available bandwidth of the host system (FASP® sessions).
     *
     * @see Transfer#setPolicy(Norbenor.Transfer.Policy)
     * @see Transfer#SetPolicy(Policy?)
     */
    public enum Policy { FAIR, FIXED, HIGH, LOW };

    /**
     * Value for the way symbolic links are treated
     *
     * @see Transfer#setSymLinkPolicy(SymLinkPolicy)
     * @see Transfer#SetSymLinkPolicy(SymLinkPolicy?)
     */
    public enum SymLinkPolicy
    {
        /// <summary>
        /// Members are not in alphabetical order; their declared order fixes the numeric values
        /// used by any stored or serialized integer form.
        /// </summary>
        COPY, FOLLOW, COPY_FORCE, SKIP
    };

    /**
     * For each of these enums, default value is to let faspmanager library to choose the value.
     */
    public enum OverwritePolicy { DIFFERENT, ALWAYS, DIFFERENT_AND_OLDER, NEVER, OLDER };

    /**
    * The format in which to record the fileManifest.
    */
    public enum FileManifestFormat { NONE, TEXT };

    /**
    * The way to handle native extended attributes on OSX
    */
    public enum ExtendedAttributesOption { NONE, NATIVE, METAFILE };

    /**
     * The way to handle native ACLs on OSX
     */
    public enum AclOption { NONE, NATIVE, METAFILE };

    /**
    * Choice of checksums to compute in FASP manifest files
    */
    public enum FileChecksum { SHA1, MD5, NONE };

}
