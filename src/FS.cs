using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;

using Game.Network;
using Game.Player;
using Game.Timeline;
using Game.World;

namespace CrowdControl
{
    /// <summary>
    /// How to find the game's state, everywhere it is asked for:
    ///  - Connected/IsHost/PlayerCount: NetworkClient.isConnected / NetworkServer.active / CustomNetworkManager.
    ///  - Player: the PlayerSystem on the local player's body.
    ///  - MovementEnabled: the player's movement is enabled. IntroFinished: the player state controller is unlocked.
    ///  - Paused: the 'Pause' locker is held while the pause menu is open.
    ///  - InCutscene: PlayerCutsceneHandler.InCutscene.
    /// All reads are guarded, because the game's objects can be gone at any time.
    /// </summary>
    internal static class FS
    {
        // The PlayerMovement lockers that take the control away.
        public const string LOCK_PAUSE = "Pause";
        /// <summary>
        /// The lockers below are only ever checked by key; the bool a locker maps to is never read.
        /// </summary>
        public const string LOCK_CUTSCENE = "Cutscene";
        public const string LOCK_FINISH = "Finish";
        public const string LOCK_SPECTATOR = "SpectatorFree";
        public const string LOCK_EMOTION_WHEEL = "EmotionWheel";
        public const string LOCK_TELEPORTING = "Teleporting";
        public const string LOCK_FREEZE = "Freeze";  // the LOCAL lock of our own Freeze effect

        /// <summary>
        /// Null if an Unity-wrapped object (a Mono, a GameObject) has been destroyed. Unity's own == treats a
        /// destroyed object as null, while a plain reference check does not - this turns it into a real null.
        /// </summary>
        public static T Live<T>(T o) where T : UnityEngine.Object => o != null ? o : null;

        // =====================================================================
        // Session - safe reads of the networking state, usable anywhere.
        // =====================================================================

        public static bool NetworkReady => SafeGet(() => CustomNetworkManager.Initialized, false);
        /// <summary>
        /// Each read falls back to false, so a missing or broken network layer reads as no session
        /// and as a guest.
        /// </summary>
        public static bool Connected => SafeGet(() => Mirror.NetworkClient.isConnected, false);
        public static bool IsHost => SafeGet(() => NetworkServer.active, false);
        /// <summary>
        /// The count is 0 before the network manager is initialised and when the read throws.
        /// </summary>
        public static int PlayerCount => SafeGet(() => CustomNetworkManager.Initialized ? CustomNetworkManager.Players.Count : 0, 0);

        /// <summary>
        /// An unknown count (0) counts as solo.
        /// </summary>
        public static bool IsMultiplayer => PlayerCount > 1;

        /// <summary>
        /// The == true turns a missing LobbyInfo into false, and SafeGet's default covers a
        /// throwing read.
        /// </summary>
        public static bool GameInProgress =>
            SafeGet(() => CustomNetworkManager.Initialized && CustomNetworkManager.LobbyInfo?.IsGameInProgress == true);

        /// <summary>The LOCAL NetworkPlayer - the one on NetworkClient.localPlayer.</summary>
        public static NetworkPlayer LocalNetworkPlayer =>
            SafeGet(() => Live(Mirror.NetworkClient.localPlayer) is { } p && p.TryGetComponent<NetworkPlayer>(out var np)
                ? Live(np) : null);

        /// <summary>
        /// The PlayerSystem on the local player's body.
        /// </summary>
        public static PlayerSystem Player
            => SafeGet(() => Live(LocalNetworkPlayer?.PlayerBody) is { } body
                && body.TryGetComponent<PlayerSystem>(out var ps) ? Live(ps) : null);

        // =====================================================================
        // The player's components.
        //
        // Every gameplay part of the player body is an entity component of the PlayerSystem.
        // =====================================================================

        /// <summary>
        /// A gameplay component of the player's body. Always looked up fresh, and null while there is no
        /// body, so every caller must handle a missing part.
        /// </summary>
        public static T Component<T>() where T : class, IPlayerComponent
            => SafeGet(() => Player is { } ps && ps.TryGetEntityComponent<T>(out var c) ? c : null);

