using System;

namespace IXVARO.Eda.Roots.Utility.Content
{
  /// <summary>
  /// Content that is read directly from its string form without updates.
  /// </summary>
  public class StringContentReader : IStringContentReader
  {
    /// <summary>
    /// Reads content from a string. This simply returns the content.
    /// </summary>
    /// <param name="content">String data to return as is.</param>
    public string ReadContent(string content)
    {
      // Returns the input unchanged. A null input is returned as null.
      return content;
    }
  }

  /// <summary>
  /// Reads content by self-determining what path to take based on the indication of isOnDisk.
  /// </summary>
  public class TypedContentReader : ITypedContentReader
  {
    private readonly IFileContentReader _fileContentReader;
    private readonly IStringContentReader _stringContentReader;

    /// <summary>
    /// Both readers are injected. This class only chooses between them and adds no reading logic of
    /// its own.
    /// </summary>
    public TypedContentReader(IStringContentReader stringContentReader, IFileContentReader fileContentReader)
    {
      _stringContentReader = stringContentReader;
      _fileContentReader = fileContentReader;
    }

    /// <summary>
    /// When isOnDisk is true, content is treated as a file path and given to the file reader.
    /// Otherwise the string itself is the content.
    /// </summary>
    public string ReadContent(string content, bool isOnDisk)
    {
      if (isOnDisk) return _fileContentReader.ReadContent(content);

      return _stringContentReader.ReadContent(content);
    }
  }
}
