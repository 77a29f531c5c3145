/*
 * Handles clicks in the station scene. Clicking a player-controlled character selects it and shows
 * the train grid, while a double click, or any click on an AI-controlled character, opens a
 * character dialog instead. Clicks on carriages, buildings, goods, chests and turrets open the
 * matching dialogs. In market manager mode, train interaction is switched off when a character is
 * clicked and back on after a double click or a ground click. Goods items and piles open a
 * move-goods dialog whose callback performs the buy or sell through the economy manager.
 */
using UnityEngine;

public class StationSceneSelectionVisitor : BaseSelectionVisitor
{
	/// <summary>
	/// Real time of the last character click; it is passed by ref to UIHelper.IsDoubleClick so the
	/// next click can be measured against it.
	/// </summary>
	private float _lastTimeCkicked;

	public StationSceneSelectionVisitor()
	{
	}

	public override PersonController Actor { get; set; }

	public override void Reset()
	{
		// Deselect also turns the grid off, so the grid is hidden even if Deselect is overridden
		// further down.
		TurnGridOff();
		Deselect();
	}

	public override void Deselect(bool onlyDead = false)
	{
		if (Actor != null)
		{
			// Clears the Selected flag before dropping the reference, so the old controller is not
			// left marked as selected.
			Actor.Selected = false;
		}
		TurnGridOff();
		Actor = null;
	}

	public override void Select(PersonController characterController, bool handleDoubleClick = true)
	{
		// When character interaction is disabled, the click is ignored and _lastTimeCkicked keeps
		// its old value.
		if (!Station.Instance.CanCharactersInteraction)
		{
			return;
		}
		if (Station.Instance.StationMode == EStationMode.MarketManager)
		{
			Train.userTrain.EnableInteraction(false, true);
		}
		Character model = characterController.Model;
		// An AI-controlled character takes this branch on a single click, so it opens a dialog
		// instead of being selected. With handleDoubleClick false it falls through, is skipped by
		// the check below, and only the click time is recorded.
		if (UIHelper.IsDoubleClick(ref _lastTimeCkicked) || characterController.Model.IsAIControlled)
		{
			if (handleDoubleClick)
			{
				OnDoubleClick(characterController);
				return;
			}
		}
		if (!characterController.Model.IsAIControlled)
		{
			if (Station.Instance.PlayerGrid != null)
			{
				ItemManager.WarehouseGrid.GridVisibility = MarkerType.Character;
			}
			// AI-controlled models were already excluded above, so Actor here becomes the clicked
			// controller.
			Actor = ((!model.IsAIControlled) ? characterController : null);
			ShowTrainGrid(Actor);
			if (Actor != null)
			{
				Actor.Selected = true;
			}
		}
		// Recorded on every path that does not return early, so a quick second click on a
		// character counts as a double click.
		_lastTimeCkicked = UnityEngine.Time.realtimeSinceStartup;
	}

	private void OnDoubleClick(PersonController characterController)
	{
		// The dialog is shown for the pooled Person looked up by UID, not for the controller
		// itself.
		Person person = Game.personPool.PersonById(characterController.Model.UID);
		if (characterController.Model.IsOwnedByPlayer)
		{
			UIManager.instance.TeamMateDialog.Show(person);
		}
		else
		{
			UIManager.instance.PersonDialog.Show(person, ETownBuilding.None, null);
		}
		if (Station.Instance.StationMode == EStationMode.MarketManager)
		{
			// Re-enables the train interaction that Select switched off in market manager mode.
			Train.userTrain.EnableInteraction(true, true);
		}
		TurnGridOff();
		Actor = null;
	}

	public override void Select(StationCarriageController carriageController)
	{
		// In Locomotive mode, a carriage with a tender but no engine is ignored entirely, because
		// the method returns before Deselect. In other modes the click only deselects.
		if (Station.Instance.StationMode == EStationMode.Locomotive)
		{
			if (carriageController.Model.Tender != null && carriageController.Model.Engine == null)
			{
				return;
			}
			UIManager.instance.CarriageDialog.Init(carriageController);
		}
		Deselect();
	}

