using System;
using BepInEx;
using BepInEx.Unity.Mono;
using HarmonyLib;

namespace CrowdControl
{
    /// <summary>
    /// Crowd Control pack for Friendly Steps.
    ///
    /// Connects to the local Crowd Control client as a game connector and
    /// dispatches viewer effects into the game.
    ///
    /// Multiplayer supported.
    /// </summary>
    [BepInPlugin(MOD_GUID, MOD_NAME, MOD_VERSION)]
    public class CrowdControlMod : BaseUnityPlugin
    {
        public const string MOD_GUID = "EvveTix.CrowdControl.FriendlySteps";
        public const string MOD_NAME = "Crowd Control for Friendly Steps";
        public const string MOD_VERSION = "1.0.0";

        /// <summary>Unscaled frame time clamped so a hitch can't skip timed effects.</summary>
        public static float DeltaTime => Math.Min(UnityEngine.Time.unscaledDeltaTime, 0.1f);

        // How often the current game state is re-announced to the client while
        // connected, so the player count and multiplayer state stay current.
        private const float STATE_HEARTBEAT_SECONDS = 5f;
        // Cooldown for the manual reconnect hotkey, so a held or repeatedly
        // pressed key can't hammer the client's connect attempt.
        private const double MANUAL_RECONNECT_COOLDOWN_SECONDS = 5d;
        // How long the overlay reads "Connecting" before showing "No session".
        private const float SESSION_GRACE_SECONDS = 20f;

        /// <summary>
        /// This only grows while never connected. Nothing shown resets it, so once it passes the
        /// grace period the overlay stays on "No session" until a first connection.
        /// </summary>
        private float m_sessionGrace;
        private float m_heartbeatTimer;
        /// <summary>
        /// This starts false, so a first frame that is already connected announces "connected", and
        /// a first frame that is disconnected announces nothing.
        /// </summary>
        private bool m_wasConnected;
        /// <summary>
        /// Quit and destroy both call Shutdown, and this flag makes the second call a no-op.
        /// </summary>
        private bool m_shutdown;

        private readonly Harmony m_harmony = new Harmony(MOD_GUID);
        /// <summary>
        /// MinValue lets the very first press through.
        /// </summary>
        private DateTime m_nextManualReconnectAllowedUtc = DateTime.MinValue;

        internal static CrowdControlMod Instance { get; private set; }

        // Exposes the plugin's logger publicly, reading the base logger at call time.
        public BepInEx.Logging.ManualLogSource Logger => base.Logger;

        public ModConfig Settings { get; private set; }
        public Overlay Overlay { get; private set; }
        public GameStateManager GameStateManager { get; private set; }
        public Delegates.Effects.EffectLoader EffectLoader { get; private set; }
        public NetworkClient Client { get; private set; }
        public Scheduler Scheduler { get; private set; }

        /// <summary>True while the client is connected.</summary>
        public bool ClientConnected => Client != null && Client.Connected;

        /// <summary>False when the plugin failed to start; effects then report "not ready".</summary>
        internal bool Initialized { get; private set; }

        /// <summary>Wires the pack's runtime hooks into the library once it exists.</summary>
        private void OnPackInitialized()
        {
            EffectCleanup.IsPausedProvider = () => FS.Paused;
            // Multiplayer support: the game's own multiplayer flag.
            GameStateManager.IsMultiplayerProvider = () => FS.IsMultiplayer;
            Overlay.DiagnosticsProvider = () => FS.Diagnostics;
            Overlay.PreferredCorner = ModConfig.OverlayCorner.TopRight;
        }

