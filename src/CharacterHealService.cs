/*
 * Runs a town hospital that heals people over game time and fills spare beds with generated
 * patients. Patients are tracked as RepairEntityData records in a list that is seeded from a
 * RepairServiceContext and copied back out by GetContext. Each hourly update counts down every
 * record's remaining hours, restores that much HP to the person's character or, when there is
 * none, to the HP fraction held in their modifier, and discharges patients who are full or out of
 * time. Each daily update adds generated "fake" patients in proportion to town morbidity. Both
 * updates first drop records whose person no longer exists, and they do nothing until the town has
 * been visited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharacterHealService : BaseRepairService, ITimeDayUpdateable
{
    /// <summary>
    /// Only gates the Debug.Log calls below; warnings are logged regardless.
    /// </summary>
    private static bool _drawDebug = false;

    /// <summary>
    /// Patient records in registration order. The field is null until InitInternal assigns it.
    /// </summary>
    private List<RepairEntityData> _entities;
    private readonly WorldMapTown _currentTown;
    public CharacterHealService(WorldMapTown currentTown)
    {
        _currentTown = currentTown;
    }

    /// <summary>
    /// AsReadOnly wraps the live list rather than copying it, so later adds and removes show
    /// through, and enumerating it while the list changes throws.
    /// </summary>
    public ReadOnlyCollection<RepairEntityData> Entities
    {
        get { return _entities.AsReadOnly(); }
    }

    #region Service Do

    protected override void InitInternal(RepairServiceContext context)
    {
        // Copies the list so that later adds and removes leave the caller's context list alone;
        // the record objects themselves are shared.
        _entities = new List<RepairEntityData>(context.enititesData);
    }

    public override RepairServiceContext GetContext()
    {
        // Snapshot for saving: the list is new, but it holds the same record objects, so hour
        // countdowns made later still show in it.
        return new RepairServiceContext()
        {
            costPerHP = CostPerHP,
            amountPerDay = HpAmountPerDay,
            maxEntities = MaxEntities,
            enititesData = new List<RepairEntityData>(_entities)
        };
    }

    public override string TownName
    {
        get { return _currentTown.Name; }
    }

    public float GetTownMorbidity()
    {
        return _currentTown.Morbidity;
    }

    public override void OnHourUpdate(int hours)
    {
        ConsistencyCheck();
        if (!_currentTown.IsVisited)
        {
            return;
        }
        // Iterates over a copy because UnregisterPatient removes entries from _entities inside
        // this loop.
        List<RepairEntityData> buff = new List<RepairEntityData>(_entities);

        for (int i = 0; i < buff.Count; i++)
        {
            bool useNoUpdateHp = false;
            RepairEntityData entityData = buff[i];

            // Hours of treatment actually given this tick are the smaller of the elapsed and the
            // remaining hours, or 0 if none remain. With 5 hours left and an 8-hour update, the
            // patient heals for 5 hours.
            int hoursInternal = 0;
            if (entityData.serviceTimeLeft > 0)
            {
                hoursInternal = Mathf.Min(hours, entityData.serviceTimeLeft);
            }
            
            // The -= stores the decremented value before Clamp reads its upper bound, so the
            // result is max(left - hours, 0): 5 - 8 gives -3, which is clamped up to 0, and 5 - 2
            // gives 3.
            entityData.serviceTimeLeft = Mathf.Clamp(entityData.serviceTimeLeft -= hours, 0, entityData.serviceTimeLeft);
            
            float amountHp = hoursInternal * HpAmountPerHour;

            Person person = Game.personPool.PersonById(entityData.entityUID);
            if (person != null)
            {
                // A person with a live character heals through AcceptFix and is discharged once Hp
                // reaches BaseHp.
                if (person.character != null)
                {
                    person.character.AcceptFix(amountHp, null);
                    if (person.character.Hp >= person.character.BaseHp)
                    {
                        useNoUpdateHp = true;
                    }
                }
                else
                {
                    // Without a character, HP is kept as a fraction of base HP, so it is converted
                    // to an absolute value, healed, clamped and converted back. For example, base
                    // 200 at 0.5 is 100; adding 30 gives 130, which stores 0.65.
                    float baseHp = person.modifier.GetBaseHP();

                    float hpModifier = person.modifier.hpModifier * baseHp;
                    hpModifier += amountHp;
                    hpModifier = Mathf.Clamp(hpModifier, 0, baseHp);
                    person.modifier.hpModifier = Mathf.Clamp01(hpModifier / baseHp);

                    if (person.modifier.hpModifier >= 1)
                    {
                        useNoUpdateHp = true;
                    }
                }

                person.InvalidateTooltip();
            }

            // Discharges a patient who is full or has no time left; a record whose person was not
            // found leaves only when its time runs out.
            if (useNoUpdateHp || entityData.serviceTimeLeft == 0)
            {
                UnregisterPatient(entityData.entityUID);
            }
        }
    }

    public void OnDayUpdate(int days)
    {
        ConsistencyCheck();
        if (!_currentTown.IsVisited)
        {
            return;
        }
        // Quota for generated patients is MaxEntities × (0.5 + morbidity / 2), truncated: 10 beds
        // at morbidity 0.4 gives 7.
        int maxUseMedCount = (int)(MaxEntities * (0.5f + _currentTown.Morbidity / 2.0f));
        int userCount = 0;
        int fakeCount = 0;

        // Counts generated and player patients separately; records without an existing person
        // count as neither.
        List<RepairEntityData> buff = new List<RepairEntityData>(_entities);

        for (int i = 0; i < buff.Count; i++)
        {
            RepairEntityData e = buff[i];

            if (Game.personPool.PersonExists(e.entityUID))
            {
                Person p = Game.personPool.PersonById(e.entityUID);
                if ((p.group & Person.EGroup.FakePatient) > 0)
                {
                    fakeCount++;
                }
                else
                {
                    userCount++;
                }
            }
        }


        // Spawns only while generated patients are under quota and the total is under capacity,
        // and the loop also stops once the list reaches MaxEntities.
        if (fakeCount < maxUseMedCount && fakeCount + userCount < MaxEntities)
        {
            for (int i = 0; i < maxUseMedCount - fakeCount && _entities.Count < MaxEntities; i++)
            {
                //в городе болезнь
                float spawnDependence = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.hospitalMorbidityDependence;
                float civilianCoefficient = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.hospitalCivilianChanceMultiplier;
                // Each slot rolls a uniform random value scaled by civilianCoefficient against a
                // blend of morbidity (weighted by spawnDependence) and fresh randomness. Higher
                // morbidity or a smaller coefficient makes a spawn more likely; with dependence 1
                // it spawns when value × coefficient < morbidity.
                if (Random.value * civilianCoefficient < _currentTown.Morbidity * spawnDependence + Random.value * (1 - spawnDependence))
                {
                    Person p = Game.personPool.CreateRandomPerson();
                    p.group |= Person.EGroup.FakePatient;
                    // Starting health fraction is 1 - morbidity/2 - up to 1/3; at morbidity 0.4 it
                    // falls between about 0.47 and 0.8.
                    p.modifier.hpModifier = 1 - _currentTown.Morbidity / 2 - UnityEngine.Random.value / 3;
                    float baseHp = p.modifier.GetBaseHP();
                    // Hours needed to restore the missing HP, rounded up: base 100 at 0.7 with 10
                    // HP per hour gives ceil(30 / 10) = 3.
                    int maxHours = Mathf.CeilToInt((baseHp - baseHp * p.modifier.hpModifier) / HpAmountPerHour);
                    RegisterPatient(p.UID, maxHours);

                    if (_drawDebug)
                    {
                        UnityEngine.Debug.Log("Generate new patient in " + TownName + ". Healing time: " + maxHours + ". Town morbidity: " + _currentTown.Morbidity);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Adds a record stamped with the current game date unless the UID is already present, in which
    /// case it only logs a warning. For an existing person it drops the current selection if that
    /// selection is their character, flags them as in treatment, and for player patients posts a
    /// notice and refreshes the station portrait.
    /// </summary>
    public void RegisterPatient(int patientUID, int maxHours)
    {
        bool hasAlready = false;
        for (int j = 0, cn = _entities.Count; j < cn; j++)
        {
            RepairEntityData entity = _entities[j];
            if (entity.entityUID == patientUID)
            {
                hasAlready = true;
                break;
            }
        }

        if (!hasAlready)
        {
            if (_drawDebug)
            {
                UnityEngine.Debug.Log("Register new patient in " + TownName + " hospital. Patient UID: " + patientUID + ", Healing time: " + maxHours);
            }
            _entities.Add(new RepairEntityData(patientUID, Game.timeLine.Date, maxHours));

            Person person = Game.personPool.PersonById(patientUID);
            if (person != null)
            {
                //выкидуем из индивидуальных диалогов
                ISelectionVisitor sv = SelectionVisitorHolder.CurrentSelectionVisitor;
                if (sv != null && sv.Actor != null && ReferenceEquals(sv.Actor.Model, person.character))
                {
                    sv.Deselect(false);
                }

                person.IsOnMedicalTreatment = true;
                //вставляем уведомление
                if ((person.group & Person.EGroup.FakePatient) == 0 && UIManager.IsAlive)
                {
                    string info = "{person} has started medical treatment".Localize(ELCategory.Default).Replace("{person}", UIHelper.LocalizedPersonName(person.name).SetColor(UIHelper.ClrHighlight));
                    UIManager.instance.InfoPanel.AddText(info, false);
                    if (Game.IsStation)
                    {
                        UIManager.instance.CharacterPanel.UpdatePortrait(person);
                    }
                }
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("Current patient already use this service!");
        }
    }

    /// <summary>
    /// Removes the first record with this UID and, if the person still exists, clears their
    /// treatment flag. Generated patients are destroyed from the pool. Player patients return to
    /// player control, are put on this town's platform, get a view spawned when the player is at
    /// this station, and are announced.
    /// </summary>
    public void UnregisterPatient(int uid)
    {
        int index = -1;

        for (int j = 0, cn = _entities.Count; j < cn; j++)
        {
            RepairEntityData entity = _entities[j];
            if (entity.entityUID == uid)
            {
                index = j;
                break;
            }
        }

        if (index != -1)
        {
            // The record is read before removal so the notice can tell an early stop from a
            // completed course.
            RepairEntityData e = _entities[index];

            _entities.RemoveAt(index);
            if (Game.personPool.PersonExists(uid))
            {
                Person p = Game.personPool.PersonById(uid);
                p.IsOnMedicalTreatment = false;
                bool isFakePatient = (p.group & Person.EGroup.FakePatient) > 0;
                //выкидуем
                if (isFakePatient)
                {
                    if (_drawDebug)
                    {
                        UnityEngine.Debug.Log("Remove fake patient from PersonPool. Patient UID: " + uid);
                    }
                    Game.personPool.DestroyPerson(uid);
                }
                else
                {
                    if (_drawDebug)
                    {
                        UnityEngine.Debug.Log("Unregister my patient from " + TownName + " hospital. Patient UID: " + uid);
                    }

                    p.IsPlayerControlled = true;
                    p.PutToPlatform(TownName, true);
                    if (Game.IsStation && TownName == Game.player.CurrentTownName)
                    {
                        p.SpawnView(false);
                    }
                    //вставляем уведомление
                    if (UIManager.IsAlive)
                    {
                        // Any time left, including for a patient who reached full HP early,
                        // selects the "stopped" text; zero selects "completed".
                        string info = e.serviceTimeLeft > 0 ? "{person} has stopped medical treatment" : "{person} has completed medical treatment in {town}";

                        info = info.Localize(ELCategory.Default).Replace("{person}", UIHelper.LocalizedPersonName(p.name).SetColor(UIHelper.ClrHighlight));
                        info = info.Replace("{town}", TownName.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
                        UIManager.instance.InfoPanel.AddText(info, false);

                        if (Game.IsStation)
                        {
                            UIManager.instance.CharacterPanel.UpdatePortrait(p);
                        }

                        Game.timeLine.RaiseEventFlags(ETimeEventFlags.HealingOrRepairComplete);
                    }
                }
            }
        }
    }

    public bool ContainsEntity(int uid)
    {
        for (int j = 0, cn = _entities.Count; j < cn; j++)
        {
            RepairEntityData entity = _entities[j];
            if (entity.entityUID == uid)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns 0 for an unknown UID, which is the same value a finished patient would show.
    /// </summary>
    public int GetRemaindHours(int uid)
    {
        int hours = 0;
        for (int j = 0, cn = _entities.Count; j < cn; j++)
        {
            RepairEntityData entity = _entities[j];
            if (entity.entityUID == uid)
            {
                hours = entity.serviceTimeLeft;
                break;
            }
        }
        return hours;
    }

    /// <summary>
    /// List.Find returns null when no record matches.
    /// </summary>
    public RepairEntityData GetRepairDataByUID(int uid)
    {
        return _entities.Find(item => item.entityUID == uid);
    }

    /// <summary>
    /// UnregisterPatient changes the list behind Entities, so the scan breaks after each removal
    /// and restarts until a full pass removes nothing.
    /// </summary>
    public void ConsistencyCheck()
    {
        bool isDirty;
        do
        {
            isDirty = false;
            foreach (var entity in Entities)
            {
                if (!Game.personPool.PersonExists(entity.entityUID))
                {
                    UnregisterPatient(entity.entityUID);
                    isDirty = true;
                    Debug.Log("Non-existant patient removed: " + entity.entityUID);
                    break;
                }
            }
        }
        while (isDirty);
    }
    #endregion
}
