namespace Relativity.TransferApi.Core.Enumeration.Dto;

using System;
using ByteSizeLib;
using Relativity.TransferApi.Core.Properties;

/// <inheritdoc cref="IEquatable{T}" />
/// <inheritdoc cref="IComparable{T}" />
/// <summary>
/// Define range of values formatted as <see cref="LeftSideBracket"/><see cref="FormattedLeftSide"/>, <see cref="FormattedRightSide"/><see cref="RightSideBracket"/>,
/// where <see cref="LeftSideBracket"/> and <see cref="RightSideBracket"/> could be '(' or '['.
/// Interval bounds are limited with <see cref="ulong.MinValue"/> and <see cref="ulong.MaxValue"/>
/// with hint that <see cref="ulong.MaxValue"/> means positive infinite.
/// </summary>
/// <example>
/// <code>
/// new SizeBucket(leftSide: 0, rightSide: 1024 - 1); // (0 KB, 1.00 KB]
/// new SizeBucket(leftSide: 1024 - 1, rightSide: 1024 * 1024 - 1); // (1.00 KB, 1.00 MB]
/// new SizeBucket(leftSide: 0, rightSide: ulong.MaxValue); // [0 KB, +∞)
/// new SizeBucket(leftSide: ulong.MaxValue - 1024, rightSide: ulong.MaxValue); // (1023.00 PB, +∞)
/// </code>
/// </example>
internal sealed class SizeBucket : IEquatable<SizeBucket>, IComparable<SizeBucket>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SizeBucket"/> class.
    /// </summary>
    /// <param name="leftSide">The left border of the interval.</param>
    /// <param name="rightSide">The right border of the interval.</param>
    /// <exception cref="ArgumentException">
    /// <paramref name="leftSide"/> should be less than <paramref name="rightSide"/>.
    /// </exception>
    public SizeBucket(ulong leftSide = ulong.MinValue, ulong rightSide = ulong.MaxValue)
    {
        // Equal bounds are rejected too, because the interval excludes its left side, so (5, 5]
        // would hold nothing.
        if (leftSide >= rightSide)
        {
            throw new ArgumentException(Resources.SizesRangeUnsupportedValuesException);
        }

        LeftSide = leftSide;
        RightSide = rightSide;
    }

    /// <summary>
    /// The left border of the interval in bytes.
    /// </summary>
    public ulong LeftSide { get; }

    /// <summary>
    /// The right border of the interval in bytes.
    /// </summary>
    public ulong RightSide { get; }

    private bool IsPlusInfinite => RightSide == ulong.MaxValue;
    /// <summary>
    /// A left bound of zero prints as closed "[" and IsInRange includes it, so a zero-byte
    /// value fits in a bucket starting at zero.
    /// </summary>
    private string LeftSideBracket => LeftSide == ulong.MinValue ? "[" : "(";
    /// <summary>
    /// A right bound of ulong.MaxValue is shown as an open +∞ end, yet IsInRange still accepts
    /// exactly ulong.MaxValue.
    /// </summary>
    private string RightSideBracket => IsPlusInfinite ? ")" : "]";
    private string FormattedLeftSide
    {
        get
        {
            var formatted = ByteSize.FromBytes(LeftSide);
            return formatted.ToBinaryString();
        }
    }

    private string FormattedRightSide
    {
        get
        {
            var formatted = ByteSize.FromBytes(RightSide);

            return IsPlusInfinite ? "+∞" : formatted.ToBinaryString();
        }
    }

    /// <summary>
    /// Checks if value fit to borders of current interval.
    /// </summary>
    /// <param name="value">The value in bytes.</param>
    /// <returns><see langword="true"/> if value is not in left bracket range and not bigger right side.</returns>
    public bool IsInRange(ulong value)
    {
        // With (1023, 1048575], a value of 1023 is outside and 1048575 is inside.
        return (value > LeftSide || (LeftSide == ulong.MinValue && value == ulong.MinValue)) && value <= RightSide;
    }

    /// <inheritdoc />
    public bool Equals(SizeBucket other)
    {
        return this == other;
    }

    public static bool operator ==(SizeBucket obj1, SizeBucket obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return true;
        }

        if (obj1 is null)
        {
            return false;
        }

        if (obj2 is null)
        {
            return false;
        }

        return obj1.LeftSide == obj2.LeftSide && obj1.RightSide == obj2.RightSide;
    }

    public static bool operator !=(SizeBucket? obj1, SizeBucket? obj2)
    {
        return !(obj1 == obj2);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is SizeBucket bucket && Equals(bucket);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var result = LeftSide.GetHashCode();
            // Multiplying by the odd prime 397 before XOR keeps swapped bounds such as (a, b) and
            // (b, a) from colliding.
            result = (result * 397) ^ RightSide.GetHashCode();
            return result;
        }
    }

    /// <inheritdoc />
    public int CompareTo(SizeBucket other)
    {
        if (other == null!)
        {
            throw new ArgumentNullException(nameof(other));
        }

        // Buckets are ordered by left bound, then by right bound; for example (0, 10] comes before
        // (0, 20], which comes before (5, 6].
        if (Equals(other))
        {
            return 0;
        }

        if (LeftSide < other.LeftSide)
        {
            return -1;
        }

        if (LeftSide == other.LeftSide && RightSide < other.RightSide)
        {
            return -1;
        }

        return 1;
    }


    public override string ToString() =>
        $"{LeftSideBracket}{FormattedLeftSide}, {FormattedRightSide}{RightSideBracket}";
}
