/*
 * Drives the cockpit gauges each frame from the user train. Needle angles come from speed, engine
 * power, firebox coal and tender coal, and steam emission on a gauge object follows speed. Start
 * finds the needles and the steam gauge by object name. Update reads them with no null checks, so
 * those objects need to be in the scene whenever Train.userTrain is set. Every fifth frame the
 * speed and pressure needles get a random jitter, which grows once speed passes 30% of maximum.
 */
using UnityEngine;

namespace GameUI
{
    public class Slider : MonoBehaviour
    {
        public Transform SpeedArrow;
        public Transform PressureArrow;
        public Transform PressureArrowWrapper;
        public Transform SteamInner;
        public GameObject GaugeSteam;

        private Transform geoArrowCoalFirebox;
        private Transform geoArrowCoalTotal;

        private Vector3 targetPos;
        private float elapsedTime = 0f;

        private int _arrowVibrationCounter;

        private void Start()
        {
            geoArrowCoalFirebox = SetTransform("gui:GeoArrowCoalFirebox");
            geoArrowCoalTotal = SetTransform("gui:GeoArrowCoalTotal");
            SpeedArrow = SetTransform("gui:GeoArrowSpeed");
            PressureArrow = SetTransform("gui:GeoArrowPower");
            GaugeSteam = GameObject.Find("SteamGauge");
        }

        private Transform SetTransform(string objectName)
        {
            var tmpGameObject = GameObject.Find(objectName);
            return tmpGameObject != null ? tmpGameObject.transform : null;
        }

        private void Update()
        {
            var train = Train.userTrain;
            if (train == null)
            {
                return;
            }

            var speed = train.Speed/train.Movement.MaxSpeed;
            // Only the part of relative speed above 0.3 drives the jitter. For example, 0.8 of max
            // speed gives 0.5, so the amplitude is 5 degrees; anything under 0.3 gives 0 and the
            // needles stay still.
            speed = (speed < 0.3f) ? 0f : (speed - 0.3f);

            var locomotivePower = train.Locomotive.Engine.Power / train.Locomotive.Engine.MaxPower;
            // Steam level for the gauge emitter is Speed scaled by 90 / (30 * 60); values above
            // 0.5 switch the emitter on.
            var steam2 = Train.userTrain.Speed/30 * 90/60;

            // The speed needle spans -135 degrees at zero to +135 degrees at max speed.
            SpeedArrow.localEulerAngles = new Vector3(0, 0, train.Speed / train.Movement.MaxSpeed * 270 - 135);
            // Same 270-degree sweep as the speed needle: zero power sits at -135 degrees and
            // MaxPower at +135.
            PressureArrow.localEulerAngles = new Vector3(0, 0, locomotivePower * 270 - 135);

            // Both needles are reset to their exact angles earlier in every frame, so the jitter
            // never builds up; it shows on one frame in five.
            _arrowVibrationCounter++;
            if (_arrowVibrationCounter == 5)
            {
                _arrowVibrationCounter = 0;
                const float max = 10f;

                var amplitude = max*speed;
                // The pressure needle takes the full offset and the speed needle a third of it, so
                // at amplitude 6 the speed needle moves at most 2 degrees.
                var delta = Random.Range(-amplitude, amplitude);

                var tmp = PressureArrow.localEulerAngles;
                tmp.z += delta;
                PressureArrow.localEulerAngles = tmp;

                tmp = SpeedArrow.localEulerAngles;
                tmp.z += delta/3;
                SpeedArrow.localEulerAngles = tmp;
            }

            // The firebox needle shows furnace coal against its maximum, using the same -135 to
            // +135 mapping.
            var power = train.Locomotive.Engine.CoalMassInFurnace / train.Locomotive.Engine.CoalMassInFurnaceMax;
            geoArrowCoalFirebox.localEulerAngles = new Vector3(0, 0, power * 270 - 135);

            var fire = train.CoalMass / train.Tender.CoalMaxMass;
            geoArrowCoalTotal.localEulerAngles = new Vector3(0, 0, fire * 270 - 135);

            if (elapsedTime < 1f)
            {
                elapsedTime += Time.deltaTime;
            }
            else
            {
                elapsedTime = 0f;
            }


            // Emission falls off as steam2 drops toward 0.5. At 1.0, max is 60 and min is 40; at
            // 0.5, they are 10 and 5. Below that, both are forced to 0. The string lookup finds
            // the EllipsoidParticleEmitter component, and its ParticleEmitter is the one that gets
            // changed.
            if (steam2 > 0.5f)
            {
                GaugeSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxEmission = 60 - (1 - steam2) * 100;
                GaugeSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().minEmission = 40 - (1 - steam2) * 70;
            }
            else
            {
                GaugeSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().maxEmission = 0;
                GaugeSteam.GetComponent("EllipsoidParticleEmitter").GetComponent<ParticleEmitter>().minEmission = 0;
            }
        }

        /// <summary>
        /// Keeps x and z of targetPos and takes only the vertical coordinate of the touch.
        /// </summary>
        private void OnTouchStay(Vector3 point)
        {
            targetPos = new Vector3(targetPos.x, point.y, targetPos.z);
        }
    }
}
