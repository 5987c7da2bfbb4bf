// Stand-in for the game's own assembly: the camera's field-of-view leases (Game.Settings.Examples), the level's
// timeline and lighting (Game.Timeline, Game.World), and Game.Level, which puts the game's assets into Resources
// and builds one plain level as a session. Each call that changes the game's state prints one line starting with
// "[Game] ".
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Network;
using Game.Network.Player;
using Game.Player;
using Game.Settings.Examples;
using Game.Timeline;
using Game.World;
using FriendlySteps;
using Mirror;
using UnityEngine;

namespace Game.Settings.Examples
{
    /// <summary>Extra field of view, each lease held under a key.</summary>
    public static class CameraStatsChanger
    {
        static readonly Dictionary<string, float> s_additional = new();

        /// <summary>The camera's field of view: 70 degrees plus every lease.</summary>
        public static float FieldOfView => 70f + s_additional.Values.Sum();

        public static void AddAdditional(string key, float degrees)
        {
            s_additional[key] = degrees;
            Console.WriteLine($"[Game] FOV lease {key} +{degrees:0.##} (FOV {FieldOfView:0.##})");
        }

        public static void RemoveAdditional(string key)
        {
            if (s_additional.Remove(key)) Console.WriteLine($"[Game] FOV lease {key} removed (FOV {FieldOfView:0.##})");
        }

        internal static void Clear() => s_additional.Clear();
    }
}

namespace Game.Timeline
{
    public class GameTimelineSystem : MonoBehaviour
    {
        /// <summary>How far along the level the players are: 0 at the start, 1 at the finish.</summary>
        public float Progress { get; internal set; }
    }

    /// <summary>The lighting that holds from this point of the level (its Progress, 0-1) on.</summary>
    public class EnvironmentPoint : MonoBehaviour
    {
        public EnvironmentSettings Settings;
        public float Progress;
    }
}

namespace Game.World
{
    public class EnvironmentSettings : ScriptableObject
    {
        public Color AmbientColor;
    }

    /// <summary>Lights the level from its environment points, unless an override is set.</summary>
    public class EnvironmentController : MonoBehaviour
    {
        EnvironmentSettings _currentSettings;
        EnvironmentSettings _override;

        void Awake() => _currentSettings = SettingsAt(0f);

        /// <summary>The settings of the last point at or before the progress (else of the first point).</summary>
        static EnvironmentSettings SettingsAt(float progress)
        {
            var points = FindObjectsByType<EnvironmentPoint>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(p => p.Settings != null).OrderBy(p => p.Progress).ToList();
            return (points.LastOrDefault(p => p.Progress <= progress) ?? points.FirstOrDefault())?.Settings;
        }

        public void SetWorkshopOverride(EnvironmentSettings settings)
        {
            _override = settings;
            _currentSettings = settings;
            Console.WriteLine($"[Game] Lighting override set to {settings?.name}");
        }

        /// <summary>Drops the override; the lighting stays until the environment is updated.</summary>
        public void ClearWorkshopOverride()
        {
            _override = null;
            Console.WriteLine("[Game] Lighting override cleared");
        }

        public void UpdateEnvironment(float progress)
        {
            var settings = _override ?? SettingsAt(progress);
            if (settings == _currentSettings) return;
            _currentSettings = settings;
            Console.WriteLine($"[Game] Lighting set to {settings?.name} for progress {progress:0.00}");
        }

        public void RestoreDefaultSettings()
        {
            _override = null;
            _currentSettings = SettingsAt(0f);
            Console.WriteLine($"[Game] Lighting restored to {_currentSettings?.name}");
        }
    }
}

namespace Game
{
    /// <summary>
    /// One plain level, as a session: the network players (the first is the local one, with a body), the rope,
    /// the wardrobe, a checkpoint, the timeline, a day and a night lighting point and the system handler.
    /// </summary>
    public static class Level
    {
        static bool s_assetsAdded;
        static NetworkPlayer s_local;

        // The local player's movement; null without a level.
        static PlayerMovement Movement => s_local != null && s_local.PlayerBody is { } b && b != null
            && b.TryGetComponent<PlayerSystem>(out var ps) && ps.TryGetEntityComponent<PlayerMovement>(out var m) ? m : null;

