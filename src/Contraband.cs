using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the border-check state for the next town: per-goods and wanted catch chances, the goods
/// that would be seized, the fine, and the node they were rolled for.
/// </summary>
public class Contraband
{
	/// <summary>
	/// Save form of the check; lastCheckedNodeId of -1 means no check is pending.
	/// </summary>
	[Serializable]
	public class Data
	{
		public bool isDetectGoods;

		public bool isDetectWanted;

		public int lastCheckedNodeId;

		public float goodsProbability;

		public float wantedProbability;

		public Dictionary<EEconomyGoodsType, int> goods;

		public float fee;
	}

	public float goodsProbability;

	public float wantedProbability;

	public Dictionary<EEconomyGoodsType, int> goods = new Dictionary<EEconomyGoodsType, int>();

	public float fee;

	public bool GoodsDetected { get; private set; }

	public bool WantedDetected { get; private set; }

	public int NodeId { get; set; }

	/// <summary>
	/// Recomputes chances, goods, fine and both detection rolls for a town's economy. A null
	/// economy leaves every earlier value untouched.
	/// </summary>
	public void CalculateProbability(Economy economy)
	{
		if (economy == null)
		{
			return;
		}
		Dictionary<Carriage, float> dictionary = new Dictionary<Carriage, float>();
		Dictionary<Carriage, List<int>> cargoInTrainDict = Game.itemManager.CargoInTrainDict;
		// Scans the town's goods table linearly; a type the table doesn't list counts as legal.
		Func<Economy, EEconomyGoodsType, bool> func = delegate(Economy e, EEconomyGoodsType type)
		{
			int i = 0;
			for (int goodsKindQuantity = Economy.GoodsKindQuantity; i < goodsKindQuantity; i++)
			{
				if (e[i].type == type)
				{
					return e[i].isContraband;
				}
			}
			return false;
		};
		// Fine and goods are reset here, so they always describe only the latest check.
		fee = 0f;
		goods.Clear();
		foreach (KeyValuePair<Carriage, List<int>> item in cargoInTrainDict)
		{
			int num = 0;
			int num2 = 0;
			foreach (int item2 in item.Value)
			{
				IItemable itemable = Game.itemManager.ItemById(item2);
				// Non-cargo items are skipped and count toward neither share.
				if (itemable.Type != EItemType.EconomyItem)
				{
					continue;
				}
				EconomyItem economyItem = itemable as EconomyItem;
				if (!(economyItem == null))
				{
					if (func(economy, economyItem.goodsType))
					{
						num++;
						// Each contraband unit adds one buy price to the fine, so two units of a
						// type worth 50 give 100 before the fee rate.
						fee += economy[(int)economyItem.goodsType].BuyPrice;
						if (goods.ContainsKey(economyItem.goodsType))
						{
							goods[economyItem.goodsType]++;
						}
						else
						{
							goods.Add(economyItem.goodsType, 1);
						}
					}
					else
					{
						num2++;
					}
				}
			}
			int num3 = num + num2;
			// Contraband share of a carriage's cargo: 3 contraband among 4 cargo items gives 0.75.
			float num4 = ((num3 == 0) ? 0f : ((float)num / (float)num3));
			// Carriages with no contraband are left out, so they don't lower the average below.
			if (MathHelper.IsNotZero(num4))
			{
				dictionary.Add(item.Key, num4);
			}
		}
		float num5 = 0f;
		foreach (KeyValuePair<Carriage, float> item3 in dictionary)
		{
			num5 += item3.Value;
		}
		// The average is taken over carriages with contraband only: shares 0.75 and 0.25 give 0.5,
		// whatever the number of clean carriages.
		float num6 = ((dictionary.Count != 0) ? (num5 / (float)dictionary.Count) : 0f);
		goodsProbability = Mathf.Clamp01(num6);
		// Clamped before and after the train rate, so the result stays in [0,1] even if the rate
		// is above 1.
		goodsProbability *= Train.userTrain.ContrabandDetectionRate;
		goodsProbability = Mathf.Clamp01(goodsProbability);
		// The roll is made once here and kept, so reopening the warning shows the same outcome.
		GoodsDetected = Game.random.Value < goodsProbability;
		// The fee rate is applied after the fine is summed and after the goods roll, so it never
		// changes the chance.
		fee *= (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).contrabandFeeRate;
		int count = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), economy.Town.government, OrganizationManager.options.wantedRange.max).Count;
		int count2 = Game.personPool.PersonsInTrain().Count;
		// Wanted share of everyone on the train: 1 wanted among 4 gives 0.25; an empty train gives
		// 0.
		wantedProbability = ((count2 > 0) ? ((float)count / (float)count2) : 0f);
		WantedDetected = Game.random.Value < wantedProbability;
		// Set to -1 here; the node overload stamps the real id afterwards.
		NodeId = -1;
	}

	/// <summary>
	/// Rolls again only when the node changes, so repeated calls for one town keep the same dice. A
	/// node without a town leaves the old state as it was.
	/// </summary>
	public void CalculateProbability(int nodeId)
	{
		if (NodeId != nodeId)
		{
			WorldMapNode node = Game.wmNodeManager.GetNode(nodeId);
			if (node.Town != null)
			{
				CalculateProbability(node.Town.Economy);
				NodeId = nodeId;
			}
		}
	}

	/// <summary>
	/// Returns null, not an empty string, when nobody on the train is wanted by the organization.
	/// </summary>
	public static string WantedPersonNames(OrganizationRef org)
	{
		StringBuilder stringBuilder = new StringBuilder();
		List<Person> list = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), org, OrganizationManager.options.wantedRange.max);
		if (list.Count == 0)
		{
			return null;
		}
		foreach (Person item in list)
		{
			stringBuilder.Append((stringBuilder.Length == 0) ? string.Empty : ", ");
			stringBuilder.Append(item.LocalizedName);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Adds one highlighted "name x count" line per seized type to the caller's list, then deletes
	/// those goods from the player. The goods dictionary itself is left as it is.
	/// </summary>
	public void RemoveContrabandGoods(List<string> goodsNameList)
	{
		foreach (KeyValuePair<EEconomyGoodsType, int> good3 in goods)
		{
			EEconomyGoodsType key = good3.Key;
			int value = good3.Value;
			EconomyItemContext economyItemContext = (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).GetEconomyItemContext(key);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(economyItemContext.name.Localize(ELCategory.Items));
			stringBuilder.Append(" x ");
			stringBuilder.Append(value.ToString());
			goodsNameList.Add(stringBuilder.ToString().SetColor(UIHelper.ClrHighlight));
			Game.player.DeleteGoods(key, value, true, true);
		}
	}

	/// <summary>
	/// Runs the check for the node and reports whether a warning is worth showing. A zero chance
	/// means no warning even when contraband is carried.
	/// </summary>
	public static bool CheckNode(int nodeId)
	{
		Contraband contraband = Game.economyManager.contraband;
		contraband.CalculateProbability(nodeId);
		WorldMapTown town = Game.wmNodeManager.GetTown(nodeId);
		string text = ((town != null) ? WantedPersonNames(town.government) : string.Empty);
		bool flag = contraband.goods.Count > 0 && contraband.goodsProbability > 0f;
		bool flag2 = !string.IsNullOrEmpty(text) && contraband.wantedProbability > 0f;
		return flag || flag2;
	}

	/// <summary>
	/// Returns true only when the town is loaded right away. After the dialog it returns false,
	/// because the callback runs later and sets res too late to matter.
	/// </summary>
	public static bool ShowCheckResultsIfAnyBeforeEnterTown(int nodeId)
	{
		Contraband contraband = Game.economyManager.contraband;
		WorldMapTown town = Game.wmNodeManager.GetTown(nodeId);
		string arg = ((town != null) ? WantedPersonNames(town.government) : string.Empty);
		bool flag = contraband.goods.Count > 0 && contraband.goodsProbability > 0f;
		bool flag2 = !string.IsNullOrEmpty(arg) && contraband.wantedProbability > 0f;
		bool flag3 = flag || flag2;
		// A check rolled for another node is never shown. A check for this node with nothing to
		// warn about is dropped so it can't act on entry.
		if (contraband.NodeId != nodeId || !flag3)
		{
			if (contraband.NodeId == nodeId)
			{
				contraband.Invalidate();
			}
			WorldMap.LoadLevel(nodeId);
			return true;
		}
		Economy economy = town.Economy;
		StringBuilder stringBuilder = new StringBuilder();
		// The builder is still empty here, so this replace has no effect.
		stringBuilder.Replace("{townName}", WorldMap.TownNameById(nodeId).Localize(ELCategory.Name));
		if (flag)
		{
			string text = "In {townName} the following products are contraband:".Localize(ELCategory.GameLogic);
			text = text.Replace("{townName}", WorldMap.TownNameById(nodeId).Localize(ELCategory.Name));
			stringBuilder.Append(text);
			stringBuilder.Append(" ");
			List<string> contrabandGoodsNames = economy.ContrabandGoodsNames;
			int i = 0;
			for (int count = contrabandGoodsNames.Count; i < count; i++)
			{
				stringBuilder.Append(contrabandGoodsNames[i].Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight));
				if (i < count - 1)
				{
					stringBuilder.Append(", ");
				}
			}
			stringBuilder.AppendLine(string.Empty);
			string text2 = "Probability contraband detection is: {probability}.".Localize(ELCategory.GameLogic);
			text2 = text2.Replace("{probability}", UIHelper.PercentToString(contraband.goodsProbability).SetColor(UIHelper.clrNegativeDarkBG));
			stringBuilder.Append(text2);
		}
		// Puts a line break between the goods and wanted sections only when the goods text was
		// written.
		if (!string.IsNullOrEmpty(stringBuilder.ToString()))
		{
			stringBuilder.AppendLine(string.Empty);
		}
		if (flag2)
		{
			stringBuilder.Append("The following persons are wanted in this town:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			stringBuilder.Append(arg.SetColor(UIHelper.ClrHighlight));
			stringBuilder.AppendLine(string.Empty);
			string text3 = "The probability they will be busted is {probability}.".Localize(ELCategory.GameLogic);
			text3 = text3.Replace("{probability}", UIHelper.PercentToString(contraband.wantedProbability).SetColor(UIHelper.clrNegativeDarkBG));
			stringBuilder.Append(text3);
		}
		stringBuilder.AppendLine(string.Empty);
		stringBuilder.Append("Are you sure you want to enter the town?".Localize(ELCategory.GameLogic));
		bool res = false;
		UIManager.instance.InfoDialog.Show("Contraband/Wanted detection".Localize(ELCategory.GameLogic), null, stringBuilder.ToString(), "Yes".Localize(ELCategory.GameLogic), "No".Localize(ELCategory.GameLogic), null, delegate(bool yes, int value)
		{
			if (yes && value == 1)
			{
				WorldMap.LoadLevel(nodeId);
				res = true;
			}
		});
		return res;
	}

	/// <summary>
	/// Marks the check as consumed; PerformActionsInTown does nothing while NodeId is -1.
	/// </summary>
	public void Invalidate()
	{
		NodeId = -1;
		if (UIManager.IsAlive)
		{
			UIManager.instance.PanelTop.UpdateInfo();
		}
	}

	public void RemoveWantedPersonsFromTrain(Organization organization, float minAttitude)
	{
		List<Person> list = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), organization.GetRef(), minAttitude);
		// No dialog is shown when the hero is the only person caught.
		if (list.Count != 1 || list[0] != Game.personPool.Hero())
		{
			string labelOrCaption = "Town Authority".Localize(ELCategory.GameLogic);
			string message = "The following persons were busted".Localize(ELCategory.GameLogic);
			UIManager.instance.DisplayPersonDialog.Show(list, labelOrCaption, message, isPrisoners: true);
		}
		foreach (Person item in list)
		{
			if (item == Game.personPool.Hero())
			{
				// The hero goes to jail for a term set by attitude. Teammates get a fixed 60, and
				// anyone else is destroyed.
				Game.jailManager.ImprisonHero(item, organization, JailManager.AttitudeToTerm());
				continue;
			}
			item.Untrain();
			item.IsPlayerControlled = false;
			item.RemoveView();
			if (item.IsTeammate)
			{
				Game.jailManager.ImprisonPerson(item, 60f);
			}
			else
			{
				Game.personPool.DestroyPerson(item.UID);
			}
		}
	}

	/// <summary>
	/// The dialog can't be closed, so someone must be chosen. The fine is paid and the chosen
	/// person jailed only in the callback.
	/// </summary>
	private void SelectContrabandOwner(Organization organization, StringBuilder sb, float fee)
	{
		List<Person> list = Game.personPool.TeamInTrain();
		float term = JailManager.MoneyToTerm(fee);
		sb.AppendLine("You need to pay additional fee {money}".Localize(ELCategory.GameLogic));
		sb.Replace("{money}", UIHelper.MoneyToString(fee).SetColor(UIHelper.clrNegativeDarkBG));
		sb.AppendLine("Please select the owner of the contraband goods.".Localize(ELCategory.GameLogic));
		sb.AppendLine("This person will be imprisoned for {days}.".Localize(ELCategory.GameLogic).Replace("{days}", UIHelper.DaysHoursToString(term)));
		UIManager.instance.SelectPersonDialog.Show(list, delegate(Person person)
		{
			PayFee(fee, organization.LocalizedName);
			if (person == Game.personPool.Hero())
			{
				Game.jailManager.ImprisonHero(person, organization, term);
			}
			else
			{
				person.Untrain();
				person.IsPlayerControlled = false;
				person.RemoveView();
				Game.jailManager.ImprisonPerson(person, term);
				Game.SaveInTown();
			}
		}, "Contraband detection".Localize(ELCategory.GameLogic), sb.ToString(), "ContinueButton".Localize(ELCategory.GameLogic));
		UIManager.instance.SelectPersonDialog.CloseButtonShown = false;
	}

	/// <summary>
	/// If cash can't cover the fine, the whole fine is recorded as a debt and nothing is taken from
	/// the money now.
	/// </summary>
	private void PayFee(float fee, string organizationName)
	{
		if (Game.player.Money >= fee)
		{
			Game.player.ChangeMoney(0f - fee, EPayment.Fee, playSFX: true, updatePanels: false);
		}
		else
		{
			Game.economyManager.feeManager.Add(new Fee(organizationName, fee, Fee.EType.Contraband));
		}
	}

	public void PerformActionsOnRoad(Organization organization)
	{
		// Penalties on the road run straight off the stored rolls, with no "lucky" message. The
		// flags are cleared afterwards, so each roll is used once.
		if (WantedDetected)
		{
			RemoveWantedPersonsFromTrain(organization, OrganizationManager.options.wantedRange.max);
			float num = (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).roadWantedBustedAttitudeFee;
			organization.ChangeAttitude(num);
		}
		if (GoodsDetected)
		{
			StringBuilder stringBuilder = new StringBuilder();
			List<string> list = new List<string>();
			RemoveContrabandGoods(list);
			stringBuilder.Append("All prohibited goods were confiscated. You lost:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			int i = 0;
			for (int count = list.Count; i < count; i++)
			{
				stringBuilder.AppendLine(list[i]);
			}
			float num2 = (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).roadContrabandAttitudeFee;
			organization.ChangeAttitude(num2);
			stringBuilder.AppendLine("Attitude has been changed {attitude}".Localize(ELCategory.GameLogic));
			stringBuilder.Replace("{attitude}", (num2 * 100f).ToString().SetColor(UIHelper.ClrHighlight));
			SelectContrabandOwner(organization, stringBuilder, fee);
		}
		WantedDetected = false;
		GoodsDetected = false;
		Invalidate();
	}

	public bool PerformActionsInTown(WorldMapTown town)
	{
		if (NodeId == -1)
		{
			return false;
		}
		Organization org = town.government.Org;
		// Captured before the flags are reset, because it is the return value.
		bool goodsDetected = GoodsDetected;
		// The "lucky" path needs a nonzero chance and both rolls failed. If both chances are zero
		// it falls through and does nothing but invalidate.
		if (goodsProbability > 0f || wantedProbability > 0f)
		{
			if (!WantedDetected && !GoodsDetected)
			{
				string message = "You are lucky! No one saw there was something prohibited in your train.".Localize(ELCategory.GameLogic);
				UIManager.instance.InfoPanel.AddText(message, false);
				Invalidate();
				return false;
			}
		}
		if (WantedDetected)
		{
			RemoveWantedPersonsFromTrain(org, OrganizationManager.options.wantedRange.max);
			float num = (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).townWantedBustedAttitudeFee;
			org.ChangeAttitude(num);
		}
		if (GoodsDetected)
		{
			StringBuilder stringBuilder = new StringBuilder();
			List<string> list = new List<string>();
			RemoveContrabandGoods(list);
			stringBuilder.Append("All prohibited goods were confiscated. You lost:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			int i = 0;
			for (int count = list.Count; i < count; i++)
			{
				stringBuilder.AppendLine(list[i]);
			}
			float num2 = (BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context as SpecialModifiersEconomyContext).townContrabandAttitudeFee;
			// Attitude is changed through the town government, not through org as the wanted
			// branch does.
			town.government.ChangeAttitude(num2);
			SelectContrabandOwner(org, stringBuilder, fee);
		}
		WantedDetected = false;
		GoodsDetected = false;
		Invalidate();
		return goodsDetected;
	}

	public static Data GetInitData()
	{
		Data result = new Data
		{
			lastCheckedNodeId = -1,
			goods = new Dictionary<EEconomyGoodsType, int>()
		};
		return result;
	}

	public Data GetSaveData()
	{
		Data result = new Data
		{
			isDetectGoods = GoodsDetected,
			isDetectWanted = WantedDetected,
			lastCheckedNodeId = NodeId,
			goodsProbability = goodsProbability,
			wantedProbability = wantedProbability,
			goods = new Dictionary<EEconomyGoodsType, int>(goods),
			fee = fee
		};
		return result;
	}

	public void Load(Data data)
	{
		if (data != null)
		{
			GoodsDetected = data.isDetectGoods;
			WantedDetected = data.isDetectWanted;
			NodeId = data.lastCheckedNodeId;
			goodsProbability = data.goodsProbability;
			wantedProbability = data.wantedProbability;
			// Copies are kept so the saved data and this object never share one dictionary.
			goods = ((data.goods != null) ? new Dictionary<EEconomyGoodsType, int>(data.goods) : new Dictionary<EEconomyGoodsType, int>());
			fee = data.fee;
		}
	}
}