        /// <summary>The player's movement - it holds the lockers that control how he can move at all.</summary>
        public static PlayerMovement Movement => Component<PlayerMovement>();

        /// <summary>The player's physics model.</summary>
        public static PlayerPhysicsModel Physics => Component<PlayerPhysicsModel>();

        /// <summary>
        /// The player's sounds. Sounds are not an entity component: they live on the network side of the player.
        /// </summary>
        public static Game.Network.Player.PlayerNetworkSounds Sounds
            => SafeGet(() => LocalNetworkPlayer is { } np
                && np.TryGetComponent<Game.Network.Player.PlayerNetworkSounds>(out var c) ? Live(c) : null);

        /// <summary>
        /// The player's particle effects (PlayerNetworkParticles) - like the sounds, on the network side.
        /// </summary>
        public static PlayerNetworkParticles Particles
            => SafeGet(() => LocalNetworkPlayer is { } np
                && np.TryGetComponent<PlayerNetworkParticles>(out var c) ? Live(c) : null);

        /// <summary>
        /// The cast to Vector3? lets the ?. chain give null without a body, rather than a zero
        /// position.
        /// </summary>
        public static Vector3? PlayerPosition => SafeGet(() => (Vector3?)Player?.transform.position);

        /// <summary>
        /// True while the player's movement is enabled - never true while there is no player to ask about.
        /// </summary>
        public static bool MovementEnabled =>
            Movement?.IsMovementEnabled == true;

        public static bool InRagdoll =>
            Movement?.InRagdoll == true;

        /// <summary>True while he is being sent back to a checkpoint.</summary>
        public static bool Teleporting =>
            Movement?.IsTeleporting == true;

        /// <summary>True while a cutscene is playing; without a player there is no cutscene.</summary>
        public static bool InCutscene =>
            Component<PlayerCutsceneHandler>()?.InCutscene == true;

        /// <summary>
        /// Did the player leave the intro? False without a player; true if the game's flag cannot be read.
        /// </summary>
        public static bool IntroFinished =>
            Component<PlayerStateController>() is { } c
                && (!TryGetField<bool>(c, "_unlocked", out var u) || u);

        /// <summary>
        /// Whether a locker of the player is set.
        /// </summary>
        public static bool HasLocker(string key)
        {
            // Component<T>() looks the part up again on every call, so it is read once and the
            // same object is used below.
            var movement = Movement;
            if (movement == null) return false;
            // A key counts as set whatever its bool value is. An unreadable or null dictionary
            // reads as no locker.
            return TryGetField<Dictionary<string, bool>>(movement, "_lockers", out var lockers)
                && lockers != null && lockers.ContainsKey(key);
        }

        /// <summary>"A,B,C" of the set lockers - for the diagnostics.</summary>
        public static string ActiveLockers
        {
            get
            {
                var movement = Movement;
                if (movement == null) return "";
                // Empty when there is no movement, the field can't be read, or nothing is locked;
                // Diagnostics then leaves out the brackets.
                if (!TryGetField<Dictionary<string, bool>>(movement, "_lockers", out var l) || l == null || l.Count == 0) return "";
                // Keys come in the dictionary's enumeration order, e.g. "Pause,Freeze".
                return string.Join(",", l.Keys);
            }
        }

        /// <summary>The pause-menu locker.</summary>
        public static bool Paused => HasLocker(LOCK_PAUSE);

        /// <summary>The player is spectating.</summary>
        public static bool Spectating => HasLocker(LOCK_SPECTATOR);

        /// <summary>Level finished.</summary>
        public static bool Finished => HasLocker(LOCK_FINISH);

        // =====================================================================
        // Level progress
        // =====================================================================

        /// <summary>
        /// How much of the level lies behind the player, 0-1 - negative while it cannot be said.
        /// GameTimelineSystem.Progress.
        /// </summary>
        public static float Progress => SafeGet(() => Find<GameTimelineSystem>()?.Progress ?? -1f, -1f);

        /// <summary>The game's system handler.</summary>
        public static SystemHandler Systems => Live(SystemHandler.Instance);

