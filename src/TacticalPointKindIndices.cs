/*
 * Stores index data for a tactical point kind: indices with their length, and difficultiesIndices
 * as consecutive min and max pairs, from which an adjacency array with the same pair layout is
 * derived.
 */
using System;
[Serializable]
public class TacticalPointKindIndices
{
    public const int DifficultyIndexOffset = 2;
    public const int DefaultDifficutlyIndex = -1;
    public const int DefaultAmoutValue = 0;

    public int[] indices;
    public int length;

    public int[] difficultiesIndices;
    public int[] difficultiesAdjacency;

    public TacticalPointKindIndices()
    {

    }

    public TacticalPointKindIndices(int[] indices, int[] difficultiesIndices)
    {
        SetIndices(indices, difficultiesIndices);
    }

    public void SetIndices(int[] indices, int[] difficultiesIndices)
    {
        this.indices = indices;
        this.difficultiesIndices = difficultiesIndices;

        // A null difficulties array leaves the earlier adjacency as it was.
        if(difficultiesIndices != null)
        {
            RefreshDifficultiesAdjacency(difficultiesIndices, ref difficultiesAdjacency);
        }

        if(indices == null)
        {
            length = 0;
        }
        else
        {
            length = indices.Length;
        }
    }

    /// <summary>
    /// Each pair's first slot gets the start index of the next pair with a non-zero span, or -1,
    /// and its second slot gets the span max - min + 1, or 0 when max is negative. Pairs (0,2),
    /// (-1,-1), (3,3) give [4,3,-1,0,-1,1].
    /// </summary>
    private static void RefreshDifficultiesAdjacency(int[] difficultiesIndices, ref int[] difficultiesAdjacency)
    {
        int len = difficultiesIndices.Length/2;

        if (difficultiesAdjacency == null || difficultiesAdjacency.Length != len)
        {
            difficultiesAdjacency = new int[len * 2];
        }

        // The from slot of each difficulty that has points links to the next such difficulty.
        int previousFromIndex = -1;
        for (int i = 0; i < len; ++i)
        {
            int fromIndex = i * 2;
            difficultiesAdjacency[fromIndex] = -1; //set an invalid previous point

            int diffMin = difficultiesIndices[fromIndex];
            int diffMax = difficultiesIndices[fromIndex + 1];

            int difficultiesLength = diffMax < 0 ? 0 : diffMax - diffMin + 1;
            difficultiesAdjacency[fromIndex + 1] = difficultiesLength >= 0 ? difficultiesLength : 0;

            if (difficultiesLength > 0)
            {
                if (previousFromIndex != -1)
                    difficultiesAdjacency[previousFromIndex] = fromIndex;
                previousFromIndex = fromIndex;
            }
        }
    }
}
