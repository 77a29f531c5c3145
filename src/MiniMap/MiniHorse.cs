/*
 * A minimap marker for a horse. It sits left of the mini train by the horse's distance to the
 * locomotive, and grows from zero scale toward a size that depends on which side of the train the
 * horse is on.
 */
using UnityEngine;

namespace MiniMap
{
    public class MiniHorse : Part
    {
        public Transport horse;

        private float _scale;
        private float _targetScale = 1.0f;
        private bool _cachedIsOnRightSideToTrain = true;

        public MiniHorse(MinimapPartContext inContext, Transform inParent, Transport inHorse)
            : base(inContext, inParent)
        {
            horse = inHorse;
            // Starting at zero scale makes the marker grow in through the Lerp in Update.
            body.localScale = Vector3.zero;
            SetSide(horse.IsOnRightSideToTrain);
        }

        private void SetSide(bool inIsOnRightSideToTrain)
        {
            _cachedIsOnRightSideToTrain = inIsOnRightSideToTrain;
            if (_cachedIsOnRightSideToTrain)
            {
                _targetScale = 1f;
            }
            else
            {
                // Horses on the far side of the train are drawn smaller (0.8) and, in Update, 0.4
                // units higher.
                _targetScale = 0.8f;
            }
        }

        public override bool Update()
        {
            if (Train.userTrain == null)
            {
                return false;
            }

            if (horse.IsOnRightSideToTrain != _cachedIsOnRightSideToTrain)
            {
                SetSide(horse.IsOnRightSideToTrain);
            }

            float yOffset = (horse.IsOnRightSideToTrain) ? 0 : 0.4f;
 
            // Example: a horse 3 m from the locomotive with MovementScale 5 sits 15 units left of
            // miniTrain.
            body.position = new Vector3(
                -horse.DistanceToLocomotive * _minimap.MovementScale + _minimap.miniTrain.position.x,
                _minimap.clipPanel.position.y + yOffset,
                body.position.z);

            if (_targetScale != _scale)
            {
                // A Lerp by deltaTime only closes part of the gap each frame, so _scale approaches
                // the target gradually and rarely equals it exactly.
                _scale = Mathf.Lerp(_scale, _targetScale, Time.deltaTime);
                body.localScale = Vector3.one*_scale;
            }

            // The part reports itself for removal once the horse's state machine is in RunAway.
            return horse.fsm.GetStateId() == Transport.EState.RunAway;
        }
    }
}
