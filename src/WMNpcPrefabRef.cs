/*
 * Asset reference typed to WMNpcHolder, with behaviour inherited from AssetRef.
 */
using System;

[Serializable]
public class WMNpcPrefabRef : AssetRef<WMNpcHolder>
{
    public WMNpcPrefabRef() { }
}
