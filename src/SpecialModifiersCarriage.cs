/*
 * Holds a carriage context read from a prefab under Resources. Init loads it, or the first Context
 * read does while it is still null.
 */
using UnityEngine;

public class SpecialModifiersCarriage
{
	private static CarriageStorageContext _context;
	private const string DbPath = "Database/System/CarriageStorage";

	public static void Init()
	{
		_context = ((GameObject)Resources.Load(DbPath)).GetComponent<CarriageStorageContextHolder>().context;
	}

	public static CarriageStorageContext Context 
	{
		get 
		{
			if(_context == null)
				Init();

			return _context; 
		}
	}
}
