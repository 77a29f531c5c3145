/*
 * Keeps one shared registry of tutorials. Refresh rebuilds the map from the TutorialHolder list on
 * a prefab loaded from Resources. Load and GetSaveData carry completion flags in and out through
 * Data. Scene components register per TutorialRef so that RunTutorial can activate one of them.
 * Both the constructor and Load go through Clear, which resets registered components and then
 * calls Refresh, so Load applies saved flags only after the map is rebuilt with every flag false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TutorialModifierContext
{
	public GuidContext sguid;
	public bool        isCompleted;

	public TutorialModifierContext()
	{
	}

	/// <summary>
	/// Builds a new GuidContext from the source's, so the two contexts are separate objects.
	/// </summary>
	public TutorialModifierContext(TutorialModifierContext reference)
	{
		this.sguid = new GuidContext(reference.sguid);
		this.isCompleted = reference.isCompleted;
	}

	public TutorialModifierContext(Tutorial reference)
	{
		this.sguid = new GuidContext(reference.holder.guid);
		this.isCompleted = reference.isCompleted;
	}
}

public class TutorialManager
{
	private const    string                                               DbPath = "Database/System/Tutorial/TutorialStorage";
	private static   TutorialManager                                      _instatnce;
	private          Dictionary<TutorialRef, Tutorial>                    _tutorialMap;
	private          Dictionary<TutorialRef, HashSet<TutorialComponent>>  _registeredObjects;
	private bool isDebugMode = false;

	public bool DrawDebug
	{
		get { return _drawDebug; }
	}

	private readonly bool _drawDebug;

	protected TutorialManager()
	{
		_drawDebug = SpecialModifiersDebugFlags.Context.drawTutorialDebug;
		// Clear runs here while _registeredObjects is still null, which is why Clear checks it.
		Clear();
	}

	public static TutorialManager Instance
	{
		// Created on first access and kept in the static field from then on.
		get { return _instatnce ?? (_instatnce = new TutorialManager()); }
	}

	public void Clear()
	{
		_tutorialMap = new Dictionary<TutorialRef, Tutorial>();
		
		// Registered components are reset before their sets are dropped. Refresh, called below,
		// clears registrations without any reset.
		if(_registeredObjects != null)
		foreach (KeyValuePair<TutorialRef, HashSet<TutorialComponent>> pair in _registeredObjects)
		{
			foreach (var tutorialComponent in pair.Value)
			{
				tutorialComponent.Reset();
			}
		}
		
		_registeredObjects = new Dictionary<TutorialRef, HashSet<TutorialComponent>>();
		Refresh();
	}

	public static Data GetInitData()
	{
		return new Data();
	}

	public void Load(Data data)
	{
		Clear();
		if (data != null && data.tutorialModifiers != null)
		{
			foreach (var modifier in data.tutorialModifiers)
			{
				var key = new TutorialRef(modifier.sguid);
				// Saved entries whose guid is not in the loaded storage are skipped.
				if (_tutorialMap.ContainsKey(key))
				{
					var tutorial = _tutorialMap[key];
					if (tutorial != null)
					{
						tutorial.isCompleted = modifier.isCompleted;
					}
				}
			}
		}
	}

	public Data GetSaveData()
	{
		var output = new Data();
		foreach (KeyValuePair<TutorialRef, Tutorial> pair in _tutorialMap)
		{
			// Every tutorial in the map is saved, whether completed or not.
			output.tutorialModifiers.Add(new TutorialModifierContext(pair.Value));
		}

		return output;
	}

	[Serializable]
	public class Data
	{
		public List<TutorialModifierContext> tutorialModifiers;

		public Data()
		{
			tutorialModifiers = new List<TutorialModifierContext>();
		}

		public Data(Data reference)
		{
			// Each modifier is rebuilt rather than shared, and reference.tutorialModifiers must
			// not be null.
			tutorialModifiers = new List<TutorialModifierContext>(reference.tutorialModifiers.Count);
			foreach (var modifier in reference.tutorialModifiers)
			{
				tutorialModifiers.Add(new TutorialModifierContext(modifier));
			}
		}
	}

	public static TutorialDataHolder DataHolder
	{
		get
		{
			// The prefab is loaded again on each access, and a missing prefab or component gives
			// null.
			var resource = Resources.Load(DbPath, typeof (GameObject)) as GameObject;
			if (resource != null)
			{
				var holder = resource.GetComponent<TutorialDataHolder>();
				if (holder != null)
				{
					return holder;
				}
			}

			return null;
		}
	}

	public void RegisterComponent(TutorialComponent component)
	{
		if (!_registeredObjects.ContainsKey(component.tutorialReference))
		{
			var set = new HashSet<TutorialComponent>
			{
				component
			};
			_registeredObjects.Add(component.tutorialReference, set);
		}
		else
		{
			var set = _registeredObjects[component.tutorialReference];
			// A component already in the set is not added twice.
			if (!set.Contains(component))
			{
				set.Add(component);
			}
		}
	}

	/// <summary>
	/// Removes only this component from the set for that tutorial.
	/// </summary>
	public void UnregisterComponent(TutorialComponent component)
	{
		if (_registeredObjects.ContainsKey(component.tutorialReference))
		{
			_registeredObjects[component.tutorialReference].Remove(component);
		}
	}

	public void Refresh()
	{
		// Completion flags start over at false here, because every Tutorial is created anew below.
		_tutorialMap.Clear();
		_registeredObjects.Clear();
		var tutorialStorage = DataHolder;
		if (tutorialStorage != null)
		{
			foreach (TutorialHolder holder in tutorialStorage.tutorialList)
			{
				if (holder != null)
				{
					var newRef = new TutorialRef(holder.guid);
					// With duplicate guids the first holder stays and later ones only log a
					// warning.
					if (!_tutorialMap.ContainsKey(newRef))
					{
						_tutorialMap.Add(newRef, new Tutorial
						{
							holder = holder,
							isCompleted = false
						});
					}
					else
					{
						Debug.LogWarning("[TUTORIAL MANAGER] :: tutorial with guid " + holder.guid.strGuid +
						                 " already added into manager! Name: " + holder.gameObject.name);
					}
				}
			}
		}
	}

	public Tutorial Get(TutorialRef guidRef)
	{
		var output = _tutorialMap.ContainsKey(guidRef) ? _tutorialMap[guidRef] : null;

		// In debug mode a found tutorial is returned with no checks. Otherwise gameUsage must
		// allow use, and allowSceneType must share a flag with Game.sceneType. For example,
		// WorldMap | Station against Station gives a nonzero mask.
		if (output != null)
		{
			// technical debug calls validator
			if (isDebugMode) return output;
			// check condition string
			if (!output.holder.gameUsage.CanBeUsed) return null;
			// check type of scene
			if ((output.holder.allowSceneType & Game.sceneType) > 0) return output;
		}
		
		return null;
		
	}

	public void RunTutorial(TutorialRef tutorial)
	{
		if (_registeredObjects != null)
		{
			if (_registeredObjects.ContainsKey(tutorial))
			{
				HashSet<TutorialComponent> components = _registeredObjects[tutorial];
				if (components != null)
				{
					// Only the first component whose own GameObject is active gets activated, in
					// HashSet order. Completion and Get's checks are not consulted here.
					foreach (TutorialComponent component in components)
					{
						if (component.gameObject.activeSelf)
						{
							component.Activate();
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty list when the map holds nothing.
	/// </summary>
	public List<TutorialHolder> GetValues()
	{
		List<TutorialHolder> output = new List<TutorialHolder>();

		if(_tutorialMap != null)
			foreach (KeyValuePair<TutorialRef, Tutorial> pair in _tutorialMap)
				output.Add(pair.Value.holder);

		return output;
	}
}