        /// <summary>Clears the engine and loads the level with that many players, the first one local.</summary>
        public static void Load(int players = 1, bool host = true)
        {
            EngineLoop.Clear();
            AddAssets();
            CameraStatsChanger.Clear();
            players = Math.Max(1, players);

            var rope = new GameObject("RopeActionSync").AddComponent<RopeActionSync>();
            var networkPlayers = new List<NetworkPlayer>();
            for (var i = 1; i <= players; i++)
            {
                var go = new GameObject($"Player {i}");
                var identity = go.AddComponent<NetworkIdentity>();
                identity.netId = (uint)i;
                var player = go.AddComponent<NetworkPlayer>();
                player.IsLocalPlayer = i == 1;
                go.AddComponent<PlayerNetworkSounds>();
                go.AddComponent<PlayerNetworkParticles>();
                go.AddComponent<PlayerNetworkSkin>();
                go.AddComponent<PlayerNetworkColor>().Color = (i - 1) % 6;
                rope.Players.Add(identity);
                networkPlayers.Add(player);
            }
            s_local = networkPlayers[0];
            s_local.PlayerBody = new GameObject("PlayerBody");
            var system = s_local.PlayerBody.AddComponent<PlayerSystem>();
            system.TryGetEntityComponent<PlayerInteractableHandler>(out var hands);
            hands.Hold(new GameObject("Lantern").AddComponent<Interactable>());

            var wardrobe = new SkinElementSet();
            wardrobe.Elements[SkinElementType.Hat] = Options((true, 3), (true, 1), (false, 2), (true, 2));
            wardrobe.Elements[SkinElementType.Hair] = Options((true, 4), (true, 1), (false, 1));
            wardrobe.Elements[SkinElementType.Top] = Options((true, 2), (true, 3), (false, 1));
            new GameObject("PlayerSkinSystem").AddComponent<PlayerSkinSystem>().SkinElements = wardrobe;
            new GameObject("Checkpoint").AddComponent<PlayerTeleporter>();
            new GameObject("GameTimelineSystem").AddComponent<GameTimelineSystem>();
            AddPoint("Day", new Color(1f, 0.95f, 0.85f), 0f);
            AddPoint("Night", new Color(0.1f, 0.12f, 0.25f), 0.5f);
            new GameObject("EnvironmentController").AddComponent<EnvironmentController>();
            new GameObject("SystemHandler").AddComponent<SystemHandler>();

            CustomNetworkManager.Players = networkPlayers;
            CustomNetworkManager.LobbyInfo = new NetworkLobbyInfo { IsGameInProgress = true };
            CustomNetworkManager.Initialized = true;
            NetworkClient.isConnected = true;
            NetworkClient.localPlayer = s_local.netIdentity;
            NetworkServer.active = host;
            system.TryGetEntityComponent<PlayerMovement>(out var movement);
            movement.IsMovementEnabled = true;
            Console.WriteLine($"[Game] Level loaded: {players} player(s), {(host ? "host" : "guest")}");
        }

        /// <summary>Opens or closes the pause menu, which holds the local player's "Pause" locker.</summary>
        public static void TogglePause()
        {
            if (Movement is not { } movement) return;
            if (movement.HasLocker("Pause")) movement.RemoveLocker("Pause");
            else movement.AddLocker("Pause");
        }

        static List<SkinElementOption> Options(params (bool unlocked, int colors)[] options) => options
            .Select(o => new SkinElementOption { IsUnlocked = o.unlocked, ColorOptionCount = o.colors }).ToList();

        static void AddPoint(string name, Color ambient, float progress)
        {
            var point = new GameObject(name).AddComponent<EnvironmentPoint>();
            point.Settings = new EnvironmentSettings { name = name, AmbientColor = ambient };
            point.Progress = progress;
        }

        /// <summary>The game's consumables and their prefabs, and the dynamite, put into Resources once.</summary>
        static void AddAssets()
        {
            if (s_assetsAdded) return;
            s_assetsAdded = true;
            var effects = new Dictionary<string, PlayerEffectBase>
            {
                ["EnergyDrink"] = new EnergyDrinkEffect(), ["BeerBuff"] = new IntoxicationEffect(),
                ["Chili"] = new ChiliEffect(), ["Burger"] = new FartEffect(), ["Mushroom"] = new BigHeadEffect()
            };
            foreach (var item in effects.Keys.Concat(new[] { "Cigar", "IceCream", "Marshmallow" }))
            {
                var effect = effects.GetValueOrDefault(item);
                if (effect != null) effect.name = effect.GetType().Name;
                Resources.Add("consumables/" + item, new ConsumableObject { name = item, Effect = effect });
                Resources.Add("consumables/" + item.ToLowerInvariant(), Prefab(item));
            }
            var dynamite = Prefab("Dynamite");
            dynamite.AddComponent<NetworkBomb>();
            Resources.Add("consumables/dynamite", dynamite);
        }

        static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<NetworkIdentity>();
            return prefab;
        }
    }
}
