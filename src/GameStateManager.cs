using ConnectorLib.JSON;
using BepInEx.Logging;
using Game.Player;
using CrowdControl.Delegates.Effects;
using CrowdControl.Delegates.Effects.Implementations;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// Works out whether the game can take effects right now, describes why not, and reports the
    /// game state to the connector when it changes (or when a resend is requested).
    /// </summary>
    public class GameStateManager
    {
        // While the game window is not focused, the state is reported as NoGameFocus.
        public const bool CARE_ABOUT_FOCUS = true;

        CrowdControlMod m_mod;
        /// <summary>
        /// Until it is replaced, the session counts as solo.
        /// </summary>
        public System.Func<bool> IsMultiplayerProvider = () => false;
        bool IsMultiplayer
        {
            // A provider that throws also counts as solo.
            get { try { return IsMultiplayerProvider(); } catch { return false; } }
        }

        public GameStateManager(CrowdControlMod mod)
        {
            m_mod = mod;
        }

        /// <summary>
        /// Good is always ready while focused. NoPlayer and Paused are ready only for team effects.
        /// Every other state is never ready.
        /// </summary>
        public bool IsReady(Effect effect = null)
        {
            // An effect for everyone in a multiplayer session also runs while the window is not focused,
            // while the pause menu is open, or while the player is not in control.
            bool teamEffect = effect != null
                && effect.Audience == EffectAudience.Everyone && IsMultiplayer;
            // BaseState ignores focus, so focus is checked here, and a team effect runs even while
            // the window is unfocused.
            if (BaseState == GameState.Good) return !CARE_ABOUT_FOCUS || Application.isFocused || teamEffect;
            if (BaseState is GameState.NoPlayer or GameState.Paused) return teamEffect;
            return false;
        }
        public GameState GetGameState()
        {
            // Losing focus hides every other state, even NoConnection.
            if (CARE_ABOUT_FOCUS && !Application.isFocused) return GameState.NoGameFocus;
            return BaseState;
        }

        GameState GetBaseState()
        {
            try
            {
                // The order decides which reason is shown. Loading is checked before Paused, so
                // pausing during loading reports LevelLoading.
                if (!FS.Connected) return GameState.NoConnection;

                // A level has to be loaded: with no player in it the effect could not find anything to act on.
                if (FS.Player == null) return GameState.LevelLoading;
                if (!FS.MovementEnabled) return GameState.LevelLoading;

                if (!FS.IntroFinished) return GameState.LevelLoading;
                // Paused comes before the no-control checks, so a pause during a cutscene reports
                // Paused.
                if (FS.Paused) return GameState.Paused;
                // The course is over, the player is spectating, in a cutscene or being teleported.
                if (FS.Finished || FS.Spectating || FS.InCutscene
                    || FS.HasLocker(FS.LOCK_CUTSCENE) || FS.Teleporting) return GameState.NoPlayer;

                return GameState.Good;
            }
            catch (System.Exception e)
            {
                // The Error result is cached like any other, so it is logged once until the cache
                // is invalidated.
                m_mod.Logger.LogError($"ERROR in GetBaseState: {e}");
                return GameState.Error;
            }
        }

        /// <summary>Whether the effect could act on the game, and the viewer-facing reason why not.</summary>
        public bool IsEffectAvailable(Effect effect, out string reason)
        {
            reason = null;
            // In solo every effect is available; the checks below only matter in multiplayer.
            if (!IsMultiplayer) return true;
            if (effect is ISoloOnlyEffect)
            {
                reason = "This effect only works in a solo session - it would desync the rope in co-op.";
                return false;
            }
            // A host-only effect is refused on a guest.
            if (effect.OnlineSupport == OnlineSupport.HostOnly && !FS.IsHost)
            {
                reason = "Only the host's Crowd Control can run this effect.";
                return false;
            }
            return true;
        }

        /// <summary>What the game is in right now, for a refused effect's reason.</summary>
        public string DescribeCurrentState()
        {
            // This is the cached, focus-aware state, so an unfocused window gets the focus reason
            // and not these details.
            var state = CurrentState;
            if (state == GameState.NoPlayer)
            {
                try
                {
                    if (FS.Finished) return "The player has already reached the finish.";
                    if (FS.Spectating) return "The player is spectating right now.";
                    if (FS.Teleporting) return "The player is being sent back to a checkpoint.";
                    // This fallback covers both InCutscene and the Cutscene locker.
                    return "The player is in a cutscene.";
                }
                catch { }
            }
            // If a read throws, the generic NoPlayer text from Describe is used.
            return Describe(state);
        }

        /// <summary>The in-stream reason for a game state - the level is still loading, the pause menu is open, ...</summary>
        public static string Describe(GameState state) => state switch
        {
            GameState.Good => null,
            GameState.NoConnection => "The player isn't in a level right now.",
            GameState.NoPlayer => "The player isn't in control right now.",
            GameState.Paused => "The player has the pause menu open.",
            GameState.LevelLoading => "The level is still loading.",
            GameState.NoGameFocus => "The game window is not focused.",
            GameState.Error => "The mod hit an error reading the game state. Check the BepInEx log.",
            _ => "The game is not ready for effects right now."
        };

        /// <summary>
        /// Both states are computed once and then kept until InvalidateStateCache, so they go stale
        /// without it.
        /// </summary>
        public GameState CurrentState { get => m_cachedState ??= GetGameState(); }
        public GameState BaseState { get => m_cachedBaseState ??= GetBaseState(); }

        GameState? m_cachedState = null;
        GameState? m_cachedBaseState = null;

        /// <summary>
        /// Call this before any read that must see the game as it is now.
        /// </summary>
        public void InvalidateStateCache()
        {
            m_cachedState = null;
            m_cachedBaseState = null;
        }

        // The next UpdateGameState sends the state even if it has not changed.
        public void RequestStateResend() => m_stateResendRequested = true;
        /// <summary>
        /// volatile, so a request set from another thread is seen here.
        /// </summary>
        volatile bool m_stateResendRequested;

        public bool UpdateGameState(bool force = false) => UpdateGameState(CurrentState, force);
        public bool UpdateGameState(GameState newState, bool force) => UpdateGameState(newState, null, force);

        GameState? m_lastGameState = null;

        public bool UpdateGameState(GameState newState, string message = null, bool force = false)
        {
            // The request is used up even if the send below fails.
            if (m_stateResendRequested) { m_stateResendRequested = false; force = true; }
            if (force || m_lastGameState != newState)
            {
                // The change is logged, the forced repeats are not.
                if (m_lastGameState != newState)
                    m_mod.Logger.LogInfo($"[Crowd Control] Game state: {m_lastGameState?.ToString() ?? "(none)"} -> {newState}");
                // The state is recorded before sending, so a failed Send is only repeated when
                // forced or when the state changes.
                m_lastGameState = newState;
                return m_mod.Client.Send(new GameUpdate(newState, message));
            }
            // Nothing needed sending, and that counts as success.
            return true;
        }
    }
}
