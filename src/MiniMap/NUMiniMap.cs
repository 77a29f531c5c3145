/*
 * A scrolling minimap of the player train's route. Each frame it walks railroad segments ahead of
 * the locomotive and spawns rails, junctions and signs, placing each one at distance ×
 * MovementScale to the right of miniTrain. Every Part adds itself to parts through
 * UIManager.instance.MiniMap; its Update scrolls it left, and it is destroyed once it reports it
 * is done. A junction's branch is predicted separately and turned into the main path if the switch
 * sends the train that way.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MiniMap
{
    /// <summary>
    /// Maps a part type, plus a key, to the prefab that is spawned for it. Restriction signs use
    /// the speed limit as the key; other types use -1.
    /// </summary>
    [System.Serializable]
    public class MinimapPartContext
    {
        public EMinimapPart type;
        public GameObject prefab;
        /// <summary>
        /// The default -1 matches GetContext's default key, so entries without a key are found when
        /// no key is passed.
        /// </summary>
        public int key = -1;
    }

    public class NUMiniMap : NUBaseObject
    {
        [HideInInspector]
        public List<Part> parts = new List<Part>();

        public MinimapPartContext[] contexts;
        [HideInInspector]
        public float yOffset;
        private float _totalYOffset;
        public CanvasGroup canvasdGroup;
        public Transform miniTrain;
        public Transform spawnMarker;
        public Transform alphaMarker;
        public Transform destroyMarker;
        public Transform signDestroyMarker;
        public Transform lens;
        public Transform clipPanel;
        public Transform restrictionFreezePoint;
        /// <summary>
        /// The rightmost rail piece; the next rail attaches at its right end.
        /// </summary>
        private MiniRail _lastMiniRail;
        private float _minPredictionDistance;
        /// <summary>
        /// Metres from the locomotive to the start of _predictedSegment. It shrinks as the train
        /// moves and grows as segments are walked.
        /// </summary>
        private float _predictedDistance;
        private RailroadSegment _predictedSegment;
        /// <summary>
        /// The same distance, measured for the untaken branch of the nearest junction.
        /// </summary>
        private float _otherPredictedDistance;
        private RailroadSegment _otherPredictedSegment;
        private float _prevMovementScale = 0;
        public float MovementScale = 5;
        /// <summary>
        /// Junctions that are spawned but not yet passed, in track order; index 0 is the one the
        /// train reaches next.
        /// </summary>
        private readonly List<MiniJunctionRail> _miniSwithes = new List<MiniJunctionRail>();

        public static NUMiniMap Create()
        {
            NUMiniMap go = null;
            GameObject prefab = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/MiniMap/NUMiniMap");
            if (prefab != null)
            {
                GameObject asset = Instantiate(prefab);
                asset.transform.SetParent(UIManager.instance.NURoot, false);
                go = asset.GetComponent<NUMiniMap>();
            }
            return go;
        }

        public override void Show(bool state = true)
        {
            // Reset and the prediction range run only when the map is shown, not when it is
            // hidden.
            gameObject.SetActiveOnce(state);

            if (state)
            {
                Reset();
                CalculateMinPrediction();
            }
        }

        public void Reset()
        {
            foreach (Part part in parts)
            {
                part.Destroy();
            }
            // Each Part was already destroyed in the loop above; clearing the list drops the
            // references, and the prediction state restarts from the locomotive's segment.
            parts.Clear();
            _miniSwithes.Clear();
            _totalYOffset = 0;
            _lastMiniRail = null;
            _predictedSegment = null;
            _otherPredictedSegment = null;
            _predictedDistance = 0;
            _otherPredictedDistance = 0;
        }

        public void SetVisible(float value)
        {
            if (canvasdGroup != null)
            {
                canvasdGroup.alpha = value;
            }
        }

        private void CalculateMinPrediction()
        {
            // Converts the on-screen distance from miniTrain to spawnMarker into metres, with 10%
            // extra. Example: 200 units × 1.1 / 5 gives 44 m of track predicted.
            _minPredictionDistance = (miniTrain.position - spawnMarker.position).magnitude*1.1f/MovementScale;
        }

        private void BuildPathTo(float inRight)
        {
            // Caps the number of rails added in one call at 50.
            int safety = 50;
            int iter = 0;
            while (_lastMiniRail == null || _lastMiniRail.body.position.x < inRight)
            {
                iter++;
                if (iter > safety)
                {
                    break;
                }
                if (_lastMiniRail == null)
                {
                    // The first rail starts at destroyMarker, the left edge where parts are
                    // removed.
                    _lastMiniRail = new MiniRail(GetContext(EMinimapPart.Mid), clipPanel, destroyMarker.position);
                }
                else
                {
                    _lastMiniRail = _lastMiniRail.CreateNext(clipPanel);
                }
            }
        }

        private void Update()
        {
            
            if (Train.userTrain == null || Train.userTrain.Locomotive == null)
            {
                return;
            }

            // The value comes from the train config every frame, so the inspector value only
            // matters before the first Update.
            MovementScale = SpecialModifiersTrain.Context.minimapMovementScale;

            if (MathHelper.AreFloatsNotEqual(_prevMovementScale, MovementScale))
            {
                CalculateMinPrediction();  
                _prevMovementScale = MovementScale;
            }

            // Keeps rails laid out all the way to spawnMarker as they scroll away.
            BuildPathTo(spawnMarker.position.x);


            if (_miniSwithes.Count > 0)
            {
                MiniJunctionRail junction = _miniSwithes[0];
                // While the mini train crosses the first pending junction, rel is its progress
                // from the junction's left end to its right end.
                if (miniTrain.position.x > junction.body.position.x)
                {
                    float deltaX = miniTrain.position.x - junction.body.position.x;
                    float mag = (junction.right.position.x - junction.body.position.x);
                    float rel = deltaX/mag;

                    if (junction.PathSwithed())
                    {
                        // If the switch is set, everything shifts so the branch lines up with the
                        // main line. Example: a 20-unit drop at rel 0.5 gives a total of 10; if
                        // the last total was 8, this frame's yOffset is 2. Lerp clamps rel, so the
                        // total stops at 20.
                        float deltaYOffset = Mathf.Lerp(0, (junction.right.position.y - junction.secondRight.position.y), rel);
                        yOffset = deltaYOffset - _totalYOffset;
                        _totalYOffset = deltaYOffset;
                    }

                    // Just past the junction end: if the switch was set, the branch prediction
                    // becomes the main one. Either way, the branch is dropped and the offsets
                    // return to zero.
                    if (rel > 1.01f)
                    {
                        if (junction.PathSwithed())
                        {
                            _predictedSegment = _otherPredictedSegment;
                            _predictedDistance = _otherPredictedDistance;
                        }
                        _otherPredictedSegment = null;

                        _totalYOffset = 0;
                        yOffset = 0;

                        _miniSwithes.RemoveAt(0);
                    }
                }
            }


            // Walking backward keeps indices valid while finished parts are removed.
            for (int j = parts.Count - 1; j >= 0; --j)
            {
                if (parts[j].Update())
                {
                    parts[j].Destroy();
                    parts.RemoveAt(j);
                }
            }

            PredictePath();
        }

        private void PredictePath()
        {
            if (_predictedSegment == null) 
            {
                // With no segment to continue from, prediction restarts at the locomotive's
                // current segment at distance 0.
                _predictedSegment = Landscape.instance.Railroad[Train.userTrain.Locomotive.Data.SegmentId];
            }

            // Metres travelled this frame, taken off both predicted distances.
            float stepM = Train.userTrain.Speed*Time.deltaTime;
            _predictedDistance -= stepM;

            // Walks segments until the predicted distance reaches the needed range or the track
            // ends.
            while (_predictedSegment != null && _predictedDistance < _minPredictionDistance)
            {
                if (_predictedSegment.NextPathsCount > 1)
                {
                    // Only one branch can be tracked at a time; a second junction before the first
                    // is passed is only logged.
                    if (_otherPredictedSegment == null)
                    {
                        _otherPredictedSegment = _predictedSegment.OtherNext;
                        // The branch starts at the end of this segment, so its distance is this
                        // segment's start plus its length.
                        _otherPredictedDistance = _predictedDistance + _predictedSegment.Length;
                        float deltaX = miniTrain.position.x + _predictedDistance*MovementScale;
                        // Rails are laid up to the junction's x first, so the junction attaches
                        // right after them.
                        BuildPathTo(deltaX);
                        MiniJunctionRail mr =
                            new MiniJunctionRail(GetContext(_predictedSegment.Flipped
                                                                 ? EMinimapPart.SwitchBot
                                                                 : EMinimapPart.SwitchTop),
                                clipPanel,
                                _lastMiniRail.GetAttachPoint(),
                                _predictedSegment);
                        _lastMiniRail = mr;
                        _miniSwithes.Add(mr);
                    }
                    else
                    {
                        Debug.LogError(
                            "NUMinimap: cannot spawn Junction on primary path, make bigger SpecialModifiersTrain.minimapMovementScale or distance between junctions");
                    }
                }

                // Signs are placed at the segment's start distance, before the distance moves on
                // to the next segment.
                SpawnSigns(_predictedSegment, _predictedDistance, clipPanel.position.y);

                _predictedDistance += _predictedSegment.Length;
                _predictedSegment = _predictedSegment.Next;
            }


            _otherPredictedDistance -= stepM;
            while (_otherPredictedSegment != null && _otherPredictedDistance < _minPredictionDistance)
            {
                if (_otherPredictedSegment.NextPathsCount > 1)
                {
                    Debug.LogError(
                        "NUMinimap: cannot spawn Junction on secondary path, make bigger SpecialModifiersTrain.minimapMovementScale or distance between junctions");
                }
                // Branch signs use the height of the first pending junction's branch end.
                SpawnSigns(_otherPredictedSegment, _otherPredictedDistance, _miniSwithes[0].secondRight.position.y);

                _otherPredictedDistance += _otherPredictedSegment.Length;
                _otherPredictedSegment = _otherPredictedSegment.Next;
            }
        }

        private void SpawnSigns(RailroadSegment inSegment, float inDistance, float inY)
        {
            // Limits below 120 get a sign. The key is the limit truncated to an int, so 60.7 looks
            // up 60; if no context has that key, no sign is spawned.
            float speedLimit = inSegment.SpeedLimit;
            if (speedLimit < 120)
            {
                Vector3 position = new Vector3(miniTrain.position.x + inDistance*MovementScale, 
                    inY, 
                    transform.position.z);

                MinimapPartContext context = GetContext(EMinimapPart.Restriction, (int) speedLimit);
                if (context != null)
                {
                    // The sign adds itself to parts in its constructor, so the new object needs no
                    // reference here.
                    new MiniRestrictionSign(context, clipPanel, position, inSegment.Length);
                }
            }

            if (inSegment.Kind == ERailroadSegmentKind.Bridge)
            {
                Vector3 position = new Vector3(miniTrain.position.x + inDistance * MovementScale,
                    inY,
                    transform.position.z); new MiniSign(GetContext(EMinimapPart.Bridge), clipPanel, position);
            }
        }

        /// <summary>
        /// A linear search that returns the first context whose type and key both match, or null if
        /// none does.
        /// </summary>
        public MinimapPartContext GetContext(EMinimapPart inType, int key = -1)
        {
            for (int i=0;i<contexts.Length;++i)
            {
                MinimapPartContext cntx = contexts[i];
                if (cntx.type == inType && cntx.key == key)
                {
                    return cntx;
                }
            }
            return null;
        }

        public MiniHorse AddHorse(Transport inHorse)
        {
            Character character = inHorse.GetRider();
            EMinimapPart type;
            if (character != null)
            {
                // A riderless horse gets either prefab at random; Random.Range with ints excludes
                // 2, so the choice is 0 or 1.
                type = (character.Race == Person.ERace.Indian) ? EMinimapPart.IndianHorse : EMinimapPart.AfroHorse;
            }
            else
            {
                type = (Random.Range(0,2) == 0) ? EMinimapPart.AfroHorse : EMinimapPart.IndianHorse;
            }
            MinimapPartContext context = GetContext(type);
            MiniHorse mh = new MiniHorse(context, clipPanel, inHorse);
            return mh;
        }

        /// <summary>
        /// Destroys any MiniHorse that tracks this transport and removes it from parts.
        /// </summary>
        public void RemoveHorse(Transport inHorse)
        {
            for (int i = 0; i < parts.Count; ++i)
            {
                MiniHorse mh = parts[i] as MiniHorse;
                if (mh != null && mh.horse == inHorse)
                {
                    mh.Destroy();
                    parts.RemoveAt(i);
                }
            }
        }

        public MiniSign AddSign(EMinimapPart inType, Vector3 inPosition)
        {
            // Uses straight-line distance to the locomotive, not distance along the track.
            float distToTrain = (Train.userTrain.Locomotive.Position - inPosition).magnitude;
            Vector3 position = new Vector3(miniTrain.position.x + distToTrain*MovementScale, clipPanel.position.y,
                clipPanel.position.z);

            MiniSign sign = new MiniSign(GetContext(inType), clipPanel, position);
            if (inType == EMinimapPart.Trap)
            {
                // Trap signs appear fully visible at once and skip the fade-out near the lens.
                sign.ForceAmbush(1);
            }
            return sign;
        }

        /// <summary>
        /// Here distToTrain is already a track distance in metres, and the sign is not forced into
        /// ambush mode.
        /// </summary>
        public MiniSign AddSign(EMinimapPart inType, float distToTrain)
        {
            Vector3 position = new Vector3(miniTrain.position.x + distToTrain * MovementScale, clipPanel.position.y,
                clipPanel.position.z);

            MiniSign sign = new MiniSign(GetContext(inType), clipPanel, position);
            return sign;
        }

        private void DrawDebugPath(RailroadSegment s)
        {
            for (; s != null; s = s.Next)
            {
                DebugDrawSegment(s);
                if (s.NextPathsCount > 1)
                {
                    for (RailroadSegment sn = s.OtherNext; sn != null; sn = sn.Next)
                    {
                        DebugDrawSegment(sn);
                    }
                }
            }

        }

        private void DebugDrawSegment(RailroadSegment inSegment)
        {
            Color color = Color.white;

            if (inSegment.NextPathsCount > 1)
            {
                color = Color.red;
            } 

            if (inSegment.Kind == ERailroadSegmentKind.Bridge)
            {
                color = Color.cyan;
            }

            if (inSegment.SpeedLimit <120)
            {
                color = Color.yellow;
            }
        }
    }
}
