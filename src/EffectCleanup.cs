using System;
using System.Collections.Generic;
using System.Linq;

namespace CrowdControl
{
    /// <summary>
    /// What the running effects left on the game, each undo kept under a key until its effect
    /// completes it, or until ResetAll clears everything after a loss or at shutdown.
    /// </summary>
    public static class EffectCleanup
    {
        static readonly Dictionary<string, Action> m_actions = new Dictionary<string, Action>();
        static bool m_timeScaleRestorePending;

        /// <summary>
        /// While this says the game is paused, undoing the time scale waits, because the open pause
        /// menu holds the time scale itself.
        /// </summary>
        public static Func<bool> IsPausedProvider = () => false;

        static bool IsPaused
        {
            get { try { return IsPausedProvider(); } catch { return false; } }
        }

        /// <summary>A later registration under the same key replaces the earlier one.</summary>
        public static void Register(string key, Action action) => m_actions[key] = action;

        /// <summary>Runs the undo kept under the key, once, and forgets it.</summary>
        public static void Complete(string key)
        {
            if (!m_actions.Remove(key, out var action)) return;
            Run(key, action);
        }

        /// <summary>Runs and forgets every undo, each on its own so one failure can't skip the rest.</summary>
        public static void ResetAll()
        {
            var actions = m_actions.ToList();
            m_actions.Clear();
            foreach (var pair in actions) Run(pair.Key, pair.Value);
        }

        /// <summary>Puts the game's speed back to normal, or once the game is no longer paused.</summary>
        public static void RestoreTimeScale()
        {
            if (IsPaused) { m_timeScaleRestorePending = true; return; }
            m_timeScaleRestorePending = false;
            UnityEngine.Time.timeScale = 1f;
        }

        /// <summary>Runs what waited for the pause menu to close.</summary>
        public static void Tick()
        {
            if (m_timeScaleRestorePending && !IsPaused) RestoreTimeScale();
        }

        static void Run(string key, Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                CrowdControlMod.Instance?.Logger.LogWarning($"[Crowd Control] Cleanup {key} failed: {e.Message}");
            }
        }
    }
}
