/*
 * Unity component holding the authored start data that the PersonPoolData initial-data constructor
 * reads: person prefabs, train and town persons, town placements, and random town, area and person
 * definitions.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersonPoolInitialDataHolder : MonoBehaviour
{
    public PersonPool.Options options;
    public List<PHolder> personPrefabs;
    public List<PersonTrainPlace> trainPersons;
    public List<PersonTownLocation> townPersons;
    public List<TownPlacement> placements;
    public List<RandomTown> randomTowns;
    public List<RandomArea> randomAreas;
    public List<RandomPerson> randomPersons;

    public Person PersonByRef(PersonRef personRef)
    {
        return PersonByUID(personRef.personUID);
    }

    /// <summary>
    /// Returns a new Person copied from the first prefab with a matching UID, or null if none
    /// matches; null holders are skipped.
    /// </summary>
    public Person PersonByUID(int UID)
    {
        foreach (PHolder holder in personPrefabs)
        {
            if (holder != null && holder.person.UID == UID)
            {
                return new Person(holder.person);
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike PersonByUID, this returns the prefab Person objects themselves rather than copies.
    /// </summary>
    public List<Person> Persons()
    {
        List<Person> ret = new List<Person>();
        personPrefabs.ForEach(holder =>
        {
            if (holder != null && holder.person != null)
            {
                ret.Add(holder.person);
            }
        });
        return ret;
    }
}
