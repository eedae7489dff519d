/*
 * Scores how similar two texts are, given as ushort code chunks, in two tiers. A cluster score is
 * the Jaccard percentage of shared shingles. The family score comes from CompareShingledPrecise,
 * which runs only when family comparison is requested and the cluster score reaches its threshold.
 * It uses the shingle union to split both texts into paired differing fragments. CompareDiffed2
 * prices each pair: it trims shared ends, splits on the most common character, aligns the chunks
 * by longest common subsequence, and costs each unmatched run with LevDistance or a recursive
 * split. The distance routines give up early and report the longer length once a budget derived
 * from the family threshold is exceeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.NearDuplicate.Controller.Index;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public static class CompareEngine
    {
        #region cluster-level comparisons

        /// <summary>
        /// Levenshtein distance kept in two rolling rows of rowLen + 1 cells, which are swapped
        /// after each column character. A maxDiff of zero or less disables the cutoff by setting it
        /// above any possible distance. An empty side returns the other side's length. Example:
        /// "abc" against "abd" ends with v0[3] = 1.
        /// </summary>
        internal static int LevDistance(CodeChunk rowStr, CodeChunk colStr, int maxDiff)
        {
            int rowLen = rowStr.Length;
            int colLen = colStr.Length;
            int rowColMaxLen = (rowLen > colLen) ? rowLen : colLen;
            if (maxDiff <= 0) maxDiff = rowColMaxLen + 1;
            if (rowLen <= 0) return colLen;
            if (colLen <= 0) return rowLen;

            var v0 = new int[rowLen + 1];
            var v1 = new int[rowLen + 1];

            int i;

            for (i = 0; i < rowLen + 1; i++)
                v0[i] = i;

            for (int j = 1; j <= colLen; j++)
            {
                v1[0] = j;

                ushort colChar = colStr[j - 1];
                int minRowVal = j;

                // add and compare cost to next array entry
                for (i = 1; i <= rowLen; i++)
                {
                    int cost = (rowStr[i - 1] == colChar) ? 0 : 1;
                    int a = v1[i - 1] + 1;
                    int b = v0[i] + 1;
                    int c = v0[i - 1] + cost;

                    if (b < a) a = b;
                    if (c < a) a = c;
                    v1[i] = a;

                    if (a < minRowVal) minRowVal = a;
                }

                // No cell in the next row can be smaller than the smallest cell of this row, so
                // once every cell exceeds maxDiff the final distance must too. The longer length
                // is returned as a "too different" result instead.
                if (minRowVal > maxDiff) return rowColMaxLen;

                int[] vTmp = v0;
                v0 = v1;
                v1 = vTmp;
            }

            return v0[rowLen];
        }

        /// <summary>
        /// The comparison is fast when fastComparisonThreshold is non-negative and either code
        /// reaches that length. A fast comparison turns off the family-level pass, leaving only the
        /// shingle-based cluster score. A negative threshold never makes a comparison fast.
        /// Example: with a threshold of 5000, lengths 4000 and 6000 give a fast comparison.
        /// </summary>
        public static CompareResult Compare(
            TCode code1,
            TCode code2,
            int fastComparisonThreshold,
            byte clusterThreshold,
            byte familyThreshold)
        {
            bool fastComparison = fastComparisonThreshold >= 0 && (code1.Length >= fastComparisonThreshold || code2.Length >= fastComparisonThreshold);
            var code1Chunk = new CodeChunk(code1.Code);
            var code1Shingles = new ArrayShingler(code1Chunk);
            var code2Chunk = new CodeChunk(code2.Code);
            var code2Shingles = new ArrayShingler(code2Chunk);
            return Compare(code1Chunk, code1Shingles, code2Chunk, code2Shingles, fastComparison, clusterThreshold, familyThreshold);
        }

        /// <summary>
        /// The fast flag is inverted into the familyCompare argument of CompareShingled.
        /// </summary>
        internal static CompareResult Compare(CodeChunk code1, ArrayShingler shingles1, CodeChunk code2, ArrayShingler shingles2, bool fastComparison, byte clusterThreshold, byte familyThreshold)
        {
            return CompareShingled(code1, shingles1, code2, shingles2, !fastComparison, clusterThreshold, familyThreshold);
        }

        /// <summary>
        /// Turns an edit distance into a 0-100 similarity over the longer full length. LevDistance
        /// gets a cutoff equal to the distance the threshold allows. Example: full lengths 200 and
        /// 180 with threshold 75 give a cutoff of ceil(200 × 0.25) = 50. A distance of 15 then
        /// yields 100 - 7 = 93, since 7.5 is truncated.
        /// </summary>
        internal static int CompareLevenshtein(CodeChunk rowStr, int rowFullLen, CodeChunk colStr, int colFullLen, int threshold)
        {
            int maxLen = (rowFullLen < colFullLen) ? colFullLen : rowFullLen;
            int minSimilar = (int)Math.Ceiling(maxLen * (1.0 - threshold / 100.0));
            int levDist = LevDistance(rowStr, colStr, minSimilar);
            return 100 - (int)(100.0 * levDist / maxLen);
        }

        #endregion cluster-level comparisons

        #region family-level comparisons

        /// <summary>
        /// Counts each character over both chunks together and returns the one with the highest
        /// count that is not already in ignoreChars. A later key needs a strictly higher count to
        /// displace the current pick. The pick is appended to ignoreChars, so callers that pass the
        /// list on get a different delimiter at the next level. If every character is ignored or
        /// both chunks are empty, 0 is returned and added.
        /// </summary>
        private static ushort GetMostCommonChar(CodeChunk str1, CodeChunk str2, ref List<ushort> ignoreChars)
        {
            var tmpDict = new Dictionary<ushort, int>();
            foreach (ushort c in str1)
            {
                if (tmpDict.ContainsKey(c))
                {
                    tmpDict[c]++;
                    continue;
                }
                tmpDict.Add(c, 1);
            }
            foreach (ushort c in str2)
            {
                if (tmpDict.ContainsKey(c))
                {
                    tmpDict[c]++;
                    continue;
                }
                tmpDict.Add(c, 1);
            }

            ushort char1 = 0;
            int ctChar1 = 0;
            foreach (ushort c in tmpDict.Keys)
            {
                if (tmpDict[c] <= ctChar1) continue;
                if (ignoreChars != null && ignoreChars.Contains(c)) continue;
                char1 = c;
                ctChar1 = tmpDict[c];
            }

            if (ignoreChars != null) ignoreChars.Add(char1);

            return char1;
        }

        /// <summary>
        /// Estimates the edit distance between two chunks, returning the longer length as soon as
        /// the running total passes maxDiff. The shared prefix and suffix cost nothing. The rest of
        /// each side is split at mostCommonChar, the chunk sequences are aligned by longest common
        /// subsequence, and each run of unmatched chunks is costed separately. ignoreChars holds
        /// the delimiters already used on this path and is copied before each recursive call, so
        /// sibling calls do not see each other's picks.
        /// </summary>
        private static int CompareDiffed2(
            CodeChunk rowStr,
            CodeChunk colStr,
            int maxDiff,
            ushort mostCommonChar,
            List<ushort> ignoreChars)
        {
            int rowColMaxLen = (rowStr.Length > colStr.Length) ? rowStr.Length : colStr.Length;
            int retVal = 0;

            if (rowStr == colStr) return 0;

            int commonStartChars = CountCommonStartChars(rowStr, colStr);
            // The suffix count is clamped so prefix and suffix never overlap in the shorter chunk.
            // Example: "aaa" and "aaaa" share a 3-character prefix and a 3-character suffix, and
            // the clamp gives min(3, 3 - 3) = 0.
            int commonEndChars   = Math.Min(CountCommonEndChars(rowStr, colStr), Math.Min(rowStr.Length, colStr.Length) - commonStartChars);

            List<CodeChunk> rowChunks;
            // Chunks of up to 3000 characters split with a minimum piece size of 3. Longer ones
            // use length / 1000, so every piece but the last holds at least a thousandth of the
            // chunk. Example: 12000 characters need at least 12 per piece.
            if (rowStr.Length <= 3000)
            {
                rowChunks = partitionString(rowStr, commonStartChars, commonEndChars, mostCommonChar, 3);
            }
            else
            {
                rowChunks = partitionString(rowStr, commonStartChars, commonEndChars, mostCommonChar, rowStr.Length / 1000);
            }

            List<CodeChunk> colChunks;
            if (colStr.Length <= 3000)
            {
                colChunks = partitionString(colStr, commonStartChars, commonEndChars, mostCommonChar, 3);
            }
            else
            {
                colChunks = partitionString(colStr, commonStartChars, commonEndChars, mostCommonChar, colStr.Length / 1000);
            }


            // When one side has no chunks, the whole chunked length of the other side counts as
            // the difference.
            if (rowChunks.Count == 0 && colChunks.Count == 0)
            {
                retVal = 0;//no changes, return 0 to prevent exception in integer arithmetic
            }
            else if (rowChunks.Count == 0)
            {
                retVal = colChunks.Select(c => c.Length).Sum();
            }
            else if (colChunks.Count == 0)
            {
                retVal = rowChunks.Select(c => c.Length).Sum();
            }
            else
            {
                // C is the longest-common-subsequence length table over chunk prefixes, with row 0
                // and column 0 left at 0. C[i][j] covers the first i row chunks and the first j
                // column chunks, and chunks are matched with ==.
                var C = new int[rowChunks.Count + 1][];
                int i;
                for (i = 0; i <= rowChunks.Count; i++)
                {
                    C[i] = new int[colChunks.Count + 1];
                }

                for (i = 1; i <= rowChunks.Count; i++)
                {
                    for (int j = 1; j <= colChunks.Count; j++)
                    {
                        if (rowChunks[i - 1] == colChunks[j - 1])
                        {
                            C[i][j] = C[i - 1][j - 1] + 1;
                        }
                        else
                        {
                            C[i][j] = Math.Max(C[i - 1][j], C[i][j - 1]);
                        }
                    }
                }

                int lcsLen = C[rowChunks.Count][colChunks.Count];

                int lastMatch = 0;
                var rowFrag = new List<ushort>();
                var colFrag = new List<ushort>();

                // No chunk matches at all. If the shared ends are fewer than half the total chunk
                // count and under a tenth of rowStr's length, the pair is declared wholly
                // different. Otherwise the trimmed middles are compared directly when the row
                // middle is at most 500 characters, or re-split recursively on the next most
                // common character.
                if (lcsLen <= 0)
                {
                    if (commonStartChars + commonEndChars < (rowChunks.Count + colChunks.Count) / 2
                        && commonStartChars + commonEndChars < rowStr.Length / 10)
                    {
                        //summarily draw a line, pretty hard to say these two things are the same
                        return rowColMaxLen;
                    }
                    var rowC = new CodeChunk(rowStr, commonStartChars, rowStr.Length - (commonStartChars + commonEndChars));
                    var colC = new CodeChunk(colStr, commonStartChars, colStr.Length - (commonStartChars + commonEndChars));
                    if (rowC.Length <= 500)
                    {
                        return LevDistance(rowC, colC, maxDiff);
                    }
                    var u   = GetMostCommonChar(rowC, colC, ref ignoreChars);
                    return CompareDiffed2(rowC, colC, maxDiff - retVal, u, new List<ushort>(ignoreChars));
                }

                // Walks the table back from the end, prepending unmatched chunks to rowFrag or
                // colFrag so each fragment keeps text order. On ties the column chunk is consumed
                // first.
                var i1 = rowChunks.Count;
                var j1 = colChunks.Count;
                while (i1 > 0 || j1 > 0)
                {
                    if (i1 > 0 && j1 > 0 && rowChunks[i1 - 1] == colChunks[j1 - 1])
                    {
                        // lastMatch is 0 only at the first match after an unmatched stretch, or at
                        // the very first match, so each stretch is costed once. Row fragments of
                        // up to 500 characters use LevDistance, and larger ones use a recursive
                        // split. Empty fragments cost 0 because LevDistance returns the other
                        // side's length. The budget passed down shrinks by what has already been
                        // spent.
                        if (lastMatch <= 0)
                        {
                            if (rowFrag.Count <= 500)
                                retVal += LevDistance(new CodeChunk(rowFrag), new CodeChunk(colFrag), maxDiff - retVal);
                            else
                            {
                                var ragT = new CodeChunk(rowFrag);
                                var fragT = new CodeChunk(colFrag);
                                var u1   = GetMostCommonChar(ragT, fragT, ref ignoreChars);
                                retVal += CompareDiffed2(ragT, fragT, maxDiff - retVal, u1, new List<ushort>(ignoreChars));
                            }
                            if (retVal > maxDiff) return rowColMaxLen;// too differenet stop trying
                            rowFrag = new List<ushort>();
                            colFrag = new List<ushort>();
                        }
                        i1--;
                        j1--;
                        lastMatch++;
                    }
                    else
                    {
                        if ((j1 > 0 && (i1 == 0 || C[i1][j1 - 1] >= C[i1 - 1][j1])))
                        {
                            lastMatch = 0;
                            colFrag.InsertRange(0, colChunks[j1 - 1]);
                            j1--;
                        }
                        else if (i1 > 0 && (j1 == 0 || C[i1][j1 - 1] < C[i1 - 1][j1]))
                        {
                            lastMatch = 0;
                            rowFrag.InsertRange(0, rowChunks[i1 - 1]);
                            i1--;
                        }
                    }
                }
                // Unmatched chunks left at the start of both strings form a final stretch. Here
                // the limit for direct Levenshtein is 200 characters rather than 500.
                if (lastMatch <= 0)
                {
                    if (rowFrag.Count <= 200)
                        retVal += LevDistance(new CodeChunk(rowFrag), new CodeChunk(colFrag), maxDiff - retVal);
                    else
                    {
                        var ragT = new CodeChunk(rowFrag);
                        var fragT = new CodeChunk(colFrag);
                        var u1   = GetMostCommonChar(ragT, fragT, ref ignoreChars);
                        retVal += CompareDiffed2(ragT, fragT, maxDiff - retVal, u1, new List<ushort>(ignoreChars));
                    }
                }
            }

            return retVal;
        }

        #endregion family-level comparisons

        /// <summary>
        /// The cluster score is the Jaccard percentage of shingles, common × 100 / (count1 + count2
        /// - common). Example: 30 and 40 shingles with 20 shared give 2000 / 50 = 40. Empty shingle
        /// sets on either side return a default result, since no ratio can be formed.
        /// </summary>
        private static CompareResult CompareShingled(CodeChunk code1, ArrayShingler shingles1, CodeChunk code2, ArrayShingler shingles2, bool familyCompare, byte clusterThreshold, byte familyThreshold)
        {
            if (code1 == code2) return new CompareResult(100, 100);//just in case they aren't distinct instances of CodeChunk but are instead the same instance, the code below breaks on the same reference.

            if (shingles1.Count == 0 || shingles2.Count == 0) return new CompareResult();

            int commonShingles = ArrayShingler.CountCommonShingles(shingles1, shingles2);
            var clusterConfidence = (byte)((commonShingles * 100 / (shingles1.Count + shingles2.Count - commonShingles)));//function for shingle comparison simmilarity and LevDistance simmilarity seem reversed.
            byte? familyConfidence;
            // The precise pass runs only when family comparison is on and the cluster score
            // already reaches clusterThreshold. Its result is raised to the cluster score when
            // lower or null, and any exception falls back to the cluster score.
            if (familyCompare && clusterConfidence >= clusterThreshold)
            {
                try
                {
                    var shingles = ArrayShingler.Union(shingles1, shingles2, commonShingles);
                    familyConfidence = CompareShingledPrecise(code1, code2, shingles, familyThreshold);
                    if (familyConfidence == null || clusterConfidence > familyConfidence.Value)
                    {
                        familyConfidence = clusterConfidence;
                    }
                }
                catch //can only fail if the above logic is faulty
                {
                    familyConfidence = clusterConfidence;
                }
            }
            else
            {
                familyConfidence = clusterConfidence;
            }

            // A family score below familyThreshold becomes null. This also holds when it was
            // copied from a cluster score that is below that threshold.
            if ((familyConfidence ?? 0) < familyThreshold)
            {
                familyConfidence = null;
            }

            return new CompareResult(clusterConfidence, familyConfidence);
        }

        /// <summary>
        /// Returns a family confidence from an edit-distance estimate, or null when the pair cannot
        /// reach familyThreshold. After the swap, rowStr is the longer chunk, with ties broken by
        /// the first differing character. The length check is therefore shorter ÷ longer: 900 and
        /// 1000 characters pass a threshold of 85 because 90 ≥ 85.
        /// </summary>
        private static byte? CompareShingledPrecise(CodeChunk rowStr, CodeChunk colStr, IntShingler commonShingles, byte familyThreshold)
        {
            if (SortOrder(rowStr, colStr) < 0) //we want the smaller string as the row, to be consistent with any comparison that does not depend on shingles.
                return CompareShingledPrecise(colStr, rowStr, commonShingles, familyThreshold);

            if ((colStr.Length * 100) / rowStr.Length >= familyThreshold)
            {
                List<CodeChunk> rowFrags, colFrags;
                // The two lists are read in step, rowFrags[i] against colFrags[i]. A null result
                // leaves the whole chunks as the only pair.
                IntShingler.Dedupe(rowStr, colStr, commonShingles, out rowFrags, out colFrags); // rowFrags and colFrags are now lists of unique shingled areas relative to rowStr and colStr

                if (rowFrags == null) //not commonly different enough to be interesting
                {
                    rowFrags = new List<CodeChunk> { rowStr };
                    colFrags = new List<CodeChunk> { colStr };
                }

                // maxDiff is the edit distance the threshold permits over the longer length.
                // Example: 1000 characters at a threshold of 50 allow 500.
                int maxDiff = (int)Math.Ceiling((rowStr.Length > colStr.Length ? rowStr.Length : colStr.Length) * (1.0 - (familyThreshold / 100.0)));
                var diff = 0;
                var ignoreChars = new List<ushort>();
                // The delimiter is chosen once over both whole chunks and stays in ignoreChars, so
                // recursive splits inside any fragment move on to other characters. Each fragment
                // gets its own copy of the list.
                var mostCommonChar = GetMostCommonChar(rowStr, colStr, ref ignoreChars);
                for (int i = 0; i < rowFrags.Count; i++)
                {
                    diff += CompareDiffed2(rowFrags[i], colFrags[i], maxDiff - diff, mostCommonChar, new List<ushort>(ignoreChars));
                    // Distance accumulates across fragments, and each call receives only the
                    // remaining budget. Going over maxDiff means the threshold cannot be met.
                    if (diff > maxDiff)
                        return null;
                }

                // Confidence is the percentage not edited. Example: a total distance of 60 over a
                // longer length of 1000 gives 100 - 6 = 94. A score of 0 is reported as null.
                var confidence = (byte)(100 - (diff * 100) / (rowStr.Length > colStr.Length ? rowStr.Length : colStr.Length));

                if (confidence > 0) return confidence;
            }

            return null;
        }

        /// <summary>
        /// Orders by length first and then by the first differing character, giving 0 only for
        /// equal content. The character loop runs only when the lengths match, so indexing colStr
        /// stays in range.
        /// </summary>
        private static int SortOrder(CodeChunk rowStr, CodeChunk colStr)
        {
            int sortOrder = rowStr.Length - colStr.Length;
            for (int i = 0; i < rowStr.Length && sortOrder == 0; i++)
                sortOrder = rowStr[i] - colStr[i];
            return sortOrder;
        }

        private static int CountCommonStartChars(CodeChunk rowStr, CodeChunk colStr)
        {
            // Length of the shared prefix, bounded by the shorter chunk.
            int commonCount = 0;
            int maxCount = (rowStr.Length < colStr.Length) ? rowStr.Length : colStr.Length;
            for (int i = 0; i < maxCount; i++)
            {
                if (rowStr[i] != colStr[i])
                    break;
                commonCount++;
            }
            return commonCount;
        }

        // In pathological cases ... this could count too much out of smaller string ... causing future problem
        private static int CountCommonEndChars(CodeChunk rowStr, CodeChunk colStr)
        {
            // Aligns the two ends by offsetting into the longer chunk by the length difference,
            // then counts matching characters backwards. The count can reach the full shorter
            // length, which CompareDiffed2 clamps against the prefix.
            CodeChunk smallStr, bigStr;
            if (rowStr.Length < colStr.Length)
            {
                smallStr = rowStr;
                bigStr = colStr;
            }
            else
            {
                smallStr = colStr;
                bigStr = rowStr;
            }
            int smallL = smallStr.Length;
            int bigL = bigStr.Length;
            int diffL = bigL - smallL;
            int commonCount = 0;
            for (int i = smallL - 1; i >= 0; i--)
            {
                if (smallStr[i] != bigStr[i + diffL])
                    break;
                commonCount++;
            }
            return commonCount;
        }

        // In pathological cases this could cause piles of minChunkSize code pieces and cause sever slow down
        private static List<CodeChunk> partitionString(CodeChunk aString, int start, int end, ushort delim, int minChunkSize)
        {
            // Splits the span from start to Length - end into pieces that end just after a delim
            // character. A cut is made only once the piece, including the delimiter, is at least
            // minChunkSize long. The remainder is appended, even when empty, whenever start does
            // not pass Length - end. Example: "ab,c,de" with ',' and a minimum of 3 gives "ab,"
            // and "c,de", since "c," is only 2 long.
            var frags = new List<CodeChunk>();
            int prevDelim = start;
            for (int i = start; i < aString.Length - end; i++)
            {
                if (aString[i] == delim && (i - prevDelim) + 1 >= minChunkSize)
                {
                    frags.Add(new CodeChunk(aString, prevDelim, (i - prevDelim) + 1));
                    prevDelim = i + 1;
                }
            }
            if (prevDelim <= aString.Length - end)
                frags.Add(new CodeChunk(aString, prevDelim, (aString.Length - end) - prevDelim));
            return frags;
        }
    }
}
