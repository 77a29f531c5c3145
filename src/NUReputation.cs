/*
 * Shows the player's standing with four organizations, each as a signed number, a localized word
 * and a color. Show refreshes all texts through UpdateInfo before the base Show runs, so the
 * values are current whenever the dialog appears. Hiding skips the refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NUReputation : NUDialog<NUReputation> {

	#region Inspector

	public Text txtNativesRepValue;
	public Text txtNativesRepText;
	public Text txtBanditsRepValue;
	public Text txtBanditsRepText;
	public Text txtUnionRepValue;
	public Text txtUnionRepText;
	public Text txtConfsRepValue;
	public Text txtConfsRepText;

	#endregion

	#region Mono

	protected override DialogCustomize Customize() {
		return new DialogCustomize("Reputation".Localize(ELCategory.GameLogic));
	}

	public override void Show(bool show = true) {
		if(show) {
			UpdateInfo();
		}

		base.Show(show);
	}
	#endregion Mono

	private void UpdateInfo() {
		var unionOrg = Game.orgManager.OrgByName("U.S.");
		var confederacyOrg = Game.orgManager.OrgByName("C.S.");
		var banditsOrg = Game.orgManager.OrgByName("Bandits");
		var indiansOrg = Game.orgManager.OrgByName("Indians");

		// The attitude is scaled by 100 and rounded with Convert.ToInt32, which rounds halves to
		// even; e.g. 0.125 gives 12.5, then 12.
		var natives = Convert.ToInt32(100 * indiansOrg.Attitude(0));
		var bandits = Convert.ToInt32(100 * banditsOrg.Attitude(0));
		var union = Convert.ToInt32(100 * unionOrg.Attitude(0));
		var confeds = Convert.ToInt32(100 * confederacyOrg.Attitude(0));

		txtNativesRepValue.text = UIHelper.NumberWithSignToString(natives, "0");
		txtBanditsRepValue.text = UIHelper.NumberWithSignToString(bandits, "0");
		txtUnionRepValue.text = UIHelper.NumberWithSignToString(union, "0");
		txtConfsRepValue.text = UIHelper.NumberWithSignToString(confeds, "0");


		txtNativesRepText.text = Organization.LocalizedAttitudeWord(indiansOrg.Attitude(0));
		txtBanditsRepText.text = Organization.LocalizedAttitudeWord(banditsOrg.Attitude(0));
		txtUnionRepText.text = Organization.LocalizedAttitudeWord(unionOrg.Attitude(0));
		txtConfsRepText.text = Organization.LocalizedAttitudeWord(confederacyOrg.Attitude(0));

		// The color comes from the raw attitude, not the rounded number.
		txtNativesRepText.color = UIHelper.Color01(indiansOrg.Attitude(0));
		txtBanditsRepText.color = UIHelper.Color01(banditsOrg.Attitude(0));
		txtUnionRepText.color = UIHelper.Color01(unionOrg.Attitude(0));
		txtConfsRepText.color = UIHelper.Color01(confederacyOrg.Attitude(0));
	}
}