	public override void Select(Building building)
	{
		if (!Station.Instance.CanEnterBuildings)
		{
			return;
		}
		Deselect();
		// A closed building shows its opening hours. With the feature set, the dialog's callback
		// advances time to the next office open or close event, but only when result is true and
		// value is 0.
		if (!building.IsOpened)
		{
			string openingHoursText = Building.OpeningHoursText(building.type);
			if (Game.featureManager.FeatureValue(new CustomWhatKey("SkipTime_Button_In_InfoDialog"), true))
			{
				UIManager.instance.InfoDialog.Show("Information".Localize(ELCategory.GameLogic), null, openingHoursText, "Continue".Localize(ELCategory.GameLogic), "Skip Time To Opening".Localize(ELCategory.GameLogic), null, delegate(bool result, int value)
				{
					if (result && value == 0)
					{
						Game.timeLine.AdvanceTimeUntilEvent(ETimeEventFlags.OfficeOpenedOrClosed);
					}
				});
			}
			else
			{
				UIManager.messagePool.AddMessage("Information".Localize(ELCategory.GameLogic), openingHoursText, "Continue".Localize(ELCategory.GameLogic), null, null);
			}
			return;
		}
		// The town comes from the player's current node; if it is missing, an error is logged and
		// no dialog opens.
		WorldMapTown town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
		if (town == null)
		{
			Debug.LogError("Invalid current town id");
		}
		else if (building.type == ETownBuilding.Hospital)
		{
			// Hospitals go straight to the heal service and need no Conversation component.
			if (town.CharacterHealService != null)
			{
				UIManager.instance.HospitalDialog.InitServivce(town.CharacterHealService, true);
			}
		}
		else
		{
			Conversation conversation = building.gameObject.GetComponent<Conversation>();
			if (conversation == null)
			{
				Debug.LogError("No ConversationData on building");
				return;
			}
			BuildingData bd = town.BuildingData(building.type);
			Person person = Game.personPool.PersonById(bd.person.personUID);
			if (person.character == null)
			{
				// The building's person is spawned if needed and placed at the building plus the
				// conversation's zoom offset, so the dialog has a character to show.
				person.SpawnCharacter(isEnemy: false);
			}
			person.character.Position = building.transform.position + conversation.data.zoomOffset;
			// Building data is applied only while the person's dialog is empty, so later visits
			// reuse what was set the first time.
			if (person.dialog.IsEmpty())
			{
				Game.personPool.ApplyBuildingData(person, conversation.data, building);
			}
			// TownHall and PostOffice are tested as bit flags, so a type with both bits matches
			// TownHall first. An organization id of -1 is replaced by the town government.
			if ((building.type & ETownBuilding.TownHall) != ETownBuilding.None)
			{
				if (person.org.id == -1)
				{
					person.org = new OrganizationRef(town.government);
				}
				UIManager.instance.PersonDialog.TownHallVisit = true;
				UIManager.instance.PersonDialog.Show(person, building.type, null);
			}
			else if ((building.type & ETownBuilding.PostOffice) != ETownBuilding.None)
			{
				if (person.org.id == -1)
				{
					person.org = new OrganizationRef(town.government);
				}
				UIManager.instance.PersonDialog.Show(person, building.type, null);
			}
			else if (building.type == ETownBuilding.Haunt)
			{
				UIManager.instance.PersonDialog.TownHallVisit = true;
				UIManager.instance.PersonDialog.Show(person, ETownBuilding.Haunt, null);
			}
			else if (building.type == ETownBuilding.Bank)
			{
				// A bank building without a BankHolder component opens no dialog.
				BankHolder bankHolder = building.gameObject.GetComponent<BankHolder>();
				if (bankHolder != null)
				{
					BankContext context = bankHolder.context;
					Bank bank = Game.economyManager.bankManager.GetBank(context.bank);
					// For banks, the person's organization is always overwritten with the bank
					// owner, whatever it was before.
					person.org = new OrganizationRef(bank.Owner);
					UIManager.instance.PersonDialog.bank = bank;
					UIManager.instance.PersonDialog.Show(person, ETownBuilding.Bank, null);
				}
			}
			else
			{
				UIManager.instance.PersonDialog.Show(person, building.type, null);
			}
		}
	}

