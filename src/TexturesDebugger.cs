/*
 * Keeps a per-material backup of main textures and, in RestoreTextures, writes each backed-up
 * Texture2D back onto every loaded material that has a _MainTex texture. Materials that have no
 * backup are logged, and the backup is emptied after each pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class TexturesDebugger : MonoBehaviour
{
    public bool showUI;
    public int buttonSize = 20;

    /// <summary>
    /// Keyed by material instance, each entry holding the texture to put back; the map is cleared
    /// at the end of every restore.
    /// </summary>
    private Dictionary<Material, Texture2D> _texturesBackup = new Dictionary<Material, Texture2D>();

    public void Awake()
    {
    }

    private void RestoreTextures()
    {
        var isBackupEmpty = _texturesBackup.Count == 0;

        // An empty backup returns before Resources.FindObjectsOfTypeAll, which would otherwise
        // scan all loaded materials for nothing.
        if (isBackupEmpty)
        {
            return;
        }

        var materials = Resources.FindObjectsOfTypeAll<Material>();
        foreach (var material in materials)
        {
            if (!material.HasProperty("_MainTex"))
                continue;

            var currentTexture = material.GetTexture("_MainTex") as Texture2D;
            // The as-cast leaves currentTexture null for non-Texture2D main textures, so those
            // materials are skipped along with ones lacking the property.
            if (currentTexture != null)
            {
                if (_texturesBackup.ContainsKey(material))
                {
                    material.mainTexture = _texturesBackup[material];
                }
                else
                {
                    Debug.Log("<color=red>Not Found: </color>" + material.name + " / " + material.GetInstanceID() + " / " + currentTexture.name + " / " + currentTexture.GetInstanceID());
                }
            }
        }

        _texturesBackup.Clear();
    }
}
