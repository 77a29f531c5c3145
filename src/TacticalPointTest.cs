/*
 * NUnit fixtures that drive tactical points and their slots through the slot search, reservation,
 * attachment, activation, pose and update paths, and that check the manager's lookup and removal
 * of points. Each test builds points through TestHelper.CreateDefaultTacticalPoint with the same
 * hit-point and movement arguments, and varies only the slot positions, slot kinds and side. The
 * private static helpers build a point or take one, run one call sequence and assert the outcome,
 * so each test reads as a list of states and their expected results. Because [SetUp] runs before
 * every test, the characters and the basic point are rebuilt each time, and damage, disabling or
 * attachments never carry over between tests. The manager fixture instead works on the shared
 * Singleton<TacticalPointManager> instance and asserts its entity count directly.
 */
using System;
using UnityEngine;
using NUnit.Framework;



/// <summary>
/// Interaction with character test.
/// </summary>
[TestFixtureAttribute]
public class TacticalPointInteractionWithCharacterTest : BaseTest {
	/// <summary>
	/// The _enemy character1.
	/// </summary>
	private Character _enemyCharacter1;
	/// <summary>
	/// The _enemy character2.
	/// </summary>
	private Character _enemyCharacter2;
	/// <summary>
	/// The _ally character1.
	/// </summary>
	private Character _allyCharacter1;
	/// <summary>
	/// Single-slot enemy point at _slotPosition1, rebuilt before every test so that a test can
	/// damage it, disable it or fill its slot freely.
	/// </summary>
	private TacticalPoint _basicTacticalPoint;

	/// <summary>
	/// Slot offsets shared by the fixture: single-slot points use only the first, and the kind
	/// tests build their two slots from both in this order.
	/// </summary>
	static readonly Vector3 _slotPosition1 = new Vector3(-1.0f, 0.0f, 0.0f);
	static readonly Vector3 _slotPosition2 = new Vector3(0.0f, 0.0f, 1.0f);

