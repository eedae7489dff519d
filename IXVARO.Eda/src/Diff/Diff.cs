using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Eda.Diff
{
  /// <summary>
  /// Fields are public and mutable. Changing one after the diff is stored in a hash-based
  /// collection changes its hash.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class Diff
  {
    /// <summary>One of: INSERT, DELETE or EQUAL.</summary>
    public Operation operation;
    /// <summary>The text associated with this diff operation.</summary>
    public string text;

    /// <summary>
    /// Constructor.  Initializes the diff with the provided values.
    /// </summary>
    /// <param name="operation">One of INSERT, DELETE or EQUAL.</param>
    /// <param name="text">The text being applied.</param>
    public Diff(Operation operation, string text)
    {
      // Construct a diff with the specified operation and text.
      this.operation = operation;
      this.text = text;
    }

    /// <summary>
    /// Display a human-readable version of this Diff.
    /// </summary>
    /// <returns>text version.</returns>
    public override string ToString()
    {
      // Newlines are shown as ¶ so the output stays on one line.
      string prettyText = this.text.Replace('\n', '¶');
      return "Diff(" + this.operation + ",\"" + prettyText + "\")";
    }

    /// <summary>
    /// Is this Diff equivalent to another Diff?
    /// </summary>
    /// <param name="obj">Another Diff to compare against.</param>
    /// <returns>true or false.</returns>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      
      Diff other = obj as Diff;
      
      if (other == null)
        return false;
      
      // Equality uses only operation and ordinal text comparison, which matches GetHashCode.
      return other.operation == this.operation && other.text == this.text;
    }

    /// <summary>
    /// Is this Diff equivalent to another Diff?
    /// </summary>
    /// <param name="obj">Another Diff to compare against.</param>
    /// <returns>true or false.</returns>
    public bool Equals(Diff obj)
    {
      if (obj == null)
        return false;
      return obj.operation == this.operation && obj.text == this.text;
    }

    /// <summary>
    /// Returns a hash code for this diff object
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      // Equal diffs always produce equal hashes, as Equals requires.
      return text.GetHashCode() ^ operation.GetHashCode();
    }
  }
}
