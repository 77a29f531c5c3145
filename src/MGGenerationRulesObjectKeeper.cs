/*
 * Fixes the keeper's type argument to MiniGameGenerationRulesHolder and adds no members.
 */
using System;
using UnityEngine;

[Serializable]
public class MGGenerationRulesObjectKeeper : GameObjectKeeperTyped<MiniGameGenerationRulesHolder>
{
	
}