	[SetUpAttribute]
	public override void SetupTest() {
		base.SetupTest();
		_enemyCharacter1 = TestHelper.CreateEnemyCharacter("kalle", 15, 10, 10, 10);
		_enemyCharacter2 = TestHelper.CreateEnemyCharacter("olle", 15, 10, 10, 10);
		_allyCharacter1  = TestHelper.CreateAllyCharacter("mulle", 30, 15, 15, 10);
		TacticalPointContext context;
		// The context produced here is discarded; only the point itself is kept for the tests.
		_basicTacticalPoint = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] {_slotPosition1},
													side: ESide.Enemy);
	}

	[TestAttribute]
	public void IsSlotAvaialableForSideTest() {
		// An Enemy-side point offers its slot to the enemies only, an Ally-side point to the ally
		// only, and a Neutral point to all three; passing null for notAvailable skips the
		// rejection loop.
		CheckIsSlotIsAvaialableForSide(
							side: ESide.Enemy,
							available: new Character[] { _enemyCharacter1, _enemyCharacter2 },
							notAvailable: new Character[] { _allyCharacter1 });

		CheckIsSlotIsAvaialableForSide(
							side: ESide.Ally,
							available: new Character[] { _allyCharacter1 },
							notAvailable: new Character[] { _enemyCharacter1, _enemyCharacter2 });

		CheckIsSlotIsAvaialableForSide(
							side: ESide.Neutral,
							available: new Character[] { _allyCharacter1,
														 _enemyCharacter1,
														 _enemyCharacter2 },
							notAvailable: null);
	}

	[TestAttribute]
	public void FindSlotByIdTest() {
		// Mask 3 matches both slot kinds; IsSlotAvaialableByKindTest shows that bit 1 selects
		// Primary and bit 2 selects Secondary.
		var slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3);
		Assert.IsNotNull(slot);
		// SlotId round-trips: looking up the id of a found slot yields that same slot instance.
		Assert.AreEqual(slot, _basicTacticalPoint.FindSlotById(slot.SlotId));
	}

	[TestAttribute]
	public void FindAvailableAndNotSlotTest() {
		var slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3);
		Assert.IsNotNull(slot);
		slot.Attach(_enemyCharacter1);
		// The point has one slot, so once the first enemy is attached the search has nothing left
		// to offer the second enemy.
		Assert.IsTrue(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3) == null);
		// The occupied flag lets the search return a slot that is already occupied. Without it
		// the same call returns null, as the asserts on either side of this line show.
		Assert.AreEqual(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3, occupied:true), slot);
		Assert.IsTrue(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3) == null);
	}

	[TestAttribute]
	public void IsSlotAvaialableByKindTest() {
		// The search returns the first slot, in slot order, whose kind is in the mask. For
		// example, kinds {Primary, Secondary} with mask 3 give index 0, and with mask 2 give index
		// 1. Kinds {Primary, Primary} with mask 2 give no slot, kinds {Secondary, Secondary} with
		// mask 1 give no slot, and kinds {Secondary, Primary} with mask 1 give index 1.
		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Primary, 
																	 ETacticalPointSlotKind.Secondary 
													}, _enemyCharacter1, 3, 0);

		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Secondary, 
																	 ETacticalPointSlotKind.Primary 
													}, _enemyCharacter1, 3, 0);

		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Primary, 
																	 ETacticalPointSlotKind.Primary 
													}, _enemyCharacter1, 2, -1);

		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Primary, 
																	 ETacticalPointSlotKind.Secondary 
													}, _enemyCharacter1, 2, 1);

		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Secondary,
																	 ETacticalPointSlotKind.Secondary 
													}, _enemyCharacter1, 1, -1);

		CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																	 ETacticalPointSlotKind.Secondary, 
																	 ETacticalPointSlotKind.Primary 
													}, _enemyCharacter1, 1, 1);


		// The returned point is reused here: filling slot 0 makes the next search skip to slot 1,
		// and once both slots are attached a third enemy gets null.
		var tp = CheckIsSlotIsAvaialableForSide(new ETacticalPointSlotKind[] { 
																			 ETacticalPointSlotKind.Primary, 
																			 ETacticalPointSlotKind.Secondary 
																			 }, _enemyCharacter1, 3, 0);

		var slot1=tp.FindSlotForCharacter(_enemyCharacter1, 3);
		Assert.IsTrue (slot1.Attach(_enemyCharacter1));

		var slot2=tp.FindSlotForCharacter(_enemyCharacter2, 3);

		Assert.AreNotEqual(slot1, slot2);
		// The second character lands in the slot at index 1, which is the only slot still free.
		Assert.AreEqual(tp.GetSlot(1), slot2);

		Assert.IsTrue (slot2.Attach(_enemyCharacter2));
		var char3 = TestHelper.CreateEnemyCharacter("borman", 15, 10, 10, 10);
		Assert.IsTrue(tp.FindSlotForCharacter(char3, 3) == null);
	}



	/// <summary>
	/// Builds a two-slot enemy point with the given kinds, runs one search for the character with
	/// kindMask, and returns the point so that the caller can go on using it. A negative
	/// foundSlotIndex means no slot is expected; any other value is checked against GetSlot, so
	/// slot indexes follow the order of slotsKind.
	/// </summary>
	static TacticalPoint CheckIsSlotIsAvaialableForSide(ETacticalPointSlotKind[] slotsKind, Character character, int kindMask, int foundSlotIndex) 
	{
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { _slotPosition1, _slotPosition2 },
													side: ESide.Enemy,
													slotsKind: slotsKind);
		var slot = tp.FindSlotForCharacter(character, kindMask);
		Assert.IsTrue(foundSlotIndex < 0 ? slot == null : slot == tp.GetSlot(foundSlotIndex));
		return tp;
	}

	/// <summary>
	/// Overload that varies only the side of a single-slot point and checks each listed character
	/// with mask 3; either array may be null to skip its checks.
	/// </summary>
	static void CheckIsSlotIsAvaialableForSide(ESide side, Character[] available, Character[] notAvailable ) {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { _slotPosition1 },
													side: side);
		if (available != null) {
			for (int i = 0, length = available.Length; i < length; ++i) {
				Assert.IsNotNull(tp.FindSlotForCharacter(available[i], 
														kindMask: 3));
			}
		}
		if (notAvailable != null) {
			for (int i = 0, length = notAvailable.Length; i < length; ++i) {
				Assert.IsNull(tp.FindSlotForCharacter(notAvailable[i], 
													kindMask: 3));
			}
		}
	}

	[TestAttribute]
	public void IsSlotAvaialableWhenNotActiveTest() {
		// Damage larger than the remaining Hp deactivates the point, so it offers no slot at all.
		_basicTacticalPoint.AcceptDamage(_basicTacticalPoint.Hp+0.1f, false);
		Assert.IsNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 
															   kindMask: 3));
		// Even a negative amount of damage is enough, as the next assert shows, to make the point
		// offer its slot again.
		_basicTacticalPoint.AcceptDamage(-1.0f, false);
		Assert.IsNotNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 
																  kindMask: 3));
	}

	[TestAttribute]
	public void IsSlotAvaialbeOrNotTest() {
		TacticalPointSlot slot;

		Assert.IsNotNull((slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3)));
		// Once the slot is reserved, the reserver can still find it but any other character
		// cannot, until FreeReserved releases it.
		Assert.IsTrue(slot.Reserve(_enemyCharacter1));
		Assert.IsNotNull((slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3)));
		Assert.IsNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3));
		slot.FreeReserved(_enemyCharacter1);

		TacticalPointSlot slot2;
		Assert.IsNotNull((slot2 = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3)));
		// After the reservation is freed, the same slot instance goes to the other character.
		Assert.AreEqual(slot, slot2);

		_enemyCharacter2.Position = _slotPosition1;

		slot2.Attach(_enemyCharacter2);
		// Unlike a reservation, an attachment hides the slot even from the character that holds
		// it.
		Assert.IsNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3));
		Assert.IsNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3));

		slot2.Detach(_enemyCharacter2);
		// Detaching makes the slot available to both characters again.
		Assert.IsNotNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter2, 3));
		Assert.IsNotNull(_basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 3));
	}

	[TestAttribute]
	public void NeutralSideAttachOrReserveTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { _slotPosition1 },
													side: ESide.Neutral);
		Assert.AreEqual(tp.Side, ESide.Neutral);
		// A TacticalPointId of -1 means the character is attached to no point; the casts to float
		// match both sides of AreEqual to the same type.
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
		TacticalPointSlot slot;
		Assert.IsNotNull((slot = tp.FindSlotForCharacter(_enemyCharacter1, 3)));
		// Reserving changes neither the character's point id nor the point's side; only Attach
		// sets the id and hands the neutral point the attached character's side.
		Assert.IsTrue(slot.Reserve(_enemyCharacter1));
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
		Assert.AreEqual(tp.Side, ESide.Neutral);
		Assert.IsTrue(slot.Attach(_enemyCharacter1));
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, (float)tp.Id);
		Assert.AreEqual(tp.Side, ESide.Enemy);
		Assert.AreEqual(tp.Side, _enemyCharacter1.Side);
	}

	[TestAttribute]
	public void MultipleSlotsTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { Vector3.forward, Vector3.right},
													side: ESide.Enemy);
		var char3 = TestHelper.CreateEnemyCharacter("bombar", 15, 10, 10, 10);
		
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
		Assert.AreEqual((float)_enemyCharacter2.TacticalPointId, -1.0f);
		Assert.AreEqual((float)char3.TacticalPointId, -1.0f);

		TacticalPointSlot slot;
		Assert.IsNotNull((slot = tp.FindSlotForCharacter(_enemyCharacter1, 3)));
		Assert.IsTrue(slot.Reserve(_enemyCharacter1));
		TacticalPointSlot slot2;
		Assert.IsNotNull((slot2 = tp.FindSlotForCharacter(_enemyCharacter2, 3)));
		Assert.IsTrue(slot2.Reserve(_enemyCharacter2));
		Assert.IsNull(tp.FindSlotForCharacter(char3, 3));

		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
		Assert.AreEqual((float)_enemyCharacter2.TacticalPointId, -1.0f);
		Assert.AreEqual((float)char3.TacticalPointId, -1.0f);

		// Freeing the second reservation lets char3 take that slot by attaching, and after that
		// the second enemy is shut out again.
		slot2.FreeReserved(_enemyCharacter2);
		Assert.IsNotNull((slot2 = tp.FindSlotForCharacter(char3, 3)));
		Assert.IsTrue(slot2.Attach(char3));
		Assert.AreEqual((float)char3.TacticalPointId, (float)tp.Id);

		Assert.IsNull (tp.FindSlotForCharacter(_enemyCharacter2, 3));
	}

	[TestAttribute]
	public void SlotAutoDetachTest() {
		TacticalPointSlot slot;
		Assert.IsNotNull((slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 
																  kindMask: 3)));

		// The character is placed on the slot's position before it is attached.
		_enemyCharacter1.Position = slot.Position;

		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
		slot.Attach(_enemyCharacter1);
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, (float)_basicTacticalPoint.Id);
		Assert.IsTrue(slot.IsAttached(_enemyCharacter1));

		// disable tactical point while attached
		_basicTacticalPoint.Enabled = false;
		// Disabling the point detaches the character and resets its point id to -1.
		Assert.IsNotTrue(slot.IsAttached(_enemyCharacter1));
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);

		_basicTacticalPoint.Enabled = true;
		// Re-enabling the point does not restore the attachment, so the character has to be
		// attached again.
		slot.Attach(_enemyCharacter1);
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, (float)_basicTacticalPoint.Id);

		// accept fatal damage
		_basicTacticalPoint.AcceptDamage(_basicTacticalPoint.Hp+0.1f, false);
		// Fatal damage likewise detaches the character and clears its point id.
		Assert.IsNotTrue(slot.IsAttached(_enemyCharacter1));
		Assert.AreEqual((float)_enemyCharacter1.TacticalPointId, -1.0f);
	}

	[TestAttribute]
	public void SlotCharacterAttachPoseTest() {
		// stand, sit, lie 
		CheckCharacterInSlotPose(_basicTacticalPoint, _enemyCharacter1, 
											slotPose: ETacticalPointSlotPose.Stand,
											checkPose: ETacticalPointSlotPose.Stand, 
											stateToCheck: BaseState.Factory.Stand);
		CheckCharacterInSlotPose(_basicTacticalPoint, _enemyCharacter1, 
											slotPose: ETacticalPointSlotPose.Sit,
											checkPose: ETacticalPointSlotPose.Sit,
											stateToCheck: BaseState.Factory.Sit);
		// sit for pose lie
		CheckCharacterInSlotPose(_basicTacticalPoint, _enemyCharacter1, 
											slotPose: ETacticalPointSlotPose.Lie,
											checkPose: ETacticalPointSlotPose.Sit,
											stateToCheck: BaseState.Factory.Sit);
	}

	/// <summary>
	/// Finds a slot, sets its pose and attaches the character, then checks both the character's
	/// pose and its primary state. The helper detaches the character at the end, which lets the
	/// caller reuse the same character and point for the next pose; the pose stays in place after
	/// detaching. A Lie slot yields Sit in the third call above.
	/// </summary>
	static void CheckCharacterInSlotPose(TacticalPoint point, Character character, ETacticalPointSlotPose slotPose, 
										ETacticalPointSlotPose checkPose, BaseState stateToCheck) {
		TacticalPointSlot slot;
		Assert.IsNotNull((slot = point.FindSlotForCharacter(character, kindMask: 3)));
		slot.Pose = slotPose;
		Assert.IsTrue(slot.Attach(character));
		Assert.AreEqual(character.Pose, checkPose);
		Assert.AreEqual(character.PrimaryState, stateToCheck);
		Assert.IsTrue(slot.Detach(character));
		Assert.AreEqual(character.Pose, checkPose);
	}

	/// <summary>
	/// Runs one one-second update, then checks that the slot attachment and the character's point
	/// id agree with the expected detach outcome.
	/// </summary>
	static void CheckSlotDetachUpdate(TacticalPoint point, TacticalPointSlot slot, Character character, bool isDetached) {
		point.Update(1.0f);
		var attached = slot.IsAttached(character);
		Assert.IsTrue(isDetached ? !attached : attached);
		Assert.IsTrue(isDetached ? character.TacticalPointId == -1 : character.TacticalPointId == point.Id);

	}

	[TestAttribute]
	public void IsSlotActiveTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { Vector3.forward, Vector3.right},
													side: ESide.Enemy);
		// The two-slot point is checked while enabled, disabled, re-enabled, destroyed by damage
		// and restored by negative damage.
		CheckIfSlotActive(tp, _enemyCharacter1, isActive: true);
		tp.Enabled = false;
		CheckIfSlotActive(tp, _enemyCharacter1, isActive: false);
		tp.Enabled = true;
		CheckIfSlotActive(tp, _enemyCharacter1, isActive: true);
		tp.AcceptDamage(_basicTacticalPoint.Hp+0.1f, false);
		CheckIfSlotActive(tp, _enemyCharacter1, isActive: false);
		tp.AcceptDamage(-1.0f, false);
		CheckIfSlotActive(tp, _enemyCharacter1, isActive: true);
	}


	/// <summary>
	/// On every slot, the activity and availability flags must all match isActive, and so must the
	/// results of Reserve and then Attach for the same character. When the point is inactive, both
	/// Reserve and Attach are expected to return false.
	/// </summary>
	static void CheckIfSlotActive(TacticalPoint tp, Character attachable, bool isActive) {
		for (int i = 0, numOfSlots = tp.SlotsCount; i < numOfSlots; ++i) {
			var slot = tp.GetSlot(i);
			Assert.AreEqual(slot.IsActive, isActive);
			Assert.AreEqual(slot.IsAvailable, isActive);
			Assert.AreEqual(slot.IsAvailableFor(attachable), isActive);
			Assert.AreEqual(slot.Reserve(attachable), isActive);
			Assert.AreEqual(slot.Attach(attachable), isActive);
		}
	}



	[TestAttribute]
	public void IsSlotUpdatedTest() {
		// Set to true by the callback below; the test clears it before each phase in which no
		// update is expected, so a true value left over from an earlier phase cannot hide a
		// missing update.
		bool slotWasUpdated=false;
		TacticalPointSlot slot;
		Assert.IsNotNull((slot = _basicTacticalPoint.FindSlotForCharacter(_enemyCharacter1, 
																  kindMask: 3)));
		// The callback only records that it ran; the slot passed to it is ignored.
		slot.OnSlotUpdateCallback = new TacticalPointSlot.OnSlotUpdate((TacticalPointSlot updatedSlot) => { slotWasUpdated=true; });

		// Updating the point fires the slot callback only while the point is enabled and alive.
		CheckSlotUpdate(_basicTacticalPoint, true, ref slotWasUpdated);
		slotWasUpdated=false;
		_basicTacticalPoint.Enabled = false;
		CheckSlotUpdate(_basicTacticalPoint, false, ref slotWasUpdated);
		_basicTacticalPoint.Enabled = true;
		CheckSlotUpdate(_basicTacticalPoint, true, ref slotWasUpdated);
		_basicTacticalPoint.AcceptDamage(_basicTacticalPoint.Hp+0.1f, false);
		slotWasUpdated=false;
		CheckSlotUpdate(_basicTacticalPoint, false, ref slotWasUpdated);
		_basicTacticalPoint.AcceptDamage(-1.0f, false);
		CheckSlotUpdate(_basicTacticalPoint, true, ref slotWasUpdated);
	}

	/// <summary>
	/// Reads the flag through ref after one update; because the lambda captured the same local, a
	/// change made during Update is visible here.
	/// </summary>
	public static void CheckSlotUpdate(TacticalPoint point, bool isUpdated, ref bool slotWasUpdated) {
		point.Update(1.0f);
		Assert.IsTrue(isUpdated ? slotWasUpdated : !slotWasUpdated);
	}

	[TestAttribute]
	public void IsAttachedOrReservedToSlotTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { Vector3.forward, Vector3.right},
													side: ESide.Enemy);
		// IsReservedFor and IsAttached return the matching slot or null, and are compared by
		// reference through the object casts.
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter1, attached: null, reservedFor: null);
		var slot1 = tp.FindSlotForCharacter(_enemyCharacter1);
		slot1.Reserve(_enemyCharacter1);
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter1, attached: null, reservedFor: slot1);
		slot1.Attach(_enemyCharacter1);
		// Attaching the reserved character clears its reservation: it now reports an attached slot
		// and no reserved slot.
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter1, attached: slot1, reservedFor: null);

		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter2, attached: null, reservedFor: null);
		var slot2 = tp.FindSlotForCharacter(_enemyCharacter2);
		slot2.Reserve(_enemyCharacter2);
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter2, attached: null, reservedFor: slot2);
		// The second character's reservation leaves the first character's attachment untouched.
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter1, attached: slot1, reservedFor: null);
		slot1.Detach(_enemyCharacter1);
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter1, attached: null, reservedFor: null);

		slot2.FreeReserved(_enemyCharacter2);
		CheckIsAttachedOrReservedToSlot(tp, _enemyCharacter2, attached: null, reservedFor: null);
	}

	static void CheckIsAttachedOrReservedToSlot(TacticalPoint tp, Character ch, TacticalPointSlot attached, TacticalPointSlot reservedFor) {
		Assert.IsTrue((object)tp.IsReservedFor(ch) == (object)reservedFor);
		Assert.IsTrue((object)tp.IsAttached(ch) == (object)attached);
		// The character's point id reflects attachment only and ignores reservations.
		Assert.IsTrue(tp.IsAttached(ch) != null ? ch.TacticalPointId == tp.Id : ch.TacticalPointId == -1);
	}

	[TestAttribute]
	public void FindReserverOrAttachedToSlotTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: new Vector3[] { Vector3.forward, Vector3.right},
													side: ESide.Enemy);
		// With nothing attached or reserved, both lists must be null, because CheckArrays with a
		// null expected array requires the actual result to be null as well.
		CheckAttacheAndReservedToSlot(tp, attached: null, reservers: null);
		var slot1 = tp.FindSlotForCharacter(_enemyCharacter1);
		slot1.Reserve(_enemyCharacter1);
		CheckAttacheAndReservedToSlot(tp, attached: null, reservers: new Character[]{_enemyCharacter1});
		var slot2 = tp.FindSlotForCharacter(_enemyCharacter2);
		slot2.Reserve(_enemyCharacter2);
		CheckAttacheAndReservedToSlot(tp, attached: null, reservers: new Character[]{_enemyCharacter1, _enemyCharacter2});

		// Attaching moves a character from the reservers list to the attached list.
		slot1.Attach(_enemyCharacter1);
		CheckAttacheAndReservedToSlot(tp, attached: new Character[]{_enemyCharacter1}, reservers: new Character[]{_enemyCharacter2});
		slot2.Attach(_enemyCharacter2);
		CheckAttacheAndReservedToSlot(tp, attached: new Character[]{_enemyCharacter1, _enemyCharacter2}, reservers: null);

		slot1.Detach(_enemyCharacter1);
		CheckAttacheAndReservedToSlot(tp, attached: new Character[]{_enemyCharacter2}, reservers: null);
		slot2.Detach(_enemyCharacter2);
		CheckAttacheAndReservedToSlot(tp, attached: null, reservers: null);
	}

	static void CheckAttacheAndReservedToSlot(TacticalPoint tp, Character[] attached, Character[] reservers) {
		var list = tp.FindAllAttached();
		CheckArrays(attached, list);
		list = tp.FindAllReservers();
		CheckArrays(reservers, list);
	}

	/// <summary>
	/// Compares the arrays without regard to order: they must have the same length, and every
	/// element of the first must occur in the second. Each distinct match is counted once; for
	/// example, {A, B} against {B, A} records A and B for a count of 2, which passes, while {A, B}
	/// against {A, C} records only A and fails the count check.
	/// </summary>
	static void CheckArrays(IAttachable[] first, IAttachable[] second) {
		// If either array is null, both must be null.
		if (first == null || second == null) {
			Assert.IsTrue(first == second);
			return;
		}
		Assert.AreEqual((float)first.Length, (float)second.Length);
		var used = new System.Collections.Generic.List<IAttachable>();
		for (int i = 0, numOfChar1 = first.Length; i < numOfChar1; ++i) {
			for (int j = 0, numOfChar2 = second.Length; j < numOfChar2; ++j) {
				var ch = second[j];
				if (first[i] == ch && !used.Contains(ch)) {
					used.Add(ch);
				}
			}
		}
		Assert.AreEqual((float)used.Count, (float)first.Length);
	}


}

