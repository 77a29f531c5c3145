/*
 * Holds static game utilities: a lazily parsed revision number, a fixed minimum supported
 * revision, and a routine that renders the main camera without its UI layer into a 256×192
 * texture.
 */
using System;
using UnityEngine;

public class GameHelper
{
    public const int SaveScreenWidth = 256;
    public const int SaveScreenHeight = 192;

    private static int _svnRevision;

    public static int SvnRevision
    {
        get
        {
            // Zero marks the value as not yet parsed. A parse failure caches 1, so the warning is
            // logged once.
            if (_svnRevision == 0)
            {
                try
                {
                    _svnRevision = int.Parse(Svn.Revision);
                }
                catch (Exception)
                {
                    Debug.LogWarning("Can't parse current revision. Use default revision value 1");
                    _svnRevision = 1;
                }
            }

            return _svnRevision;
        }
    }

    public static int LastSupportedRevision
    {
        get
        {
            return 10150;
        }
    }

    public static Texture2D GetScreenShot()
    {
        if (Camera.main == null)
        {
            return null;
        }

        RenderTexture ren = new RenderTexture(SaveScreenWidth, SaveScreenHeight, 24);
        RenderTexture currentRenerTexture = Camera.main.targetTexture;

        // The UI layer is masked out only for this single Render call and restored straight after,
        // so the shot shows the scene without UI. The camera's previous target texture is put back
        // before returning.
        Camera.main.cullingMask &= ~(1 << (LayerMask.NameToLayer("UI")));
        Camera.main.targetTexture = ren;
        Texture2D shot = new Texture2D(SaveScreenWidth, SaveScreenHeight, TextureFormat.ARGB32, false);
        Camera.main.Render();
        Camera.main.cullingMask |= 1 << (LayerMask.NameToLayer("UI"));
        RenderTexture.active = ren;
        shot.ReadPixels(new Rect(0, 0, SaveScreenWidth, SaveScreenHeight), 0, 0);
        shot.Apply();
        Camera.main.targetTexture = currentRenerTexture;
        RenderTexture.active = null;
        return shot;
    }
}
