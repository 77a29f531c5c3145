#region Imports

#region .NET

using System;

#endregion .NET

#region Implementation

#region Project


#endregion Project

#endregion Implementation

#endregion Imports

/// <summary>
/// Class that store probability of user to choose <see cref="node"/>.
/// </summary>
[Serializable]
public class WaypointLink
{
    /// <summary>
    /// Linked node.
    /// </summary>
    [NonSerialized]
    public WaypointNode node;

    /// <summary>
    /// Index of linked node.
    /// </summary>
    public int nodeInd;

    /// <summary>
    /// Probability of choosing this link.
    /// </summary>
    public float prob;

    /// <summary>
    /// Minimum <see cref="Train"/> size for using this link.
    /// By default any size allowed for using.
    /// </summary>
    public int minTrainSizeToUse = 1;

    #region Properties

    public int NodeInd
    {
        get { return nodeInd; }
        // Written apart from node, which is not serialized; after loading only this index links
        // the nodes.
        set { nodeInd = value; }
    }

    #endregion
}
