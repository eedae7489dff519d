namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// The Client Signature identifies the Client that created this block.
    /// </summary>
    public enum ClientSignature
    {
        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved1 = 0x6C,

        /// <summary>
        /// Signature for Table Context (TC) block.
        /// </summary>
        bTypeTC = 0x7C,

        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved2 = 0x8C,

        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved3 = 0x9C,

        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved4 = 0xA5,

        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved5 = 0xAC,

        /// <summary>
        /// Signature for BTree-on-Heap (BTH) block (section 2.3.2).
        /// </summary>
        bTypeBTH = 0xB5,

        /// <summary>
        /// Signature for Property Context (PC) block.
        /// </summary>
        bTypePC = 0xBC,

        /// <summary>
        /// Signature for Reserved; MUST NOT be used.
        /// </summary>
        bTypeReserved6 = 0xCC,

        /// <summary>
        /// The bSig byte of a heap-on-node header (the byte before the client signature), which
        /// every heap block carries.
        /// </summary>
        BTreeOnHeapNode = 0xEC
    }
}
