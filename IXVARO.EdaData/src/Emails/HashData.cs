/*
 * Immutable pair of an id and a hash; both can only be set through the constructor.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} {Hash, nq}")]
public sealed class HashData
{
    public HashData(int id, string hash)
    {
        this.Id = id;
        this.Hash = hash;
    }

    #region Properties

    public string Hash { get; }

    public int Id { get; }
    #endregion Properties
}
