/*
 * Binds the shared loader to the character prefab and adds lifecycle hooks. The loaded context's
 * Init runs before it is cached, and its Fini runs when the base Fini unloads it.
 */
using UnityEngine;

public class SpecialModifiersCharacter : BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>
{
	protected override string DbPath { get { return "Database/System/SpecialModifiersCharacterStorage"; } }

	protected override void LoadInternal(SpecialModifiersCharacterContext characterContext)
	{
		characterContext.Init();
        base.LoadInternal(characterContext);
	}

    protected override void UnloadInternal(SpecialModifiersCharacterContext characterContext)
    {
        characterContext.Fini();
        base.UnloadInternal(characterContext);
    }
}