        /// <summary>A live Unity object of the given type (inactive ones included), or null.</summary>
        public static T Find<T>() where T : UnityEngine.Object
            => SafeGet(() => Live(UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include)));

        // =====================================================================
        // Consumables - the game's own items (ConsumableObject assets)
        // =====================================================================
        static ConsumableObject[] m_consumables;

        /// <summary>
        /// The game's consumables, loaded from resources/consumables once and kept. Each may carry the effect
        /// its pickup applies.
        /// </summary>
        public static ConsumableObject[] Consumables
        {
            get
            {
                // Only a non-empty result is kept, so an empty or failed load is tried again on
                // the next access.
                if (m_consumables is { Length: > 0 }) return m_consumables;
                try
                {
                    // The path is relative to a Resources folder, and the assets are loaded with
                    // their current state.
                    m_consumables = Resources.LoadAll<ConsumableObject>("consumables");
                    // An empty load logs nothing and is retried next time.
                    if (m_consumables.Length > 0)
                        CrowdControlMod.Instance?.Logger.LogInfo(
                            "[Crowd Control] Consumables: " + string.Join(", ",
                                m_consumables.Select(c => c.name + "(" + (c.Effect != null ? c.Effect.GetType().Name : "none") + ")")));
                }
                catch { m_consumables = Array.Empty<ConsumableObject>(); }
                // Never null: LoadAll gives an array, and a failure gives an empty one.
                return m_consumables;
            }
        }

        /// <summary>The game's consumable asset with that name, or null.</summary>
        public static ConsumableObject Consumable(string name)
            => Consumables.FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The prefab of a consumable - resources/consumables/&lt;name&gt;.
        /// </summary>
        public static GameObject SpawnablePrefab(string resourceName)
        {
            // The name is lower-cased first, so "Banana" loads "consumables/banana". An unknown
            // name gives null from Resources.Load, and a null name throws into the catch.
            try { return Resources.Load<GameObject>("consumables/" + resourceName.ToLowerInvariant()); }
            catch { return null; }
        }

        /// <summary>
        /// The first effect of the given type among the game's consumables.
        /// </summary>
        public static T GameEffect<T>() where T : PlayerEffectBase
            => Consumables.Select(c => c.Effect).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Spawns a prefab for everyone: on the host it is instantiated and NetworkServer.Spawn'ed.
        /// Does nothing on a guest.
        /// </summary>
        public static GameObject SpawnNetworked(GameObject prefab, Vector3 position)
        {
            // Only the server may spawn network objects with Mirror, so a guest always gets null.
            if (!IsHost) return null;
            try
            {
                // Until NetworkServer.Spawn runs, this copy exists on the host only.
                var go = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
                // The spawned body is made non-kinematic before it is spawned.
                if (go.TryGetComponent<Rigidbody>(out var rb)) rb.isKinematic = false;
                // This sends the object to every connected client; the prefab must carry a
                // NetworkIdentity that Mirror knows as spawnable.
                NetworkServer.Spawn(go);
                return go;
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance?.Logger.LogError($"[Crowd Control] Spawn of {prefab?.name} failed: {e}");
                return null;
            }
        }

        /// <summary>Removes a spawned object for everyone again - it must be one NetworkServer.Spawn gave us.</summary>
        public static void DestroyNetworked(GameObject go)
        {
            // Guests and objects that are already destroyed are ignored. Live is needed because a
            // destroyed object is not null to a reference check.
            if (!IsHost || Live(go) == null) return;
            // This destroys the object on the server and on every client.
            try { NetworkServer.Destroy(go); }
            catch (Exception e) { CrowdControlMod.Instance?.Logger.LogInfo($"[Crowd Control] Despawn skipped: {e.Message}"); }
        }

