/*
 * Authoring data for containers: initial item ids, with defaults of 30 items and 400 mass.
 */
using System.Collections.Generic;

public abstract class ContainerContext : ItemContext
{
    public List<int> Items;
    public int maxItems = 30;
    public float maxMass = 400f;

    protected ContainerContext()
    {
        Items = new List<int>();
    }
}