	public override void Select(EconomyItemController itemController)
	{
		// Goods clicks only act in market manager mode.
		if (Station.Instance.StationMode != EStationMode.MarketManager)
		{
			return;
		}
		EconomyItem model = itemController.Model;
		if (model != null)
		{
			bool isMarketGrid = ItemManager.IsMarketGrid(model.GridId);
			EEconomyGoodsType goodsType = model.goodsType;
			// The dialog is given every item of this goods type in the train, not just the clicked
			// one.
			System.Collections.Generic.List<int> itemUids = Game.itemManager.ItemsInTrain(goodsType);
			// An item outside the market grid is offered as a buy to the train; an item on the
			// market grid is offered as a sell from the train.
			NUMoveGoodsDialog.Type dialogType = ((!isMarketGrid) ? NUMoveGoodsDialog.Type.PlayerBuysToTrain : NUMoveGoodsDialog.Type.PlayerSellsFromTrain);
			Economy environmentEconomy = Game.wmNodeManager.CurrentTown.Economy;
			UIManager.instance.MoveGoodsDialog.Show(itemUids, dialogType, environmentEconomy, delegate(bool dialogResult, int quantityResult)
			{
				if (dialogResult)
				{
					if (dialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain)
					{
						Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out int _);
					}
					else
					{
						bool exact = quantityResult == 1;
						// When the quantity is exactly 1, this item's Id is passed so that
						// specific item is sold; otherwise InvalidItemId leaves the choice to the
						// economy manager, with the train checked first.
						Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, fromTrainFirst: true, exact ? model.Id : DefaultConstants.InvalidItemId);
					}
				}
			});
		}
	}

	public override void Select(EconomyPileController itemController)
	{
		if (Station.Instance.StationMode != EStationMode.MarketManager)
		{
			return;
		}
		EconomyPile model = itemController.Model;
		if (model == null)
		{
			return;
		}
		bool isMarketGrid = ItemManager.IsMarketGrid(model.GridId);
		EEconomyGoodsType goodsType = model.goodsType;
		// Unlike the single-item case, the dialog gets the pile's own item list.
		System.Collections.Generic.List<int> items = model.Items;
		// Piles on the market grid are bought to the platform rather than to the train; any other
		// pile is sold. The callback below treats both buy types the same way.
		NUMoveGoodsDialog.Type dialogType = ((!isMarketGrid) ? NUMoveGoodsDialog.Type.PlayerSellsFromTrain : NUMoveGoodsDialog.Type.PlayerBuysToPlatform);
		Economy environmentEconomy = Game.wmNodeManager.CurrentTown.Economy;
		UIManager.instance.MoveGoodsDialog.Show(items, dialogType, environmentEconomy, delegate(bool dialogResult, int quantityResult)
		{
			if (dialogResult)
			{
				if (dialogType == NUMoveGoodsDialog.Type.PlayerBuysToTrain || dialogType == NUMoveGoodsDialog.Type.PlayerBuysToPlatform)
				{
					Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out int _);
				}
				else
				{
					// Pile sales do not take from the train first and never name a specific item.
					Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, fromTrainFirst: false, DefaultConstants.InvalidItemId);
				}
			}
		});
	}

	public override void Select(ChestController itemController)
	{
		// Opens the chest dialog in any station mode.
		UIManager.instance.ChestDialog.Show(itemController.Model, false, 5, 4);
	}

	public override void Select(BigTurretController turret)
	{
		// Big turrets pass true to the shared turret dialog; the regular turret overload below
		// passes false.
		UIManager.instance.TurretDialog2.Show(turret.Model, true);
	}

	public override void Select(TurretController turret)
	{
		UIManager.instance.TurretDialog2.Show(turret.Model, false);
	}

	public override void Select(Ground ground)
	{
		if (Station.Instance.StationMode == EStationMode.MarketManager)
		{
			// A ground click undoes the market manager lock, hides the carriage dialog and clears
			// the selection.
			Train.userTrain.EnableInteraction(true, true);
		}
		UIManager.instance.CarriageDialog.Show(false);
		Deselect();
	}

	public override void Select(ButtonController button)
	{
		button.Click();
	}
}
