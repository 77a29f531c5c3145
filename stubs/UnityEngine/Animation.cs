// Stands in for the Unity engine: Animator, Animation and their state types. They hold the parameters and states
// set on them and report them back; nothing is animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private int m_ShortNameHash;
        private float m_NormalizedTime;

        internal AnimatorStateInfo(int shortNameHash, float normalizedTime)
        {
            m_ShortNameHash = shortNameHash;
            m_NormalizedTime = normalizedTime;
        }

        public int shortNameHash { get { return m_ShortNameHash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }

    }

    // A script on an animator state; no state machine runs here to call it.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        private float m_Speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        // The CRC-32 of the name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFF);
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            bool value;
            return m_Bools.TryGetValue(id, out value) && value;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id)
        {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        // A trigger stays set: no state machine runs here to use it up.
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Bools[id] = true; }

        // The stand-in's controllers hold no layers, so no name is found, as Unity answers then.
        public int GetLayerIndex(string layerName) { return -1; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public float GetLayerWeight(int layerIndex)
        {
            float weight;
            if (m_LayerWeights.TryGetValue(layerIndex, out weight)) return weight;
            return layerIndex == 0 ? 1f : 0f;
        }

        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName) { Play(StringToHash(stateName), 0, 0f); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_States[Math.Max(layer, 0)] = new AnimatorStateInfo(stateNameHash, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            return m_States.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
        }
    }

    public class Animation : Behaviour
    {
        // No clips are loaded here, so there is nothing to play.
        public bool Play() { return false; }
    }
}
