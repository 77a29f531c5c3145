/*
 * Keeps a lazily created scene singleton that holds registered character views and calls
 * UpdateCharacterView on each one every frame while isEnabled is true. Views join and leave
 * through the register and release calls. Destroying the manager empties the list and clears the
 * static instance, so the next Instance access builds a fresh GameObject.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class CharacterViewManager : MonoBehaviour
{
    private static CharacterViewManager _instance;

    private readonly List<CharacterView> _characterViews;
    public bool isEnabled = true;

    public CharacterViewManager()
    {
        _characterViews = new List<CharacterView>();
    }

    public static CharacterViewManager Instance
    {
        get
        {
            // Unity's overloaded null check is also true for a destroyed component, so a destroyed
            // manager is replaced here as well.
            if (_instance == null)
            {
                var go = new GameObject("CharacterViewManager");
                _instance = go.AddComponent<CharacterViewManager>();
            }

            return _instance;
        }
    }

    public void RegisterCharacterView(CharacterView characterView)
    {
        // Duplicates are ignored, so a view registered twice is still updated only once per frame.
        if (!_characterViews.Contains(characterView))
        {
            _characterViews.Add(characterView);
        }
    }

    public void ReleaseCharacterView(CharacterView characterView)
    {
        if (_characterViews.Contains(characterView))
        {
            _characterViews.Remove(characterView);
        }
    }

    [UsedImplicitly]
    private void Update()
    {
        if (isEnabled)
        {
            for (int i = 0; i < _characterViews.Count; i++)
            {
                var view = _characterViews[i];
                // Views destroyed without being released compare equal to null and are skipped,
                // but they stay in the list.
                if (view != null)
                {
                    view.UpdateCharacterView();
                }
            }
        }
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        _characterViews.Clear();
        _instance = null;
        Destroy(gameObject);
    }
}
