/*
 * Per-node world map modifiers: an id and the town modifiers of that node.
 */
using System;


[Serializable]
public class WorldMapNodeModifiersContext : BaseModifiersContext {

    public int id;

    public WorldMapTownModifiersContext townModifierContext;

    public WorldMapNodeModifiersContext() { }
		
    public WorldMapNodeModifiersContext(WorldMapNodeModifiersContext reference) { 
        id = reference.id;
        // The town context is copied through its own copy constructor, not shared.
        townModifierContext = new WorldMapTownModifiersContext(reference.townModifierContext);
    }
}
