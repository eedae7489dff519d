using System.Runtime.InteropServices;

namespace IxvaroHiddenTextExtractor
{
    /// <summary>
    ///  隐藏文字提取接口定义
    /// </summary>
    [ComVisible(true)]
    [Guid("563B6FD3-6A8F-4f58-8E2B-D5E44E7FAC76")]
    public interface ITextExtractor
    {
        /// <summary>
        ///　提取隐藏的文字
        /// </summary>
        /// <param name="documentFile">要分析的文档文件</param>
        /// <param name="textFile">保存输出文件</param>
        bool ExtractHiddenText(string documentFile, string textFile);

        /// <summary>
        /// 提取隐藏的文字
        /// </summary>
        /// <param name="documentFile">要分析的文档文件</param>
        /// <param name="textContent">隐藏的信息</param>
        bool ExtractHiddenTextFromFileToString(string documentFile, ref string textContent);

        /// <summary>
        /// 从Buffer中提取隐藏的文字
        /// </summary>
        /// <param name="buffer">需要分析的Buffer</param>
        /// <param name="textFile">保存输出的文件</param>
        bool ExtractHiddenTextFromBufferToFile(byte[] buffer, string textFile);

        /// <summary>
        /// 从Buffer中提取隐藏的文字
        /// </summary>
        /// <param name="buffer">需要分析的Buffer</param>
        /// <param name="textContent">保存隐藏的文字</param>
        bool ExtractHiddenTextFromBufferToString(byte[] buffer, ref string textContent);

    }
}
