/*
 * Shows one upgrade slot in the carriage upgrade panel. Init sets the tooltip, icon and click
 * handler from the upgrade and rebuilds a scaled level progress bar. A click opens the upgrade
 * dialog only for an owned carriage, and otherwise shows an information message.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUCarriageUpgardeItem : MonoBehaviour {
	public Image icon;
	public Image progressImage;

	public Button button;
	public NUToolTip toolTip;

	public GameObject progressBarRootGo;
	public GameObject progressBarTemplateGo;

	[Range(0.0f, 1.0f)]
	public float upgradeProgressBarScale = 0.6f;

	bool _isOwnedByPlayer; // If carriage not owned by player, we cant run Upgrade dialog

	ICarriageUpgrade _upgrade;

	public void Init(ICarriageUpgrade upgrade, bool isOwnedByPlayer) {
		_upgrade = upgrade;
		_isOwnedByPlayer = isOwnedByPlayer;

		System.Text.StringBuilder tooltipText = new System.Text.StringBuilder();
		tooltipText.AppendLine(_upgrade.Name.Localize(ELCategory.GameLogic).SetColor(UIHelper.ClrHighlight));
		tooltipText.Append(_upgrade.Description.Localize(ELCategory.GameLogic));

		toolTip.text = tooltipText.ToString();

		icon.sprite = _upgrade.Icon;

		// Listeners are cleared first so calling Init again does not register the click handler
		// twice.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(OnClickButtonUpgrade);

		// The old progress bar is deleted before a new one is created from the template with the
		// upgrade's max and current level.
		progressBarRootGo.transform.DeleteAllChildren(0);

		NUProgressBar progressBar = Instantiate(progressBarTemplateGo).GetComponent<NUProgressBar>();
		var progressBarTransform = progressBar.transform;
		progressBarTransform.SetParent(progressBarRootGo.transform, false);
		progressBarTransform.localScale = Vector3.one * upgradeProgressBarScale;
		progressBar.Init(_upgrade.MaxLevel, _upgrade.CurrentLevel);
	}
	
	void OnClickButtonUpgrade() {
		if (_isOwnedByPlayer) {
			UIManager.instance.CarriageUpgrade.Show(_upgrade);
		} else {
			UIManager.instance.InfoDialog.Show("Information".Localize(ELCategory.GameLogic), null, "To upgrade carriage, you need to buy it first.".Localize(ELCategory.GameLogic), "Continue".Localize(ELCategory.GameLogic));
		}
	}

}