        // =====================================================================
        // Every player of the session - for the effects that affect ALL of them.
        //
        // RopeActionSync.Players holds the NetworkIdentity of the players in the level; spectators are skipped.
        // =====================================================================
        public static List<NetworkPlayer> AllPlayers()
        {
            // The list is never null; it is empty without a level.
            var result = new List<NetworkPlayer>();
            try
            {
                // Without the rope sync there is no level, so nobody is returned.
                if (Live(RopeActionSync.Instance) is not { } rope) return result;
                foreach (var id in rope.Players)
                {
                    // Identities of players who have left can linger as destroyed objects and are
                    // skipped.
                    var identity = Live(id);
                    if (identity == null) continue;
                    // Spectators are skipped by netId, so effects for everyone never reach them.
                    if (NetworkLobbyInfo.IsPlayerSpectator(identity.netId)) continue;
                    // Only identities with a live NetworkPlayer are added.
                    if (identity.TryGetComponent<NetworkPlayer>(out var np) && Live(np) != null)
                        result.Add(np);
                }
            }
            catch { /* no level loaded */ }
            return result;
        }

        // =====================================================================
        // Reflection - used where the game keeps a field non-public.
        // =====================================================================
        static readonly Dictionary<(Type, string), FieldInfo> m_fields = new();

        /// <summary>
        /// Results are cached per (type, name), misses included, so a missing field is searched for
        /// and warned about only once. The lock guards the shared cache against concurrent callers.
        /// </summary>
        static FieldInfo Field(Type type, string name)
        {
            lock (m_fields)
            {
                if (m_fields.TryGetValue((type, name), out var f)) return f;
                FieldInfo found = null;
                // GetField never returns a private field declared on a base type, even with
                // NonPublic, so the base classes are walked by hand.
                for (var t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (found == null)
                    CrowdControlMod.Instance?.Logger.LogWarning(
                        $"[Crowd Control] {type.Name}.{name} not found - the game may have changed.");
                // A null is cached too, so later lookups of a missing field return at once.
                return m_fields[(type, name)] = found;
            }
        }

        /// <summary>
        /// This returns false when the field is missing, the target is null, or the value is not a
        /// T. A null value or a float field read as int both fail.
        /// </summary>
        public static bool TryGetField<T>(object target, string name, out T value)
        {
            value = default;
            try
            {
                // The key is the runtime type, so a subclass gets its own cache entry.
                var f = Field(target.GetType(), name);
                if (f == null) return false;
                if (f.GetValue(target) is T t) { value = t; return true; }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// A value of the wrong type makes SetValue throw, which gives false.
        /// </summary>
        public static bool TrySetField<T>(object target, string name, T value)
        {
            try
            {
                var f = Field(target.GetType(), name);
                if (f == null) return false;
                f.SetValue(target, value);
                return true;
            }
            catch { return false; }
        }

        /// <summary>Multiplies a numeric field by factor; returns factor, or 0 if it could not be done.</summary>
        public static float ScaleField(object target, string name, float factor)
        {
            // Example: a field of 2 with factor 1.5 becomes 3, and 1.5 is returned.
            if (!TryGetField<float>(target, name, out var v)) return 0;
            return TrySetField<float>(target, name, v * factor) ? factor : 0;
        }

        /// <summary>Runs a read of the game; the game's state is Unity-wrapped and can be gone at any time.</summary>
        static T SafeGet<T>(Func<T> read, T fallback = default)
        {
            // Any exception, including those from destroyed Unity objects, gives the fallback.
            try { return read(); }
            catch { return fallback; }
        }

        /// <summary>Short state dump for the log.</summary>
        public static string Diagnostics
        {
            get
            {
                try
                {
                    if (!Connected) return "no session";
                    var prefix = IsHost ? "host" : "guest";
                    // "loading" means a body exists but its movement is not enabled yet.
                    var pc = Player == null ? "no body" : MovementEnabled ? "up" : "loading";
                    var l = ActiveLockers;
                    // Example: "host 2p up ragdoll 45% [Pause]" for a progress of 0.45; a negative
                    // progress leaves the percentage out.
                    return $"{prefix} {PlayerCount}p {pc}{(InRagdoll ? " ragdoll" : "")}"
                        + (Progress is var pr && pr >= 0 ? $" {pr * 100f:0}%" : "")
                        + (l.Length > 0 ? " [" + l + "]" : "");
                }
                catch { return "?"; }
            }
        }

    }
}
