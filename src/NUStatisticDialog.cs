/*
 * Hosts NUStatistic in a dialog. Show(true) syncs the toggle with Options.ShowMonthlyReport,
 * refreshes labels, runs NUStatistic.Init and only then shows; without a NUStatistic child it
 * returns without showing. Customize registers for localization and OnDestroy unregisters.
 */
using JetBrains.Annotations;
using UnityEngine.UI;

public class NUStatisticDialog : NUDialog<NUStatisticDialog>, ILocalized
{
	public Text txtButtonOk;
	public Text txtToggle;
	public Toggle toggle;

	protected override DialogCustomize Customize()
	{
		LocalizationHelper.RegisterLocalized(this);
		var customize = new DialogCustomize("Monthly report".Localize());
		return customize;
	}

	public override void Show(bool isShow = true)
	{
		if (!isShow)
		{
			base.Show(false);
			return;
		}

		toggle.isOn = Options.ShowMonthlyReport;

		var nuStatistic = GetComponentInChildren<NUStatistic>(true);
		if (nuStatistic == null)
		{
			return;
		}

		LocalizationChanged();
		nuStatistic.Init();
		base.Show(true);
	}

	public void LocalizationChanged()
	{
		txtButtonOk.text = "Ok".Localize();
		txtToggle.text = "Show every month".Localize();
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}

	/// <summary>
	/// Writes the toggle state straight back to the option.
	/// </summary>
	public void OnClickToggleShowDialog()
	{
		Options.ShowMonthlyReport = toggle.isOn;
	}

	public void OnClickButtonClose()
	{
		UIManager.instance.StatisticDialog.Show(false);
	}
}
