// Stand-in for UnityEngine.Animator: keeps its parameters (by name or hash), layer weights and the
// state last played on each layer; a played state's normalizedTime moves on with scaled time times
// speed (a state lasts 1 s, there being no clips). There is no state machine: triggers stay set
// until reset, and the state changes only through Play.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour, IClockDriven
    {
        /// <summary>The length of a played state, in seconds.</summary>
        internal const float StateLength = 1f;

        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        private static readonly uint[] crcTable = MakeCrcTable();

        private Dictionary<int, Parameter> parameterValues = new Dictionary<int, Parameter>();
        private List<int> parameterOrder = new List<int>();
        private Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public Animator()
        {
            ComponentClock.Add(this);
        }

        public float speed { get; set; } = 1f;

        /// <summary>The layers used so far (by Play or SetLayerWeight), at least the base layer.</summary>
        public int layerCount
        {
            get
            {
                int count = 1;
                foreach (int layer in layers.Keys)
                {
                    count = Mathf.Max(count, layer + 1);
                }
                foreach (int layer in layerWeights.Keys)
                {
                    count = Mathf.Max(count, layer + 1);
                }
                return count;
            }
        }

        /// <summary>The parameters set on this animator so far, in the order first set.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
                foreach (int hash in parameterOrder)
                {
                    Parameter p = parameterValues[hash];
                    result.Add(new AnimatorControllerParameter(NameOf(hash), hash, p.type));
                }
                return result.ToArray();
            }
        }

        /// <summary>Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            lock (hashNames)
            {
                hashNames[hash] = name ?? "";
            }
            return hash;
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        private static string NameOf(int hash)
        {
            lock (hashNames)
            {
                string name;
                return hashNames.TryGetValue(hash, out name) ? name : hash.ToString();
            }
        }

        private void Set(int hash, AnimatorControllerParameterType type, float value)
        {
            Parameter p;
            if (!parameterValues.TryGetValue(hash, out p))
            {
                p = new Parameter { type = type };
                parameterOrder.Add(hash);
            }
            p.value = value;
            parameterValues[hash] = p;
        }

        private float Get(int hash)
        {
            Parameter p;
            return parameterValues.TryGetValue(hash, out p) ? p.value : 0f;
        }

        public void SetTrigger(string name) { Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 1f); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1f); }
        public void ResetTrigger(string name) { Set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f); }
        public void ResetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 0f); }
        public void SetBool(string name, bool value) { Set(StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
        public bool GetBool(int id) { return Get(id) != 0f; }
        public void SetFloat(string name, float value) { Set(StringToHash(name), AnimatorControllerParameterType.Float, value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        public float GetFloat(string name) { return Get(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }
        public void SetInteger(string name, int value) { Set(StringToHash(name), AnimatorControllerParameterType.Int, value); }
        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Get(id); }

        /// <summary>
        /// Plays the named state on the layer (-1: the base layer). With no time given, a state
        /// already playing there carries on; otherwise it starts at normalizedTime.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int index = layer < 0 ? 0 : layer;
            LayerState current;
            bool same = layers.TryGetValue(index, out current) && current.stateHash == stateNameHash;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                normalizedTime = same ? current.normalizedTime : 0f;
            }
            layers[index] = new LayerState { stateHash = stateNameHash, normalizedTime = normalizedTime };
        }

        /// <summary>The state last played on the layer (an empty state when none was).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState state;
            if (!layers.TryGetValue(layerIndex, out state))
            {
                return new AnimatorStateInfo(0, 0, 0f, 0f, speed);
            }
            string layerName = layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
            int fullPath = StringToHash(layerName + "." + NameOf(state.stateHash));
            return new AnimatorStateInfo(state.stateHash, fullPath, state.normalizedTime, StateLength, speed);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        /// <summary>The layer's weight: as set, else 1 for the base layer and 0 for the others.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            float weight;
            return layerWeights.TryGetValue(layerIndex, out weight) ? weight : (layerIndex == 0 ? 1f : 0f);
        }

        /// <summary>Starts over: parameters back to their defaults, no state played, weights unset.</summary>
        public void Rebind()
        {
            foreach (int hash in parameterOrder)
            {
                Parameter p = parameterValues[hash];
                p.value = 0f;
                parameterValues[hash] = p;
            }
            layers.Clear();
            layerWeights.Clear();
        }

        void IClockDriven.Advance()
        {
            if (layers.Count == 0 || !isActiveAndEnabled)
            {
                return;
            }
            foreach (int layer in new List<int>(layers.Keys))
            {
                LayerState state = layers[layer];
                state.normalizedTime += Time.deltaTime * speed / StateLength;
                layers[layer] = state;
            }
        }

        private struct Parameter
        {
            public AnimatorControllerParameterType type;
            public float value;
        }

        private struct LayerState
        {
            public int stateHash;
            public float normalizedTime;
        }
    }
}
