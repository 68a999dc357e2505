using System.Collections.Generic;
using UnityEngine;

namespace ShrinkTotem
{
    public sealed class Shrunk : MonoBehaviour
    {
        /// <summary>Fired in the frame a drift reaches its target, with the factor the creature settled at.</summary>
        public static event System.Action<Character, float> Settled;

        internal const string RpcSet = "welvotra_shrink_set";

        private ZNetView nview;
        private Character character;
        private BaseAI ai;
        private readonly ShrinkMath.ScaleState state = new ShrinkMath.ScaleState();
        private Pathfinding.AgentType ownAgent;
        private double target = 1.0;
        private bool syncScale;
        private bool registered;
        private bool agentSet;
        private float nextCheck;

        /// <summary>The factor currently shown on the character, 1 when it carries no size script.</summary>
        public static float FactorOf(Character c)
        {
            Shrunk shrunk = c != null ? c.GetComponent<Shrunk>() : null;
            if (shrunk == null) { return 1f; }
            return (float)shrunk.state.Shown;
        }

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            character = GetComponent<Character>();
            ai = GetComponent<BaseAI>();
            if (ai != null) { ownAgent = ai.m_pathAgentType; }

            var synced = GetComponent<ZSyncTransform>();
            syncScale = synced != null && synced.m_syncScale;

            // A random first delay spreads the half-second checks of many creatures across frames.
            nextCheck = Time.time + Random.Range(0.3f, 1.2f);
            All.Add(this);
            // Awake can run before ZNetView has been initialised, in which case Register()
            // returns early -- Update and Set retry it once the view is live.
            Register();
        }

        private void Register()
        {
            if (registered || nview == null || !nview.IsValid()) { return; }
            registered = true;
            nview.Register<float>(RpcSet, delegate (long sender, float value)
            {
                // Only the owner writes the ZDO and other peers drop the call, so a request from
                // any player ends as one stored value.
                if (!nview.IsValid() || !nview.IsOwner()) { return; }
                // The value is bounded by the configured limits, and a NaN or infinite request
                // becomes 1.
                float accepted = (float)ShrinkMath.Clamp(value, Module.Min.Value, Module.Max.Value);
                // A factor of 1 removes the key instead of storing it, so Stored reads the default
                // 1 for both cases.
                if (Mathf.Approximately(accepted, 1f)) { nview.GetZDO().RemoveFloat(KScale); }
                else { nview.GetZDO().Set(KScale, accepted); }
                Module.Debug($"size of {name} set to {accepted}");
            });
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        /// <summary>The factor as stored on the ZDO.</summary>
        internal float Stored => nview != null && nview.IsValid() ? nview.GetZDO().GetFloat(KScale, 1f) : 1f;

        internal void Set(float value)
        {
            Register();
            if (nview == null || !nview.IsValid()) { return; }
            nview.InvokeRPC(RpcSet, value);
        }

        private void Update()
        {
            if (Time.time >= nextCheck)
            {
                // Target and path agent are recomputed only every half second, while the drift
                // below runs every frame.
                nextCheck = Time.time + 0.5f;
                if (!registered) { Register(); }

                target = Target();
                PathAgent();
            }

            // With nothing written and nothing to change, an unsized creature does no scale work
            // per frame.
            if (!state.Written && target == 1.0 && state.Shown == 1.0) { return; }

            // A synced scale on someone else's creature comes from its owner.
            if (syncScale && nview != null && nview.IsValid() && !nview.IsOwner()) { return; }

            Vector3 at = transform.localScale;
            double x, y, z;
            // The state writes only when the scale differs from its last write, and a scale
            // changed elsewhere becomes the new base.
            if (state.Step(at.x, at.y, at.z, target, Time.deltaTime, out x, out y, out z))
            {
                transform.localScale = new Vector3((float)x, (float)y, (float)z);
            }

            if (state.Settled && character != null)
            {
                // A throwing listener is logged so the exception does not leave Update.
                try { Settled?.Invoke(character, (float)state.Shown); }
                catch (System.Exception exc) { Module.Warn("size listener: " + exc.Message); }
            }
        }

        /// <summary>Writes the pathfinder's type when the creature's size wants another one, and gives
        /// the own type back once it no longer does.</summary>
        private void PathAgent()
        {
            if (ai == null) { return; }
            Pathfinding.AgentType wanted = Module.Active && Module.PathBySize.Value
                ? Agents.Pick(ownAgent, target)
                : ownAgent;
            // While the own type is wanted and was never replaced, nothing is written. Once
            // replaced, agentSet stays true until the own type has been written back.
            if (wanted == ownAgent && !agentSet) { return; }
            agentSet = wanted != ownAgent;
            if (ai.m_pathAgentType != wanted)
            {
                ai.m_pathAgentType = wanted;
                Module.Debug($"{name}: path agent {wanted} (own {ownAgent}, ×{target:0.##})");
            }
        }

        /// <summary>
        /// The factor the creature is drifting to: a dead one stays where it is, only a tamed creature
        /// with a stored factor inside a totem's zone changes size, everyone else goes back to 1.
        /// </summary>
        private double Target()
        {
            // A dead creature keeps its shown factor, so it does not resize after death.
            if (character != null && character.IsDead()) { return state.Shown; }
            if (!Module.Active || character == null || !character.IsTamed()) { return 1.0; }
            float scale = Stored;
            // A stored factor of 1 means no size change, which skips the zone lookup.
            if (Mathf.Approximately(scale, 1f)) { return 1.0; }
            return ShrinkMath.Effective(scale, Totem.InAny(transform.position), Module.Min.Value, Module.Max.Value);
        }

        public static readonly int KScale = "welvotra_shrink_scale".GetStableHashCode();
        internal static readonly List<Shrunk> All = new List<Shrunk>();
    }
}
