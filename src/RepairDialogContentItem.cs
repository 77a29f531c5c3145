/*
 * One selectable breakage row in the repair dialog. The context and index are hidden from the
 * inspector and set from code. Init stores the index, and Toggle flips the selection and updates
 * the checkbox sprite and colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class RepairDialogContentItem : MonoBehaviour
{
   public bool isSelected;

    public GameObject imgBorder;
    [HideInInspector]
    public CarriageBreakageContext context;
    public Image checkBoxImg;
    public Text txtMoney;
    public Text txtTime;
    public Text txtCaption;
    public Text txtDescription;
    [HideInInspector]
    public int breakageIndex;
    public Sprite imgCheckBoxOn;
    public Sprite imgCheckBoxOff;
    public Button itemButton;

    public void Init(int index)
    {
        breakageIndex = index;
    }
    
    public void Toggle()
    {
        isSelected = !isSelected;
        checkBoxImg.sprite = isSelected ? imgCheckBoxOn : imgCheckBoxOff;
        // Selected rows use the positive colour and unselected rows grey; Init does not set these
        // visuals, so the first Toggle does.
        checkBoxImg.color = isSelected ? UIHelper.clrPositiveDarkBG : Color.grey;
    }
}