        private void Awake()
        {
            Instance = this;
            // Survive scene loads so the connection outlasts scene changes.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            Logger.LogInfo($"Loaded {MOD_GUID} v{MOD_VERSION}. Patching.");
            try
            {
                // A patching failure is logged but not fatal, and initialization still runs.
                m_harmony.PatchAll();
            }
            catch (Exception e)
            {
                Logger.LogError($"Crowd Control Harmony patching failed - some effects will not work: {e}");
            }

            Logger.LogInfo("Initializing Crowd Control");
            try
            {
                // Order matters here. Overlay needs Settings, EffectLoader and Scheduler take the
                // client, and OnPackInitialized touches Overlay and GameStateManager, so it must
                // come after both.
                Settings = new ModConfig(Config);
                Overlay = new Overlay(Settings);
                GameStateManager = new GameStateManager(this);
                Client = new NetworkClient(this);
                EffectLoader = new Delegates.Effects.EffectLoader(this, Client);
                Scheduler = new Scheduler(this, Client);
                OnPackInitialized();
                // This is set last, so any constructor failure leaves Update and OnGUI inert.
                Initialized = true;
                Logger.LogInfo($"Crowd Control initialized with {EffectLoader.Effects.Count} effects.");
            }
            catch (Exception e)
            {
                Logger.LogError($"Crowd Control Init Error - the mod is disabled for this session: {e}");
            }
        }

        private void Update()
        {
            if (!Initialized) return;
            try
            {
                HandleManualReconnectHotkey();
                HandleDiagnosticsHotkey();
                // Connection changes run before Scheduler.Tick, so effects are stopped in the same
                // frame the connection drops, before the scheduler ticks again.
                HandleConnectionStateChanges();
                EffectCleanup.Tick();
                Overlay.ClientPresent = Client.CrowdControlClientFound;

                // Re-announce state periodically when connected so the client's
                // player count + multiplayer state stay current.
                GameStateManager.InvalidateStateCache();
                // At 60 fps, about 300 frames make 5 s. Resetting to zero drops any overshoot, so
                // heartbeats drift slightly later than every 5 s.
                m_heartbeatTimer += DeltaTime;
                bool heartbeatDue = m_heartbeatTimer >= STATE_HEARTBEAT_SECONDS;
                if (heartbeatDue) m_heartbeatTimer = 0f;
                // This is true on only one frame per heartbeat.
                GameStateManager.UpdateGameState(heartbeatDue);

                Scheduler.Tick();
            }
            catch (Exception e)
            {
                // An exception skips the rest of this frame's steps, which are retried next frame.
                Logger.LogError($"Crowd Control update error: {e}");
            }
        }

        private void OnGUI()
        {
            if (!Initialized) return;
            try
            {
                Overlay.Draw();
            }
            catch (Exception e)
            {
                Logger.LogError($"Crowd Control overlay error: {e}");
            }
        }

        private void OnApplicationQuit() => Shutdown();

        private void OnDestroy() => Shutdown();

        // The state cache is invalidated - and the state recomputed at once - on
        // application focus and pause changes.
        private void OnApplicationFocus(bool hasFocus) => ReportStateNow();

        private void OnApplicationPause(bool isPaused) => ReportStateNow();

        private void ReportStateNow()
        {
            try
            {
                // Focus and pause callbacks still arrive when initialization failed, so they do
                // nothing then.
                if (!Initialized) return;
                GameStateManager.InvalidateStateCache();
                GameStateManager.UpdateGameState(false);
            }
            catch { }
        }

        /// <summary>
        /// Idempotent teardown: stops all effects, resets anything they left on
        /// the player, disposes the overlay, stops and disposes the network
        /// client and reverts every patch. Runs on quit and destroy.
        /// </summary>
        internal void Shutdown()
        {
            if (m_shutdown) return;
            // The flag is set before any teardown step, so a re-entrant call returns at once.
            m_shutdown = true;
            // Each step has its own try so one failure can't skip the rest. Effects are stopped
            // before their leftovers are reset, and patches are reverted last.
            try { Scheduler?.StopAll("The game is shutting down."); } catch { }
            try { EffectCleanup.ResetAll(); } catch { }
            try { Overlay?.Dispose(); } catch { }
            try { Client?.Stop(null); Client?.Dispose(); } catch { }
            try { m_harmony.UnpatchSelf(); } catch { }
        }

