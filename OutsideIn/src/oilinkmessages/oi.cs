#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  #region Enums
  /// <summary>
  /// Enums - Used within other messages
  /// Type of Hilite Section.
  /// </summary>
  public enum Association {
    /// <summary>
    /// Zero is the proto3 default, so an unset association field reads as Invalida, not a real
    /// section type.
    /// </summary>
    [pbr::OriginalName("INVALIDA")] Invalida = 0,
    [pbr::OriginalName("ROOT")] Root = 1,
    [pbr::OriginalName("SIBLING")] Sibling = 2,
    [pbr::OriginalName("CHILD")] Child = 3,
    [pbr::OriginalName("COPY")] Copy = 4,
    [pbr::OriginalName("REQUIREDNAME")] Requiredname = 5,
  }

  /// <summary>
  /// Hilite Area Unit Enumeration.
  /// </summary>
  public enum HiliteUnits {
    /// <summary>
    /// Zero likewise means an unset unit.
    /// </summary>
    [pbr::OriginalName("INVALIDB")] Invalidb = 0,
    [pbr::OriginalName("TWIPS")] Twips = 1,
    [pbr::OriginalName("PIXELS")] Pixels = 2,
    [pbr::OriginalName("CELLS")] Cells = 3,
  }

  /// <summary>
  /// Enumeration - I/O Methods
  /// </summary>
  public enum IOType {
    /// <summary>
    /// Here zero is a real method, so an unset field means file I/O.
    /// </summary>
    [pbr::OriginalName("IOFile")] Iofile = 0,
    [pbr::OriginalName("IOStream")] Iostream = 1,
    /// <summary>
    ///  Memory Mapped File
    /// </summary>
    [pbr::OriginalName("IOMemMap")] IomemMap = 2,
  }

  #endregion
}

#endregion Designer generated code
