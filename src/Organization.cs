/*
 * Models organisations that form a hierarchy through a head link and side connections, each
 * holding attitudes per person in the range -1 to 1. Full names, icons and membership checks walk
 * up the head chain by looking up ids through Game.orgManager. ChangeAttitude passes a change on
 * to the head and to connected organisations, scaled by their influence, and uses the _setting
 * counter to keep the recursion from coming back. Static helpers map an attitude to a stripe from
 * OrganizationManager.options, giving words, value ranges and UI integers scaled by 100.
 * ApplyModifiers and GetModifiersContext exchange attitudes, head and connections with an
 * OrganizationModifiersContext.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class OrgConnection
{
	public int id;
	public float influence;

	public OrgConnection () {}
}

[Serializable]
public class Organization
{
    public const float UIMultiplier = 100.0f;
    public const int CurrentTownId = -2;
    /// <summary>
    /// IsPartOf(FactionRef) treats this id as matching every organisation.
    /// </summary>
    public const int AnyOrgId = -3;
    /// <summary>
    /// A head id of NoOrgId marks a top-level organisation.
    /// </summary>
    private const int NoOrgId = -1;

    public string name;
    public int id;
    public string description;
    public SpriteRef icon;
    public Dictionary<int, float> attitudes;
    /// <summary>
    /// The head's influence scales how much of an attitude change on this organisation is passed up
    /// to its head.
    /// </summary>
    public OrgConnection head;
	// Прилипшие организации не входящие в прямую иерархию
	public List<OrgConnection> connections;
	/// <summary>
	/// This counter is non-zero while the organisation is mid-change in ChangeAttitude or is marked
	/// by a caller, and while it is non-zero, propagation does not call ChangeAttitude on it again.
	/// </summary>
	private int _setting;
	public bool enabled = true;

	public Organization()
	{
		icon = new SpriteRef();
		attitudes = new Dictionary<int, float>();
		// A new organisation has no head, and its head influence defaults to 0.1.
		head = new OrgConnection { id = NoOrgId, influence = 0.1f };
		connections = new List<OrgConnection>();
	}

    public Organization(Organization other)
    {
        name = other.name;
        id = other.id;
        enabled = other.enabled;
        description = other.description;
        icon = new SpriteRef(other.icon);
        attitudes = new Dictionary<int, float>(other.attitudes);
        // The head connection object is shared with the source, not copied. The connections list
        // is new, but its elements are shared too.
        head = other.head;
        connections = new List<OrgConnection>(other.connections);
    }

    [JsonIgnore]
	public string Name
	{
		get { return name; }
	}
	[JsonIgnore]
	public string LocalizedName
	{
		get { return name.Localize(ELCategory.Name); }
	}

	[JsonIgnore]
	public string FullName
	{
		get
		{
			// The name chains up the heads: organisation A with head B, where B has no head, gives
			// "A, B".
			string fullName = Name;

			if (head.id != NoOrgId)
			{
				var headOrg = Game.orgManager.OrgById(head.id);
				fullName += ", " + headOrg.FullName;
			}
			return fullName;
		}
	}

	public string LocalizedFullName
	{
		get
		{
			string fullName = name.Localize(ELCategory.Name);

			if (head.id != NoOrgId)
			{
				var headOrg = Game.orgManager.OrgById(head.id);
				fullName += ", " + headOrg.LocalizedFullName;
			}
			return fullName;
		}
	}

	[JsonIgnore]
	public Sprite Icon
	{
		get
		{
			Sprite retIcon = icon.obj;
			// When its own sprite is missing, the icon is taken from the head, recursively up the
			// chain.
			if (retIcon == null && head.id != NoOrgId)
			{
				Organization headOrg = Game.orgManager.OrgById(head.id);
				if (headOrg != null)
					retIcon = headOrg.Icon;
			}
			return retIcon;
		}
	}

	[JsonIgnore]
	public Organization Head
	{
		get
		{
			if (head.id != NoOrgId)
			{
				return Game.orgManager.OrgById(head.id);
			}
			return null;
		}
	}

    public bool IsPartOf(OrganizationRef otherOrg)
    {
        if (otherOrg == null)
            return false;
        return IsPartOf(otherOrg.Org);
    }

    public bool IsPartOf(string otherOrgName)
    {
        Organization otherOrg = Game.orgManager.OrgByName(otherOrgName);
		if (otherOrg == null)
			return false;
        return IsPartOf(otherOrg);
    }

	public bool IsPartOf(FactionRef factionRef)
	{
		if (factionRef.id == AnyOrgId)
			return true;
		if (factionRef.id == id)
			return true;

		Organization faction = Game.orgManager.OrgById(factionRef.id);
		if (faction == null)
			return false;
		return IsPartOf(faction);
	}

	public bool IsPartOf(Organization otherOrg)
	{
		if (otherOrg.id == id)
			return true;

		// The walk starts at this organisation's id and follows head links, returning true on
		// reaching otherOrg. It ends with false at the first id OrgById cannot resolve.
		int currentId = id;
		while (true)
		{
			var curOrg = Game.orgManager.OrgById(currentId);
			if (curOrg == null)
				return false;
			if (curOrg.id == otherOrg.id)
				return true;
			var headOrg = Game.orgManager.OrgById(curOrg.head.id);
			if (headOrg == null)
				return false;
			currentId = headOrg.id;
		}
	}

	/// <summary>
	/// A missing person entry is created with 0, so an unknown person reads as neutral.
	/// </summary>
	public float Attitude(int personUID = 0)
	{
		if(attitudes == null)
			attitudes = new Dictionary<int, float>();
		if (!attitudes.ContainsKey(personUID))
		{
			attitudes.Add(personUID, 0f);
		}
		return attitudes[personUID];
	}

	public void SetAttitude(float newValue, int personUID = 0, bool affectOthers = true)
	{
		// The target value is clamped and turned into a delta, so the change is passed on to the
		// head and connections exactly as in ChangeAttitude.
		newValue = Mathf.Clamp(newValue, -1f, 1f);
		ChangeAttitude(newValue - Attitude(personUID), personUID, affectOthers);
	}

	public int UIAttitude(int personUID = 0)
	{
		return UIAttitude(Attitude(personUID));
	}

	public void ChangeAttitude(float delta, int personUID = 0, bool affectOthers = true)
	{
		if(attitudes == null)
			attitudes = new Dictionary<int, float>();
		if (!attitudes.ContainsKey(personUID))
		{
			attitudes.Add(personUID, 0f);
		}
		// Each organisation clamps its own value, but the delta passed on is the requested one.
		// With attitude 0.9 and delta 0.5, this organisation stores 1.0, while its head receives
		// 0.5 times the head influence.
		float newValue = Mathf.Clamp(attitudes[personUID] + delta, -1f, 1f);
		attitudes[personUID] = newValue;

		// изменение в отношении к головной организации сказывается на подчиненных, или сказания лидером распространяется на организацию
		if (affectOthers)
		{
			// Marking this organisation as busy means that a head or connection pointing back to
			// it skips calling ChangeAttitude on it again.
			_setting++;

			if (head.id != NoOrgId)
			{
				var headOrg = Game.orgManager.OrgById(head.id);
				// The head's call uses the default affectOthers of true, so the change keeps
				// spreading upward and through the head's connections.
				if(headOrg._setting==0)
					headOrg.ChangeAttitude(delta * head.influence, personUID);
			}


			foreach (var connection in connections)
			{
				if (connection.id != NoOrgId)
				{
					var agent = Game.orgManager.OrgById(connection.id);

					// The first pass marks every connected organisation as busy. If connections B
					// and C also connect to each other, then while B spreads its change, C is
					// still marked and is skipped. C then receives only the direct delta from this
					// organisation.
					agent._setting++;
				}
			}

			foreach (var connection in connections)
			{
				if (connection.id != NoOrgId)
				{
					var agent = Game.orgManager.OrgById(connection.id);

					// Each agent is unmarked only for its own update, which runs only if no other
					// change is already in progress on it. It is then re-marked, so the agents
					// after it still see it as busy.
					agent._setting--;
					if(agent._setting==0)
						agent.ChangeAttitude(delta * connection.influence, personUID);
					agent._setting++;
				}
			}

			foreach (var connection in connections)
			{
				if (connection.id != NoOrgId)
				{
					var agent = Game.orgManager.OrgById(connection.id);

					// The last pass restores every agent's counter to what it was before this
					// call.
					agent._setting--;
				}
			}
			_setting--;
		}

		// Only a change on a top-level organisation triggers UpdateAttitude on the statistic
		// manager.
		if (head == null || head.id == NoOrgId)
		{
			// меняем статистику поведения игрока
			Game.statisticManager.UpdateAttitude();
		}
	}

    public OrganizationRef GetRef()
    {
        return new OrganizationRef() {id = id};
    }

	/// <summary>
	/// Получить строку с отношением к организации
	/// </summary>
	/// <returns>Строка с отношением к организации</returns>
	public string LocalizedAttitudeWord(int pid)
	{
		return LocalizedAttitudeWord(Attitude(pid));
	}

	#region persistance

	public void ApplyModifiers(OrganizationModifiersContext modifiersContext)
    {
        // The attitudes and connections collections are copied from the context, but the head
        // object is taken by reference.
        attitudes = new Dictionary<int, float>(modifiersContext.attitudes);
        head = modifiersContext.head;
        connections = new List<OrgConnection>(modifiersContext.connections);
    }

    public OrganizationModifiersContext GetModifiersContext()
    {
        return new OrganizationModifiersContext(this);
    }

    #endregion

    #region static

    public static int UIAttitude(float att)
    {
        // Example: an attitude of 0.257 becomes 26.
        return Mathf.RoundToInt(UIMultiplier * att);
    }

    public string AttitudeText(int personUID = 0)
    {
        return AttitudeText(Attitude(personUID));
    }

    public static string AttitudeText(float attitudeValue)
    {
        return LocalizedAttitudeWord(attitudeValue) + " (" + UIHelper.NumberWithSignToString(attitudeValue * UIMultiplier, "0") + ")";
    }

    private static int _stripeByAttitude(float value)
    {
        OrganizationManager.Options.AttitudeStripe[] stripes = OrganizationManager.options.stripes;
        if (stripes.Length == 0)
            return -1;
        int i = 0;
        // The stripes are searched from both ends. Stripes with negative limits are scanned from
        // the start and match when the value is at or below the limit. Stripes with positive
        // limits are scanned from the end and match when the value is at or above it. If neither
        // matches, the index where the second scan stopped is returned. With limits {-0.5, -0.2,
        // 0, 0.2, 0.5}: -0.3 gives 1, and 0.1 gives 2.
        for (; i < stripes.Length && stripes[i].limit < 0; i++)
        {
            if (value <= stripes[i].limit)
                return i;
        }
        i = stripes.Length - 1;
        for (; i >= 0 && stripes[i].limit > 0; i--)
        {
            if (value >= stripes[i].limit)
                return i;
        }
        return i;
    }

    public static Tuple<float, float> AttitudeSegment(float value)
    {
        int i = _stripeByAttitude(value);
        if (i == -1)
            return null;
        OrganizationManager.Options.AttitudeStripe[] stripes = OrganizationManager.options.stripes;
        // The result is the range the stripe covers. With the limits above, -0.3 gives (-0.5,
        // -0.2), and 0.1, which falls in the zero stripe, gives (-0.2, 0.2). Outer negative and
        // positive stripes use -1 and 1 as their open ends.
        float l = stripes[i].limit;
        float l2 = l;
        if (MathHelper.IsZero(l))
        {
            // A zero stripe needs a neighbour on both sides, so it gives null at either end or
            // with fewer than three stripes.
            if (stripes.Length < 3 || i == 0 || i == stripes.Length - 1)
                return null;
            l = stripes[i - 1].limit;
            l2 = stripes[i + 1].limit;
        }
        else if (l < 0)
        {
            l2 = l;
            l = (i > 0 ? stripes[i - 1].limit : -1);
        }
        else
        {
            l2 = (i < stripes.Length - 1 ? stripes[i + 1].limit : 1f);
        }
        return new Tuple<float, float>(l, l2);
    }

    public static Tuple<int, int> UIAttitudeSegment(float value)
    {
        int i = _stripeByAttitude(value);
        if (i == -1)
            return null;
        OrganizationManager.Options.AttitudeStripe[] stripes = OrganizationManager.options.stripes;
        float l = stripes[i].limit;
        int i1 = 0, i2 = 0;
        if (MathHelper.IsZero(l))
        {
            if (stripes.Length < 3 || i == 0 || i == stripes.Length - 1)
                return null;
            // The zero stripe excludes its neighbours' limits: limits -0.2 and 0.2 give (-19, 19).
            i1 = UIAttitude(stripes[i - 1].limit) + 1;
            i2 = UIAttitude(stripes[i + 1].limit) - 1;
        }
        else if (l < 0)
        {
            i2 = UIAttitude(l);
            i1 = (i > 0 ? UIAttitude(stripes[i - 1].limit) : UIAttitude(-1f));
        }
        else
        {
            i1 = UIAttitude(l);
            i2 = (i < stripes.Length - 1 ? UIAttitude(stripes[i + 1].limit) : UIAttitude(1f));
        }
        return new Tuple<int, int>(i1, i2);
    }

    public static string LocalizedAttitudeWord(float value)
    {
        return AttitudeWord(value).Localize(ELCategory.Person);
    }

    public static string AttitudeWord(float value)
    {
        int i = _stripeByAttitude(value);
        if (i == -1)
            return "Uninitialized";
        OrganizationManager.Options.AttitudeStripe[] stripes = OrganizationManager.options.stripes;
        return stripes[i].id;
    }

    #endregion

    #region runtime

    public void RemoveConnection(int orgId)
    {
        foreach (OrgConnection item in connections)
        {
            // Only the first matching connection is removed. The break also stops enumeration
            // right after the list is changed.
            if (item.id == orgId)
            {
                connections.Remove(item);
                break;
            }
        }
    }

    public void AddConnection(int orgId, float influence)
    {
        // The same id can be added more than once.
        connections.Add(new OrgConnection {id = orgId, influence = influence});
    }

    #endregion
}