        /// <summary>
        /// Announces connection changes, stops all effects when the connection
        /// is lost, and refreshes the overlay's connection indicator.
        /// </summary>
        private void HandleConnectionStateChanges()
        {
            // Read once so the transition check and the status use the same value.
            bool connected = ClientConnected;
            if (connected != m_wasConnected)
            {
                m_wasConnected = connected;
                if (connected)
                {
                    Logger.LogInfo("Crowd Control connected.");
                    Overlay.ShowMessage("Crowd Control connected!");
                }
                else
                {
                    Logger.LogWarning("Crowd Control disconnected - stopping all active effects.");
                    Overlay.ShowMessage("Crowd Control disconnected.");
                    // Active effects are stopped before their leftover changes are cleared.
                    Scheduler.StopAll("The Crowd Control connection was lost.");
                    // Clear anything an in-flight timed effect left on the player.
                    EffectCleanup.ResetAll();
                }
            }

            try
            {
                // A failure here only logs a warning and doesn't abort the frame's other steps.
                Overlay.ConnectionStatus = ResolveStatus(connected);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Crowd Control could not refresh the connection indicator: {e.Message}");
            }
        }

        private Overlay.Status ResolveStatus(bool connected)
        {
            if (connected) return Overlay.Status.Connected;

            // After any successful connection, a loss shows "Disconnected" and never returns to
            // "Connecting" or "No session".
            if (Client.HasEverConnected) return Overlay.Status.Disconnected;

            m_sessionGrace += DeltaTime;
            // Without a detected client app, "No session" shows at once, even inside the grace
            // period.
            if (m_sessionGrace < SESSION_GRACE_SECONDS && Client.CrowdControlClientFound)
                return Overlay.Status.Connecting;

            return Overlay.Status.NoSession;
        }

        private void HandleDiagnosticsHotkey()
        {
            var key = Settings.DiagnosticsHotkey.Value;
            // KeyCode.None disables the hotkey.
            if (key == UnityEngine.KeyCode.None || !UnityEngine.Input.GetKeyDown(key)) return;

            var mode = Overlay.CycleMode();
            Logger.LogInfo($"Crowd Control overlay: {mode}.");
        }

        /// <summary>
        /// Pressing the configured reconnect key asks the client to reconnect now.
        /// </summary>
        private void HandleManualReconnectHotkey()
        {
            var key = Settings.ReconnectHotkey.Value;
            if (key == UnityEngine.KeyCode.None || !UnityEngine.Input.GetKeyDown(key)) return;

            // Wall-clock time, so the cooldown is unaffected by the delta clamp. Any accepted
            // press starts it, including one made while already connected.
            var now = DateTime.UtcNow;
            if (now < m_nextManualReconnectAllowedUtc) return;
            m_nextManualReconnectAllowedUtc = now.AddSeconds(MANUAL_RECONNECT_COOLDOWN_SECONDS);

            Logger.LogInfo($"{key} pressed - manual Crowd Control reconnect requested.");

            if (Client.Connected)
            {
                ShowGameUiMessage("Crowd Control is already connected.");
                return;
            }

            if (Client.RequestReconnect())
            {
                ShowGameUiMessage("Reconnecting to Crowd Control...");
                Logger.LogInfo("Manual Crowd Control reconnect queued.");
            }
            else
            {
                ShowGameUiMessage("Crowd Control client not found - is the app running?");
                Logger.LogInfo("Manual Crowd Control reconnect skipped because the Crowd Control client was not found.");
            }
        }

        /// <summary>Shows a short notice on the overlay.</summary>
        public void ShowGameUiMessage(string message)
        {
            // Null-conditional so calls are harmless when initialization failed before the overlay
            // existed.
            Overlay?.ShowMessage(message);
        }
    }
}
