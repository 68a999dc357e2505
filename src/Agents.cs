using System;
using System.Collections.Generic;
using UnityEngine;
using static Pathfinding;

namespace ShrinkTotem
{
    // Which of the game's path agents a creature goes by: its own one normally, but a shrunk one looks
    // like a smaller creature (slips through the narrower pen gates) and a grown one like a larger one
    // (gets stuck at wide pilings).
    internal static class Agents
    {
        // Picks remembered by own agent and size.
        private static readonly Dictionary<(AgentType, int), AgentType> picked =
            new Dictionary<(AgentType, int), AgentType>();
        private static List<ShrinkMath.Agent> list;

        /// <summary>
        /// A factor of 1, or agent settings that do not exist yet, keep the creature's own agent.
        /// </summary>
        internal static AgentType Pick(AgentType own, double factor)
        {
            if (Math.Abs(factor - 1.0) < 1e-6 || !Read())
            {
                return own;
            }
            // The factor is rounded to thousandths, so 0.7 becomes 700. Factors closer than 0.0005
            // share one cached pick.
            var key = (own, (int)Math.Round(factor * 1000));
            if (picked.TryGetValue(key, out var hit))
            {
                return hit;
            }
            ShrinkMath.Agent? mine = null;
            // If several entries match, the last one wins. With none, the creature keeps its own
            // agent.
            foreach (var a in list)
            {
                if (a.Type == (int)own)
                {
                    mine = a;
                }
            }
            var result = mine == null ? own : (AgentType)ShrinkMath.PickAgent(mine.Value, factor, list);
            picked[key] = result;
            return result;
        }

        // The game's agent settings, read once they exist.
        private static bool Read()
        {
            // Once read, the list is never read again, even when it is empty.
            if (list != null)
            {
                return list.Count > 0;
            }
            var pf = Pathfinding.instance;
            if (pf == null || pf.m_agentSettings == null || pf.m_agentSettings.Count == 0)
            {
                // The list stays null here, so the next call tries again.
                return false;
            }
            list = new List<ShrinkMath.Agent>();
            foreach (var set in pf.m_agentSettings)
            {
                if (set == null)
                {
                    continue;
                }
                list.Add(new ShrinkMath.Agent((int)set.m_agentType, set.m_build.agentRadius,
                    set.m_build.agentHeight, set.m_canWalk, set.m_canSwim, set.m_avoidWater));
            }
            Module.Debug("path agents: " + string.Join(", ",
                list.ConvertAll(a => ((AgentType)a.Type) + " r" + a.Radius + " h" + a.Height)));
            return list.Count > 0;
        }
    }
}
