/*
 * Handles clicks while the player is at a station. It selects characters and moves them between
 * the station platform and train carriages, opens dialogs for buildings, carriages, chests and
 * turrets, and trades goods through the move-goods dialog in market mode. Selection takes two
 * steps: a character click stores the Actor and shows the grid, then a cell click moves that actor
 * and clears the selection. In MarketManager mode, train interaction is turned off while a
 * character is being picked and turned back on when the pick ends or the ground is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StationClickVisitor : BaseClickVisitor
{
    public StationClickVisitor()
    {
    }

    /// <summary>
    /// Returns false for every click, so this visitor never emulates a drag start.
    /// </summary>
    public override bool EmulateDragStart
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Ignored unless the station allows character interaction. Deselect runs first, clearing the
    /// previous actor's flag. A double-click, or any click on an AI-controlled character, opens a
    /// dialog instead of selecting. Clicking the current actor again unselects it.
    /// </summary>
    public override void Visit(PersonController characterController)
    {
        if (Station.Instance.CanCharactersInteraction)
        {
            Deselect();
            if (Station.Instance.StationMode == EStationMode.MarketManager)
            {
                Train.userTrain.EnableInteraction(false, true);
            }
            Character model = characterController.Model;
            if (UIHelper.IsDoubleClick(ref lastTimeCkicked) || characterController.Model.IsAIControlled)
            {
                OnDoubleClick(characterController);
                return;
            }
            else
            {
                if (Actor != characterController)
                {
                    if (!characterController.Model.IsAIControlled)
                    {
                        if (Station.Instance.PlayerGrid != null)
                        {
                            ItemManager.WarehouseGrid.GridVisibility = MarkerType.Character;
                        }
                        Actor = (model.IsAIControlled ? null : characterController);
                        ShowTrainGrid(Actor);
                        if (Actor != null)
                        {
                            Actor.Selected = true;
                        }
                    }
                }
                else
                {
                    Deselect();
                    Actor = null;
                }
            }
            // Stores the real time of this click after the double-click test has read the previous
            // value.
            lastTimeCkicked = Time.realtimeSinceStartup;
            base.Visit(characterController);
        }
    }

    /// <summary>
    /// Finds the Person by the character's UID. Player-owned characters open the teammate dialog
    /// and others the person dialog. The grid is then turned off and the actor dropped, and in
    /// market mode train interaction comes back on.
    /// </summary>
    private void OnDoubleClick(PersonController characterController)
    {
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
            Train.userTrain.EnableInteraction(true, true);
        }
        TurnGridOff();
        Deselect();
        Actor = null;
    }

    /// <summary>
    /// Moves the selected actor to the clicked cell if the cell accepts it. A grid id of 0 or more
    /// is a train carriage; otherwise the cell must be on the station PlayerGrid. An actor with
    /// ParentId below zero is on the platform, and that decides between boarding, moving inside the
    /// train, moving on the platform and leaving the train.
    /// </summary>
    public override void Visit(CarriageCellInfo cellInfo)
    {
        PersonController actor = Actor;
        if (actor != null && cellInfo.cell.CharacterCanStay(actor.Model))
        {
            if (cellInfo.grid.Id >= 0)
            {
                if (actor.Model.ParentId < 0)
                {
                    // A person under hospital treatment moves only after the warning is confirmed
                    // with value 1 and the train still has room of the right kind. The patient is
                    // unregistered before boarding.
                    if (Station.Instance.CurrentTown.CharacterHealService != null && Station.Instance.CurrentTown.CharacterHealService.ContainsEntity(actor.Model.UID))
                    {
                        UIManager.instance.InfoDialog.Show("Warning".Localize(ELCategory.UGUI), "Moving of person on treatment".Localize(ELCategory.UGUI), "This person is now on treatment. \n If you move this person in train the treatment will be terminated.\n Money will not be returned".Localize(ELCategory.UGUI), "Ok".Localize(ELCategory.UGUI), "Cancel".Localize(ELCategory.UGUI), null, new DialogResultInt((bool result, int value) =>
                        {
                            // Train space is read when the dialog closes, not when the cell was
                            // clicked.
                            if (result && value == 1 &&
                                ((actor.Model.IsCrewMember && Train.userTrain.TrainHaveSpaceForCrew) ||
                                (actor.Model.IsPassenger && Train.userTrain.TrainHaveSpaceForPassenger)))
                            {
                                Station.Instance.CurrentTown.CharacterHealService.UnregisterPatient(actor.Model.UID);
                                Singleton<StationCrewManager>.instance.MoveCharacterFromStationToTrain(actor.Model, cellInfo.cell, cellInfo.grid.Id, true);
                            }
                        }));
                    }
                    else if ((actor.Model.IsCrewMember && Train.userTrain.TrainHaveSpaceForCrew) || (actor.Model.IsPassenger && Train.userTrain.TrainHaveSpaceForPassenger))
                    {
                        Singleton<StationCrewManager>.instance.MoveCharacterFromStationToTrain(actor.Model, cellInfo.cell, cellInfo.grid.Id, true);
                    }
                }
                else
                {
                    // The actor is already on the train. Its old cell is freed and the direction
                    // is worked out before EnterCharacter moves it, then the crew data is saved.
                    Train.userTrain.ReleaseOccupiedCell(actor.Model);
                    Carriage carriage = CarriageManager.instance.GetById(cellInfo.grid.Id);
                    Vector3 direction = (cellInfo.cell.Position - actor.Model.Position).normalized;
                    carriage.EnterCharacter(actor.Model, cellInfo.cell);
                    actor.Model.Direction = direction;
                    Singleton<StationCrewManager>.instance.SaveData();
                }
            }
            else if (cellInfo.grid.Id == Station.Instance.PlayerGrid.Id)
            {
                if (actor.Model.ParentId < 0)
                {
                    // The old cell is found from the current position, so Release has to run
                    // before Position is overwritten. For an actor at (0,0,0) moving to a cell at
                    // (2,0,0), the direction becomes (1,0,0).
                    Cell cellForPos = Station.Instance.PlayerGrid.GetCellForPos(actor.Model.Position, false);
                    cellForPos.Release(actor.Model);
                    cellInfo.cell.Occupy(actor.Model);
                    Vector3 direction = (cellInfo.cell.Position - actor.Model.Position).normalized;
                    actor.Model.Position = cellInfo.cell.Position;
                    actor.Model.Direction = direction;
                }
                else
                {
                    Singleton<StationCrewManager>.instance.MoveCharacterFromTrainToStation(actor.Model, cellInfo.cell, true);
                }
            }
            // After a handled move the selection is cleared. An actor the cell does not accept
            // stays selected.
            Deselect();
            Actor = null;
            if (Station.Instance.StationMode == EStationMode.MarketManager)
            {
                Train.userTrain.EnableInteraction(true, true);
            }
        }
        base.Visit(cellInfo);
    }

    public override void Reset(bool onlyDead = false)
    {
        TurnGridOff();
        base.Reset(onlyDead);
    }

    public override void Visit(StationCarriageController carriageController)
    {
        // In artifact generation mode the carriage dialog opens. A carriage with a tender but no
        // engine returns early, without deselecting or calling the base Visit.
        if (Station.Instance.StationMode == EStationMode.ArtifactGeneration)
        {
            if (carriageController.Model.Tender != null && carriageController.Model.Engine == null)
            {
                return;
            }
            UIManager.instance.CarriageDialog.Init(carriageController);
        }
        Deselect();
        base.Visit(carriageController);
    }

    /// <summary>
    /// Stops the current action first. A closed building shows its opening hours, a hospital opens
    /// the hospital dialog, and any other building opens a talk with its person. That person is
    /// spawned if needed and placed at the building position plus the conversation's zoom offset.
    /// </summary>
    public override void Visit(Building building)
    {
        if (Station.Instance.CanEnterBuildings)
        {
            StopAction();
            if (!building.IsOpened)
            {
                string text = Building.OpeningHoursText(building.type);
                UIManager.messagePool.AddMessage("Information".Localize(ELCategory.GameLogic), text, "Continue".Localize(ELCategory.GameLogic), null, null);
            }
            else
            {
                WorldMapTown town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
                if (town == null)
                {
                    Debug.LogError("Invalid current town id");
                }
                else if (building.type == ETownBuilding.Hospital)
                {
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
                    }
                    else
                    {
                        BuildingData buildingData = town.BuildingData(building.type);
                        Person person = Game.personPool.PersonById(buildingData.person.personUID);
                        if (person.character == null)
                        {
                            person.SpawnCharacter(false);
                        }
                        person.character.Position = building.gameObject.transform.position + conversation.data.zoomOffset;
                        // TownHall and PostOffice are tested as flags, while Hospital, Haunt and
                        // Bank are compared exactly.
                        if ((building.type & ETownBuilding.TownHall) != ETownBuilding.None)
                        {
                            // A person whose org id is -1 is given the town government as its
                            // organization before the dialog opens.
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
                            // Without a BankHolder component no dialog appears. With one, the
                            // person is assigned to the bank's owner and the bank is handed to the
                            // dialog.
                            var bankHolder = building.gameObject.GetComponent<BankHolder>();
                            if (bankHolder != null)
                            {
                                var bankContext = bankHolder.context;
                                var bank = Game.economyManager.bankManager.GetBank(bankContext.bank);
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
            }
        }
    }

    /// <summary>
    /// In market mode, opens the move-goods dialog for one item. An item on a market grid is
    /// offered as PlayerBuysToPlatform; any other is offered as PlayerSellsFromTrain, listing the
    /// train's items of the same goods type.
    /// </summary>
    public override void Visit(EconomyItemController itemController)
    {
        if (Station.Instance.StationMode == EStationMode.MarketManager)
        {
            var item = itemController.Model;
            if (item != null)
            {
                bool isMarketGrid = ItemManager.IsMarketGrid(item.GridId);
                var goodsType = item.goodsType;
                List<int> trainItems = Game.itemManager.ItemsInTrain(goodsType);
                NUMoveGoodsDialog.Type type = (!isMarketGrid) ? NUMoveGoodsDialog.Type.PlayerSellsFromTrain : NUMoveGoodsDialog.Type.PlayerBuysToPlatform;
                Economy economy = Game.wmNodeManager.CurrentTown.Economy;
                UIManager.instance.MoveGoodsDialog.Show(trainItems, type, economy, delegate (bool dialogResult, int quantityResult)
                {
                    if (dialogResult)
                    {
                        // The dialog type here is only ever PlayerSellsFromTrain or
                        // PlayerBuysToPlatform, so this branch never runs and every confirmed deal
                        // goes to SellFromPlayerToTown.
                        if (type == NUMoveGoodsDialog.Type.PlayerBuysToTrain)
                        {
                            int consumed;
                            Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out consumed, true, null, null, false);
                        }
                        else
                        {
                            // A quantity of 1 sells the clicked item by its id, while larger
                            // quantities pass InvalidItemId.
                            bool isUnique = quantityResult == 1;
                            var goodsId = isUnique ? item.Id : DefaultConstants.InvalidItemId;
                            Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, true, goodsId, null);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Same flow for a pile, but the dialog gets the pile's own item list. A market pile buys, and
    /// a platform pile sells with InvalidItemId and the flag set to false.
    /// </summary>
    public override void Visit(EconomyPileController itemController)
    {
        if (Station.Instance.StationMode == EStationMode.MarketManager)
        {
            var item = itemController.Model;
            if (item != null)
            {
                bool isMarketGrid = ItemManager.IsMarketGrid(item.GridId);
                var goodsType = item.goodsType;
                List<int> items = item.Items;
                NUMoveGoodsDialog.Type type = (!isMarketGrid) ? NUMoveGoodsDialog.Type.PlayerSellsFromPlatform : NUMoveGoodsDialog.Type.PlayerBuysToPlatform;
                Economy economy = Game.wmNodeManager.CurrentTown.Economy;
                UIManager.instance.MoveGoodsDialog.Show(items, type, economy, delegate (bool dialogResult, int quantityResult)
                {
                    if (dialogResult)
                    {
                        if (type == NUMoveGoodsDialog.Type.PlayerBuysToTrain || type == NUMoveGoodsDialog.Type.PlayerBuysToPlatform)
                        {
                            int consumed;
                            Game.economyManager.BuyFromTownToPlayer(goodsType, quantityResult, out consumed, true, null, null, false);
                        }
                        else
                        {
                            Game.economyManager.SellFromPlayerToTown(goodsType, quantityResult, false, DefaultConstants.InvalidItemId, null);
                        }
                    }
                });
            }
        }
    }

    public override void Visit(ChestController itemController)
    {
        // Chest and turret clicks open their dialogs straight away, with no mode check and no
        // deselection.
        UIManager.instance.ChestDialog.Show(itemController.Model, false, 5, 4);
    }

    public override void Visit(BigTurretController turret)
    {
        // true here and false for an ordinary turret tell the shared dialog which kind it is
        // showing.
        UIManager.instance.TurretDialog2.Show(turret.Model, true);
    }

    public override void Visit(TurretController turret)
    {
        UIManager.instance.TurretDialog2.Show(turret.Model, false);
    }

    /// <summary>
    /// A ground click turns train interaction back on in market mode, hides the carriage dialog and
    /// clears the selection.
    /// </summary>
    public override void Visit(Ground ground)
    {
        if (Station.Instance.StationMode == EStationMode.MarketManager)
        {
            Train.userTrain.EnableInteraction(true, true);
        }
        UIManager.instance.CarriageDialog.Show(false);
        Deselect();
        base.Visit(ground);
    }
}
