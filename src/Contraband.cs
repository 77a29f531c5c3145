/*
 * Checks the train's cargo and passengers against a town's economy and authorities, rolls whether
 * contraband goods or wanted persons are detected, and then applies confiscation, fees,
 * imprisonment and attitude changes. CalculateProbability fills goods, fee, both probabilities and
 * both detection flags, and the node overload records in NodeId the node they were computed for,
 * with -1 meaning no usable check. CheckNode runs or reuses that check, and
 * ShowCheckResultsIfAnyBeforeEnterTown reads the cached result to warn before entering.
 * PerformActionsOnRoad or PerformActionsInTown act on the result and reset it through Invalidate.
 * Data snapshots the same state for saving and loading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Contraband
{
	/// <summary>
	/// Serializable snapshot of the check state; isDetectGoods maps to GoodsDetected,
	/// isDetectWanted to WantedDetected and lastCheckedNodeId to NodeId.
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

	/// <summary>
	/// Chance in the range 0 to 1 that contraband goods are found, set by CalculateProbability.
	/// </summary>
	public float goodsProbability;

	public float wantedProbability;

	/// <summary>
	/// Count of contraband items per goods type found in the last check; RemoveContrabandGoods
	/// confiscates exactly these amounts.
	/// </summary>
	public Dictionary<EEconomyGoodsType, int> goods = new Dictionary<EEconomyGoodsType, int>();

	/// <summary>
	/// Sum of the buy prices of each contraband item, multiplied by the contraband fee rate.
	/// </summary>
	public float fee;

	public bool GoodsDetected { get; private set; }

	public bool WantedDetected { get; private set; }

	/// <summary>
	/// World map node the cached result belongs to, or -1 when there is none; the node overload
	/// skips recalculation when this already matches.
	/// </summary>
	public int NodeId { get; set; }

	/// <summary>
	/// Goods probability is the average contraband share over carriages holding any contraband,
	/// scaled by the train's detection rate and clamped to 0..1. Example: carriages with 1 of 4 and
	/// 2 of 2 items contraband give (0.25 + 1.0) / 2 = 0.625, and a detection rate of 0.8 turns
	/// that into 0.5.
	/// </summary>
	public void CalculateProbability(Economy economy)
	{
		if (economy == null)
		{
			return;
		}
		Dictionary<Carriage, float> contrabandShareByCarriage = new Dictionary<Carriage, float>();
		Dictionary<Carriage, List<int>> cargoInTrainDict = Game.itemManager.CargoInTrainDict;
		// Linear lookup over all goods kinds of the economy; a type not found there counts as
		// legal.
		Func<Economy, EEconomyGoodsType, bool> isContraband = delegate(Economy e, EEconomyGoodsType type)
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
		// Fee and goods are reset before counting so repeated calls do not accumulate.
		fee = 0f;
		goods.Clear();
		foreach (KeyValuePair<Carriage, List<int>> carriageCargo in cargoInTrainDict)
		{
			int contrabandCount = 0;
			int legalCount = 0;
			foreach (int itemId in carriageCargo.Value)
			{
				IItemable itemable = Game.itemManager.ItemById(itemId);
				// Non-economy items count neither as contraband nor as legal cargo in the share.
				if (itemable.Type != EItemType.EconomyItem)
				{
					continue;
				}
				EconomyItem economyItem = itemable as EconomyItem;
				if (!(economyItem == null))
				{
					if (isContraband(economy, economyItem.goodsType))
					{
						contrabandCount++;
						// Each contraband item adds its current buy price once, so three units of
						// one type add three prices.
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
						legalCount++;
					}
				}
			}
			int cargoCount = contrabandCount + legalCount;
			// A carriage with no economy items gets a zero share instead of dividing by zero.
			float contrabandShare = ((cargoCount == 0) ? 0f : ((float)contrabandCount / (float)cargoCount));
			// Zero shares are left out here, so carriages without contraband do not lower the
			// average below.
			if (MathHelper.IsNotZero(contrabandShare))
			{
				contrabandShareByCarriage.Add(carriageCargo.Key, contrabandShare);
			}
		}
		float shareSum = 0f;
		foreach (KeyValuePair<Carriage, float> carriageShare in contrabandShareByCarriage)
		{
			shareSum += carriageShare.Value;
		}
		float averageShare = ((contrabandShareByCarriage.Count != 0) ? (shareSum / contrabandShareByCarriage.Count) : 0f);
		goodsProbability = Mathf.Clamp01(averageShare);
		goodsProbability *= Train.userTrain.ContrabandDetectionRate;
		goodsProbability = Mathf.Clamp01(goodsProbability);
		// A single random roll decides detection now; later steps act on this stored flag instead
		// of rolling again.
		GoodsDetected = Game.random.Value < goodsProbability;
		// The rate is applied after the loop, to the summed prices.
		fee *= BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.contrabandFeeRate;
		// Wanted chance is the fraction of persons in the train wanted by this town's government,
		// e.g. 1 wanted among 4 gives 0.25; with nobody aboard it is 0.
		int wantedCount = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), economy.Town.government, OrganizationManager.options.wantedRange.max).Count;
		int personCount = Game.personPool.PersonsInTrain().Count;
		wantedProbability = ((personCount > 0) ? ((float)wantedCount / (float)personCount) : 0f);
		WantedDetected = Game.random.Value < wantedProbability;
		// NodeId is cleared here and set by the node overload after this returns, so a direct call
		// leaves the result tied to no node.
		NodeId = -1;
	}

	/// <summary>
	/// Recalculates only when the node differs from the last one checked, so the random rolls are
	/// not repeated for the same node; a node without a town leaves the previous state untouched.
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
	/// Returns the localized names of persons in the train wanted by the organization, joined by
	/// commas, or null when there are none.
	/// </summary>
	public static string WantedPersonNames(OrganizationRef org)
	{
		StringBuilder stringBuilder = new StringBuilder();
		List<Person> wantedPersons = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), org, OrganizationManager.options.wantedRange.max);
		if (wantedPersons.Count == 0)
		{
			return null;
		}
		foreach (Person person in wantedPersons)
		{
			// The separator is skipped before the first name, giving "A, B, C".
			stringBuilder.Append((stringBuilder.Length == 0) ? string.Empty : ", ");
			stringBuilder.Append(person.LocalizedName);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Adds a highlighted "name x quantity" entry to goodsNameList for each entry in goods and
	/// deletes that quantity from the player; goods itself is left as it is.
	/// </summary>
	public void RemoveContrabandGoods(List<string> goodsNameList)
	{
		foreach (KeyValuePair<EEconomyGoodsType, int> seizedGoods in goods)
		{
			EEconomyGoodsType goodsType = seizedGoods.Key;
			int quantity = seizedGoods.Value;
			EconomyItemContext economyItemContext = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(goodsType);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(economyItemContext.name.Localize(ELCategory.Items));
			stringBuilder.Append(" x ");
			stringBuilder.Append(quantity.ToString());
			goodsNameList.Add(stringBuilder.ToString().SetColor(UIHelper.ClrHighlight));
			Game.player.DeleteGoods(goodsType, quantity, true, true);
		}
	}

	/// <summary>
	/// Reports whether anything is at risk: contraband goods with a nonzero detection chance, or
	/// wanted persons with a nonzero chance. A node without a town yields an empty names string, so
	/// only the goods side can count.
	/// </summary>
	public static bool CheckNode(int nodeId)
	{
		Contraband contraband = Game.economyManager.contraband;
		contraband.CalculateProbability(nodeId);
		WorldMapTown town = Game.wmNodeManager.GetTown(nodeId);
		string wantedNames = ((town != null) ? WantedPersonNames(town.government) : string.Empty);
		bool goodsAtRisk = contraband.goods.Count > 0 && contraband.goodsProbability > 0f;
		bool wantedAtRisk = !string.IsNullOrEmpty(wantedNames) && contraband.wantedProbability > 0f;
		return goodsAtRisk || wantedAtRisk;
	}

	/// <summary>
	/// Enters at once when the cached check is for another node or nothing is at risk; otherwise
	/// builds a warning with the banned goods, wanted names and both chances, and loads the level
	/// only when the player confirms.
	/// </summary>
	public static bool ShowCheckResultsIfAnyBeforeEnterTown(int nodeId)
	{
		Contraband contraband = Game.economyManager.contraband;
		WorldMapTown town = Game.wmNodeManager.GetTown(nodeId);
		string wantedNames = ((town != null) ? WantedPersonNames(town.government) : string.Empty);
		bool goodsAtRisk = contraband.goods.Count > 0 && contraband.goodsProbability > 0f;
		bool wantedAtRisk = !string.IsNullOrEmpty(wantedNames) && contraband.wantedProbability > 0f;
		bool anyAtRisk = goodsAtRisk || wantedAtRisk;
		// A NodeId mismatch means the cached result is not for this node, so no warning is built
		// from it.
		if (contraband.NodeId != nodeId || !anyAtRisk)
		{
			// A matching but harmless result is invalidated so it is not reused after entering.
			if (contraband.NodeId == nodeId)
			{
				contraband.Invalidate();
			}
			WorldMap.LoadLevel(nodeId);
			return true;
		}
		Economy economy = town.Economy;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Replace("{townName}", WorldMap.TownNameById(nodeId).Localize(ELCategory.Name));
		if (goodsAtRisk)
		{
			string goodsText = "In {townName} the following products are contraband:".Localize(ELCategory.GameLogic);
			goodsText = goodsText.Replace("{townName}", WorldMap.TownNameById(nodeId).Localize(ELCategory.Name));
			stringBuilder.Append(goodsText);
			stringBuilder.Append(" ");
			// The names come from the town economy's contraband list rather than from goods.
			List<string> contrabandGoodsNames = economy.ContrabandGoodsNames;
			int i = 0;
			for (int count = contrabandGoodsNames.Count; i < count; i++)
			{
				stringBuilder.Append(contrabandGoodsNames[i].Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight));
				// Commas go between names only, none after the last.
				if (i < count - 1)
				{
					stringBuilder.Append(", ");
				}
			}
			stringBuilder.AppendLine(string.Empty);
			string goodsProbabilityText = "Probability contraband detection is: {probability}.".Localize(ELCategory.GameLogic);
			goodsProbabilityText = goodsProbabilityText.Replace("{probability}", UIHelper.PercentToString(contraband.goodsProbability).SetColor(UIHelper.clrNegativeDarkBG));
			stringBuilder.Append(goodsProbabilityText);
		}
		// A line break separates the goods section from the wanted section when anything was
		// written before it.
		if (!string.IsNullOrEmpty(stringBuilder.ToString()))
		{
			stringBuilder.AppendLine(string.Empty);
		}
		if (wantedAtRisk)
		{
			stringBuilder.Append("The following persons are wanted in this town:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			stringBuilder.Append(wantedNames.SetColor(UIHelper.ClrHighlight));
			stringBuilder.AppendLine(string.Empty);
			string wantedProbabilityText = "The probability they will be busted is {probability}.".Localize(ELCategory.GameLogic);
			wantedProbabilityText = wantedProbabilityText.Replace("{probability}", UIHelper.PercentToString(contraband.wantedProbability).SetColor(UIHelper.clrNegativeDarkBG));
			stringBuilder.Append(wantedProbabilityText);
		}
		stringBuilder.AppendLine(string.Empty);
		stringBuilder.Append("Are you sure you want to enter the town?".Localize(ELCategory.GameLogic));
		bool res = false;
		UIManager.instance.InfoDialog.Show("Contraband/Wanted detection".Localize(ELCategory.GameLogic), null, stringBuilder.ToString(), "Yes".Localize(ELCategory.GameLogic), "No".Localize(ELCategory.GameLogic), null, delegate(bool yes, int value)
		{
			// Only confirming with value 1 loads the level.
			if (yes && value == 1)
			{
				WorldMap.LoadLevel(nodeId);
				res = true;
			}
		});
		return res;
	}

	/// <summary>
	/// Marks the cached check as stale so the next node check recalculates, and refreshes the top
	/// panel while the UI manager is alive.
	/// </summary>
	public void Invalidate()
	{
		NodeId = -1;
		if (UIManager.IsAlive)
		{
			UIManager.instance.PanelTop.UpdateInfo();
		}
	}

	/// <summary>
	/// Busts the persons in the train whom the organization wants under the given attitude
	/// threshold: the hero is jailed for a term derived from attitude, teammates for 60, and anyone
	/// else is destroyed.
	/// </summary>
	public void RemoveWantedPersonsFromTrain(Organization organization, float minAttitude)
	{
		List<Person> wantedPersons = Game.personPool.WantedPersonsIn(Game.personPool.PersonsInTrain(), organization.GetRef(), minAttitude);
		// The busted-persons dialog is shown unless the hero alone is busted; an empty list still
		// shows it.
		if (wantedPersons.Count != 1 || wantedPersons[0] != Game.personPool.Hero())
		{
			string labelOrCaption = "Town Authority".Localize(ELCategory.GameLogic);
			string message = "The following persons were busted".Localize(ELCategory.GameLogic);
			UIManager.instance.DisplayPersonDialog.Show(wantedPersons, labelOrCaption, message, isPrisoners: true);
		}
		foreach (Person person in wantedPersons)
		{
			if (person == Game.personPool.Hero())
			{
				Game.jailManager.ImprisonHero(person, organization, JailManager.AttitudeToTerm());
				continue;
			}
			// Non-hero persons are detached from the train, player control and view before they
			// are jailed or destroyed.
			person.Untrain();
			person.IsPlayerControlled = false;
			person.RemoveView();
			if (person.IsTeammate)
			{
				Game.jailManager.ImprisonPerson(person, 60f);
			}
			else
			{
				Game.personPool.DestroyPerson(person.UID);
			}
		}
	}

	/// <summary>
	/// Adds the fee and jail term text to sb and asks the player to pick a team member in the train
	/// as owner of the goods; the pick pays the fee and jails that person for a term derived from
	/// the fee. Hiding the close button leaves the pick as the only way on.
	/// </summary>
	private void SelectContrabandOwner(Organization organization, StringBuilder sb, float fee)
	{
		List<Person> team = Game.personPool.TeamInTrain();
		float term = JailManager.MoneyToTerm(fee);
		sb.AppendLine("You need to pay additional fee {money}".Localize(ELCategory.GameLogic));
		sb.Replace("{money}", UIHelper.MoneyToString(fee).SetColor(UIHelper.clrNegativeDarkBG));
		sb.AppendLine("Please select the owner of the contraband goods.".Localize(ELCategory.GameLogic));
		sb.AppendLine("This person will be imprisoned for {days}.".Localize(ELCategory.GameLogic).Replace("{days}", UIHelper.DaysHoursToString(term)));
		UIManager.instance.SelectPersonDialog.Show(team, delegate(Person person)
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
	/// Pays at once when the player has enough money; otherwise the whole fee is recorded as a
	/// contraband fee owed to the organization, with no partial payment.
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

	/// <summary>
	/// Acts on the stored detection outcome on the road: busts wanted persons, then confiscates
	/// goods and asks for an owner. Both flags are cleared and the check invalidated afterwards in
	/// every case.
	/// </summary>
	public void PerformActionsOnRoad(Organization organization)
	{
		if (WantedDetected)
		{
			RemoveWantedPersonsFromTrain(organization, OrganizationManager.options.wantedRange.max);
			organization.ChangeAttitude(BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.roadWantedBustedAttitudeFee);
		}
		if (GoodsDetected)
		{
			StringBuilder stringBuilder = new StringBuilder();
			List<string> lostGoodsNames = new List<string>();
			RemoveContrabandGoods(lostGoodsNames);
			stringBuilder.Append("All prohibited goods were confiscated. You lost:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			int i = 0;
			for (int count = lostGoodsNames.Count; i < count; i++)
			{
				stringBuilder.AppendLine(lostGoodsNames[i]);
			}
			float attitudeFee = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.roadContrabandAttitudeFee;
			organization.ChangeAttitude(attitudeFee);
			stringBuilder.AppendLine("Attitude has been changed {attitude}".Localize(ELCategory.GameLogic));
			// The attitude change is shown times 100, e.g. -0.05 prints as -5.
			stringBuilder.Replace("{attitude}", (attitudeFee * 100f).ToString().SetColor(UIHelper.ClrHighlight));
			SelectContrabandOwner(organization, stringBuilder, fee);
		}
		WantedDetected = false;
		GoodsDetected = false;
		Invalidate();
	}

	/// <summary>
	/// Acts on the cached outcome when entering a town and returns whether goods were detected.
	/// With no cached check it does nothing; when some chance was nonzero but neither roll hit, it
	/// shows a lucky message and invalidates.
	/// </summary>
	public bool PerformActionsInTown(WorldMapTown town)
	{
		if (NodeId == -1)
		{
			return false;
		}
		Organization org = town.government.Org;
		// Captured before the flags are cleared below so it can be returned.
		bool goodsDetected = GoodsDetected;
		// With both chances zero the flags are false too, so the method skips the message and
		// falls through to the reset.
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
			org.ChangeAttitude(BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.townWantedBustedAttitudeFee);
		}
		if (GoodsDetected)
		{
			StringBuilder stringBuilder = new StringBuilder();
			List<string> lostGoodsNames = new List<string>();
			RemoveContrabandGoods(lostGoodsNames);
			stringBuilder.Append("All prohibited goods were confiscated. You lost:".Localize(ELCategory.GameLogic));
			stringBuilder.AppendLine(string.Empty);
			int i = 0;
			for (int count = lostGoodsNames.Count; i < count; i++)
			{
				stringBuilder.AppendLine(lostGoodsNames[i]);
			}
			float attitudeFee = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.townContrabandAttitudeFee;
			town.government.ChangeAttitude(attitudeFee);
			SelectContrabandOwner(org, stringBuilder, fee);
		}
		WantedDetected = false;
		GoodsDetected = false;
		Invalidate();
		return goodsDetected;
	}

	/// <summary>
	/// State for a new game: no cached node and an empty goods map, with probabilities, fee and
	/// flags at their defaults.
	/// </summary>
	public static Data GetInitData()
	{
		return new Data
		{
			lastCheckedNodeId = -1,
			goods = new Dictionary<EEconomyGoodsType, int>()
		};
	}

	/// <summary>
	/// goods is copied so later changes to the live map do not alter the saved snapshot.
	/// </summary>
	public Data GetSaveData()
	{
		return new Data
		{
			isDetectGoods = GoodsDetected,
			isDetectWanted = WantedDetected,
			lastCheckedNodeId = NodeId,
			goodsProbability = goodsProbability,
			wantedProbability = wantedProbability,
			goods = new Dictionary<EEconomyGoodsType, int>(goods),
			fee = fee
		};
	}

	/// <summary>
	/// A null data leaves the current state unchanged; a null goods map loads as empty.
	/// </summary>
	public void Load(Data data)
	{
		if (data != null)
		{
			GoodsDetected = data.isDetectGoods;
			WantedDetected = data.isDetectWanted;
			NodeId = data.lastCheckedNodeId;
			goodsProbability = data.goodsProbability;
			wantedProbability = data.wantedProbability;
			goods = ((data.goods != null) ? new Dictionary<EEconomyGoodsType, int>(data.goods) : new Dictionary<EEconomyGoodsType, int>());
			fee = data.fee;
		}
	}
}
