/*
 * Runs an enemy's duties at a turret. The enemy must not be allowed to enter the train, must not
 * be a rider, must be off the train and must be assigned to a Turret tactical point. A cannoneer
 * aims at the best target on the user train while the turret can aim. Otherwise the role flags
 * choose, in order: rotating for a hard worker, shooting for a cannoneer, then reloading for a
 * hard worker.
 */
using UnityEngine;

namespace GOAP {
    public class EnemyTurretSupportPrecondition : BasePrecondition<EnemyTurretSupportPrecondition> {
        private Character _character;

        public static EnemyTurretSupportPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            precondition.Kind = EPreconditionKind.EnemyTurretSupport;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.EnableTrainEntering || _character.IsRider || _character.IsConnectedToTrain) {
                    return null;
                }
                var id = _character.TacticalPointId;
                if (id != -1) {
                    var turretPoint = Singleton<TacticalPointManager>.instance.GetById(id);
                    var turret = _character.Turret;
                    if (turretPoint != null && turretPoint.Kind == ETacticalPointKind.Turret && turret != null) {
                        var role = turret.GetCharacterRole(_character);
                        // Roles are bit flags, so one character can be both cannoneer and hard
                        // worker and is checked for each duty.
                        if ((role & ETurretCharacterRole.Cannoneer) == ETurretCharacterRole.Cannoneer 
                            && turret.IsAbleToAim()) {
                            Cell targetCell;
                            Vector3 localPos;

                            // If no target is found, the cannoneer gets no action this time even
                            // when rotating, shooting or reloading were possible, because the else
                            // branch is not entered.
                            if (TurretHelper.FindTheBestTargetInTheTrain(turret, Train.userTrain, out localPos, out targetCell)){
                                return Planner.EnemyAimTurretAction(_character, targetCell);
                            }
                        }
                        else {
                            if ((role & ETurretCharacterRole.HardWorker) == ETurretCharacterRole.HardWorker && turret.DoesNeedToRotate()) {
                                return Planner.RotateTurretAction(_character);
                            }
                            if ((role & ETurretCharacterRole.Cannoneer) == ETurretCharacterRole.Cannoneer && turret.DoesNeedToShoot()) {
                                return Planner.ShootTurretAction(_character);
                            }
                            if ((role & ETurretCharacterRole.HardWorker) == ETurretCharacterRole.HardWorker && turret.IsAbleToReload()) {
                                return Planner.ReloadTurretAction(_character, turret.Weapon);
                            }
                        }
                    }
                }
                return null;
            }
        }
    }
}
