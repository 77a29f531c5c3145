using UnityEngine;

/// <summary>
/// Ties Potion models and views to the generic item controller, adding no members.
/// </summary>
public class PotionController : ItemController<Potion, PotionView,PotionContext> 
{

}
