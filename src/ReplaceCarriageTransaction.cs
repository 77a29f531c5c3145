/*
 * Prices swapping the player's carriage for another and builds the prompt text. It implements only
 * ITradeable and has no Complete step.
 */
using UnityEngine;

public class ReplaceCarriageTransaction : ITradeable {
	private readonly Carriage _theirsCarriage;
	private readonly Carriage _mineCarriage;
	public ReplaceCarriageTransaction(Carriage theirs, Carriage mine) {
		_theirsCarriage = theirs;
		_mineCarriage = mine;
	}

	public string Name {
		get {
			return "replace".Localize(ELCategory.GameLogic) + "\n" + _mineCarriage.Name + "\non a\n" + _theirsCarriage.Name + "?";
		}
	}

	public Sprite Icon {
		get {
			return _theirsCarriage.Icon;
		}
	}

	public float BasePrice {
		get {
			// The price is the difference: theirs at 500 and mine at 300 gives 200. When the
			// player's own carriage is worth more, the value is negative.
			return _theirsCarriage.BasePrice - _mineCarriage.BasePrice;
		}
	}

	public float BasePriceModifier {
		get {
			return 1;
		}
	}

	public EDiscountMask DiscountMask {
		get {
			return EDiscountMask.TraderSkill | EDiscountMask.Amortization;
		}
	}
}
