/*
 * Treats several tradeables as one bundle. Name and icon come from the first member, the price is
 * the sum of all members, and the discount mask is the OR of every member's mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiTradeableEntity : ITradeable {
	private readonly List<ITradeable> _entities;
	private EDiscountMask _mask;
	public MultiTradeableEntity(ITradeable first) {
		_entities = new List<ITradeable>();
		_entities.Add(first);
		Name = first.Name;
		Icon = first.Icon;
		_mask = first.DiscountMask;
	}

	/// <summary>
	/// An entity already in the list is skipped, so it is not counted twice in the price or the
	/// mask.
	/// </summary>
	public void Add(ITradeable entity) {
		if (!_entities.Contains(entity)) {
			_entities.Add(entity);
			_mask |= entity.DiscountMask;
		}
	}

	public string Name {
		get; private set;
	}
	public Sprite Icon {
		get; private set;
	}
	public float BasePrice {
		get {
			var sum = 0f;
			for (var i = 0; i < _entities.Count; i++) {
				sum += _entities[i].BasePrice;
			}
			return sum * BasePriceModifier;
		}
	}

	public float BasePriceModifier {
		get {
			return 1f;
		}
	}

	public EDiscountMask DiscountMask {
		get {
			return _mask;
		}
	}
}
