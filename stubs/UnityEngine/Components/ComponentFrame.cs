// Stand-in for the Unity engine (UnityEngine): the per-frame work of the engine's own non-script components (nav agents walking, videos ending)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The player loop calls Run once a frame, before Update. Until it has, the components fall back
    // to doing their work when they are used (see VideoPlayer.Play and NavMeshAgent).
    internal static class ComponentFrame
    {
        internal static bool s_Running;
        private static readonly List<Action> s_NextFrame = new List<Action>();
        private static readonly List<AI.NavMeshAgent> s_Agents = new List<AI.NavMeshAgent>();

        internal static void Run()
        {
            s_Running = true;

            AI.NavMeshAgent[] agents = s_Agents.ToArray();
            s_Agents.Clear();
            foreach (AI.NavMeshAgent agent in agents)
            {
                if (agent == null) continue;
                if (agent.Advance()) s_Agents.Add(agent);
            }

            Action[] due = s_NextFrame.ToArray();
            s_NextFrame.Clear();
            foreach (Action action in due) action();
        }

        internal static void NextFrame(Action action) { s_NextFrame.Add(action); }

        internal static void Walk(AI.NavMeshAgent agent)
        {
            if (!s_Agents.Contains(agent)) s_Agents.Add(agent);
        }
    }
}
