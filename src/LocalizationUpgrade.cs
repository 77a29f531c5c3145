/*
 * Component that also runs in edit mode and only holds a reference to an I2 LanguageSource.
 */
using Zallelia.Dbtool.Client;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LocalizationUpgrade : MonoBehaviour
{
    public LanguageSource langSource;
}
