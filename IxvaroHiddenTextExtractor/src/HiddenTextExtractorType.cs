using System.Runtime.InteropServices;

namespace IxvaroHiddenTextExtractor
{
    /// <summary>
    /// 解析类型
    /// </summary>
    [ComVisible(true)]
    [Guid("D698045E-6D54-4056-886D-AC79BA7216AA")]
    public enum HiddenTextExtractorType
    {
        /// <summary>
        /// None
        /// </summary>
        None = -1,

        /// <summary>
        ///  Excel
        /// </summary>
        Excel = 0,
        /// <summary>
        /// PowerPoint
        /// </summary>
        PowerPoint = 1,

        /// <summary>
        /// Word
        /// </summary>
        Word = 2
    }
}
