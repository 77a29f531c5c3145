/*
 * Empty dialog marked obsolete as an error, so any code that refers to it fails to compile; its
 * attribute names NUHospitalDialog as the replacement.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Obsolete("Deprecated class. Use NUHospitalDialog instead", true)]
public class NUHealDialog : NUDialog<NUHealDialog>
{
    public Button healButton;

    private void Awake()
    {
    }

    public void Show(Person person, DialogResult callBackResult)
    {
    }

    private void OnHealButtonClick()
    {
    }

    private void UpdateDialog()
    {
    }
}
