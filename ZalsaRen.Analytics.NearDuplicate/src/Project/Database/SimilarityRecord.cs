using System;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
  /// <summary>
  /// Simple value type representing a score card differential
  /// </summary>
  public struct SimilarityRecord
  {
    /// <summary>
    /// One of the two scorecards in the record
    /// </summary>
    private readonly string _id;

    /// <summary>
    /// The similarity score expressed as a decimal in the range [0,1]
    /// </summary>
    private readonly float _similarity;

    /// <summary>
    /// Initializes a new <see cref="SimilarityRecord"/> given inputs.
    /// </summary>
    /// <param name="id">The first <see cref="ScoreCard"/> for the record.</param>
    /// <param name="score">
    /// The computed Similarity between the left scorecard and the right scorecard
    /// in the range between [0, 100]
    /// </param>
    public SimilarityRecord(string id, int score) : this(id, score/100f) {}

    /// <summary>
    /// Initializes a new <see cref="SimilarityRecord"/> given inputs.
    /// </summary>
    /// <param name="id">The first <see cref="ScoreCard"/> for the record.</param>
    /// <param name="similarity">
    /// The computed Similarity between the left scorecard and the right scorecard
    /// as a decimal value in the range [0, 1].
    /// </param>
    internal SimilarityRecord(string id, float similarity)
    {
      if (null == id) { throw new ArgumentNullException(nameof(id)); }

      // The bounds are inclusive, so exactly 0 and exactly 1 are accepted.
      if (similarity < 0f || similarity > 1f)
      {
        throw new ArgumentException(@"Similarity must be in range [0, 1]");
      }

      this._id            = id;
      this._similarity    = similarity;
    }

    /// <summary>
    /// One of the two scorecards in the record
    /// </summary>
    public string Id => this._id;

    /// <summary>
    /// The similarity score expressed as a decimal in the range [0,1]
    /// </summary>
    public float Similarity => this._similarity;

    /// <inheritdoc />
    public override string ToString() => "{ " + this.Id + ": " + this.Similarity.ToString("0.00") + " }";
  }
}
