/*
 * Fills a help table with the current key bindings each time the dialog is shown. Rows are grouped
 * under section captions, and a debug section is added only when debug tools are enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUHotKeys : NUDialog<NUHotKeys> {

	public GameObject itemGo;
	public GameObject itemCaptionGo;
	public GameObject itemSpaceGo;
	public Transform tableRoot;
  public Color clrImageBg1;
  public Color clrImageBg2;

  /// <summary>
  /// Row count since the last section caption; its parity picks the row background.
  /// </summary>
  int _itemCounter;

  public override void Show(bool isShow = true)
    {
        if (isShow)
        {
            UpdateInfo();
        }
        base.Show(isShow);
    }

  void AddItem(string strCaption, KeyCode keyCode)
  {
    // The KeyCode enum name is used as the displayed key.
    AddItem(strCaption, keyCode.ToString());
  }

  void AddItem(string strCaption, string strValue)
  {
    Transform ropeObj = Instantiate(itemGo).transform;
    ropeObj.SetParent(tableRoot, false);
    _itemCounter++;
    Text caption = ropeObj.FindChild("Caption").GetComponent<Text>();
    Text value = ropeObj.FindChild("Value").GetComponent<Text>();
    Image image = ropeObj.GetComponent<Image>();

    caption.text = strCaption.Localize(ELCategory.GameLogic);
    value.text = strValue;
    // The counter is already incremented here, so the first row under a caption has count 1 and
    // uses clrImageBg2, and the next uses clrImageBg1.
    image.color = _itemCounter % 2 == 0 ? clrImageBg1 : clrImageBg2;
  }

  void AddItemCaption(string strCaption)
  {
    Transform captionGo = Instantiate(itemCaptionGo).transform;
    captionGo.SetParent(tableRoot, false);
    Text caption = captionGo.FindChild("Caption").GetComponent<Text>();
    caption.text = strCaption;
    // Resets the alternation so that each section starts on the same colour.
    _itemCounter = 0;
  }

  void AddItemSpace()
  {
    Transform spaceGo = Instantiate(itemSpaceGo).transform;
    spaceGo.SetParent(tableRoot, false);
  }

  public void UpdateInfo()
  {
    SetDialogLocalizedCaption("Help_Menu_Title".Localize(ELCategory.GameLogic));

    var keys = SpecialModifiersGUI.Context;
    // Old rows are deleted so that repeated Show calls don't stack duplicates.
    tableRoot.DeleteAllChildren();

    AddItemCaption("Common_helpmenu".Localize(ELCategory.UGUI));
    AddItem("Help_helpmenu".Localize(ELCategory.UGUI), keys.showHelp);
    AddItem("Quick_Save_helpmenu".Localize(ELCategory.UGUI), keys.quickSave);
    AddItem("Quick_Load_helpmenu".Localize(ELCategory.UGUI), keys.quickLoad);
    AddItemSpace();

    AddItemCaption("City Station_helpmenu".Localize(ELCategory.UGUI));
    AddItem("Enter/Exit Station_helpmenu".Localize(ELCategory.UGUI), keys.enterOrExitLocation);
    AddItem("Go to Market_helpmenu".Localize(ELCategory.UGUI), keys.enterMarket);
    AddItem("Enter Depot_helpmenu".Localize(ELCategory.UGUI), keys.enterDepo);
    AddItemSpace();

    AddItemCaption("Train Driving_helpmenu".Localize(ELCategory.UGUI));
    AddItem("Power Up_helpmenu".Localize(ELCategory.UGUI), keys.powerUp);
    AddItem("Power Down_helpmenu".Localize(ELCategory.UGUI), keys.powerDown);
    AddItem("Brake_helpmenu".Localize(ELCategory.UGUI), keys.brake);
    AddItem("Booster Valve_helpmenu".Localize(ELCategory.UGUI), keys.faf);
    AddItem("Whistle_helpmenu".Localize(ELCategory.UGUI), keys.whistle);
    AddItem("Pause_helpmenu".Localize(ELCategory.UGUI), "Space_helpmenu".Localize(ELCategory.UGUI));
    AddItem("Selecting Crew".Localize(ELCategory.UGUI), "1, 2, 3...");
    AddItemSpace();

    if (SpecialModifiers.Context.enableDebugTools)
    {
      AddItemCaption("Debug");
      // Concatenating the two KeyCodes shows both key names, for example speed-up / slow-down.
      AddItem("Time +/-", keys.timeSpeedUp + " / " + keys.timeSlowDown);
      AddItem("HP labels", keys.showHPLabelsButton);
      AddItem("HP bars", keys.showHPBarsButton);
      AddItem("Console",  keys.showCustomLog);
      AddItem("Switch camera mode (F10 - def)", "F2 - F9");
      AddItem("Enable camera rotation", keys.enableCameraRotationButton);
      AddItem("Riders", "R");
      AddItem("Bound box (Action scene)", keys.showBoundinBoxButton);
    }
  }
}
