/*
 * View for a MiniGame model that adds two inspector fields, a flag and a material, and no behavior
 * of its own.
 */
using UnityEngine;

public class MiniGameView : BaseView<MiniGame, MiniGameContext>
{
    public bool debugNodes;

    public Material debugMaterial;
    
    public MiniGameView()
    {
    }
}