/// <summary>
/// Tactical point manager test.
/// </summary>
[TestFixtureAttribute]
public class TacticalPointManagerTest : BaseTest {

	private const float Delta = 0.0001F;

	[SetUpAttribute]
	public override void SetupTest() {
		base.SetupTest();
		Train.userTrain = null;
	}

	[TestAttribute]
	public void IsAttachedToTacticalPointOfKindTest() {
		TacticalPointContext context;
		var tp1 = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: null,
													side: ESide.Enemy);
		var tp2 = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: null,
													side: ESide.Enemy);
		// The count check right after these adds requires the manager to hold no other points at
		// this stage.
		Singleton<TacticalPointManager>.instance.Add(tp1);
		Singleton<TacticalPointManager>.instance.Add(tp2);
		Assert.AreEqual((float)Singleton<TacticalPointManager>.instance.Entities().Count, 2.0f);

		var character = TestHelper.CreateEnemyCharacter("yoggy", 15, 10, 10, 10);
		// A character attached to no point matches no kind.
		Assert.IsTrue(Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(character, ETacticalPointKind.None) == null);
		tp2.Kind = ETacticalPointKind.Shelter;
		// The point was built with null positions, and this call relies on the search still
		// yielding a slot that the character can attach to.
		Assert.IsTrue (tp2.FindSlotForCharacter(character).Attach(character));
		// Once the character is attached to the Shelter point, a None query still finds nothing. A
		// Shelter query finds tp2, and so does the combined mask, so kinds are tested as bit
		// flags.
		Assert.IsTrue(Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(character, ETacticalPointKind.None) == null);
		Assert.AreEqual(Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(character, ETacticalPointKind.Shelter), tp2);
		Assert.AreEqual(Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(character, ETacticalPointKind.None | ETacticalPointKind.Shelter), tp2);
	}


	[TestAttribute]
	public void IsValidTest() {
		TacticalPointContext context;
		var tp = TestHelper.CreateDefaultTacticalPoint(
													out context, 
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: null,
													side: ESide.Enemy);
		var contextSecond = TestHelper.GetDefaultTacticalPointContext(
													maxHp: 100.0f, 
													damageOnDestroy: 50.0f, 
													chanceToFortify: 0.5f, 
													distance: 0.0f, 
													strafeLeft: 1.0f, 
													strafeRight: 1.0f, 
													backward: 0.0f, 
													positions: null,
													side: ESide.Enemy);
		// The second point differs only in having its death state enabled, and it is built through
		// the factory straight from this context.
		contextSecond.deathStateEnabled = true;
		var tp2 = TacticalPoint.Factory.Instance.CreateModel(contextSecond);

		Singleton<TacticalPointManager>.instance.Add(tp);
		Singleton<TacticalPointManager>.instance.Add(tp2);
		Assert.AreEqual((float)Singleton<TacticalPointManager>.instance.Entities().Count, 2.0f);

		// After fatal damage and two manager updates, the first point is gone from the manager:
		// the count drops to 1 and GetById returns null.
		tp.AcceptDamage(tp.Hp + 0.1f, false);
		Singleton<TacticalPointManager>.instance.Update(0.1f, true);
		Singleton<TacticalPointManager>.instance.Update(0.1f, true);
		Assert.AreEqual((float)Singleton<TacticalPointManager>.instance.Entities().Count, 1.0f);
		Assert.IsTrue(Singleton<TacticalPointManager>.instance.GetById(tp.Id) == null);

		// The same sequence keeps the death-state point registered and retrievable by its id.
		tp2.AcceptDamage(tp2.Hp + 0.1f, false);
		Singleton<TacticalPointManager>.instance.Update(0.1f, true);
		Singleton<TacticalPointManager>.instance.Update(0.1f, true);
		Assert.AreEqual((float)Singleton<TacticalPointManager>.instance.Entities().Count, 1.0f);
		Assert.AreEqual(Singleton<TacticalPointManager>.instance.GetById(tp2.Id), tp2);
	}
}
