/*
 * Carries the editor-authored feature entries that FeatureManager reads from its prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeatureKeyListHolder : MonoBehaviour
{
    public List<InitialFeature> features = null;
}
