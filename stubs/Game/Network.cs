// Stand-in for the game's own assembly: its network side (Game.Network, Game.Network.Player) - the session, the
// network players, the rope that lists everyone, the input system - and the bomb (FriendlySteps). Each call that
// changes the game's state prints one line starting with "[Game] ".
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Player;
using Mirror;
using UnityEngine;

namespace Game.Network
{
    public static class CustomNetworkManager
    {
        public static bool Initialized { get; internal set; }
        public static List<NetworkPlayer> Players { get; internal set; } = new();
        public static NetworkLobbyInfo LobbyInfo { get; internal set; }
    }

    public class NetworkLobbyInfo
    {
        public bool IsGameInProgress { get; internal set; }

        /// <summary>Nobody spectates in the stand-in's level.</summary>
        public static bool IsPlayerSpectator(uint netId) => false;
    }

    public class NetworkPlayer : NetworkBehaviour
    {
        public GameObject PlayerBody { get; internal set; }
        public bool IsLocalPlayer { get; internal set; }

        public void CmdAddImpulseToModel(NetworkIdentity target, Vector3 impulse)
            => Console.WriteLine($"[Game] Impulse {impulse} on player {target.netId}");
    }

    public class RopeActionSync : MonoBehaviour
    {
        public static RopeActionSync Instance { get; private set; }

        public List<NetworkIdentity> Players { get; } = new();

        void Awake() => Instance = this;
    }

    public class PlayerNetworkParticles : MonoBehaviour { }

    /// <summary>The game's input, read from the engine's keyboard and mouse.</summary>
    public static class NInputSystem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetMouseButton(int pointer) => pointer switch
        {
            0 => Input.GetKeyDown(KeyCode.Mouse0),
            1 => Input.GetKeyDown(KeyCode.Mouse1),
            _ => false
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetLeftStickDirection()
        {
            var direction = Vector3.zero;
            if (Input.GetKeyDown(KeyCode.W)) direction += new Vector3(0f, 0f, 1f);
            if (Input.GetKeyDown(KeyCode.S)) direction += new Vector3(0f, 0f, -1f);
            if (Input.GetKeyDown(KeyCode.A)) direction += new Vector3(-1f, 0f, 0f);
            if (Input.GetKeyDown(KeyCode.D)) direction += new Vector3(1f, 0f, 0f);
            return direction;
        }
    }
}

namespace Game.Network.Player
{
    public class PlayerNetworkSounds : MonoBehaviour { }
}

namespace FriendlySteps
{
    /// <summary>A lit bomb: the fuse burns down, it explodes, and the cool-down counts up from then on.</summary>
    public class NetworkBomb : NetworkBehaviour
    {
        float _fuse = 1.5f;
        float _coolDown;
        bool _exploded;

        void Update()
        {
            if (_exploded)
            {
                _coolDown += Time.deltaTime;
                return;
            }
            if ((_fuse -= Time.deltaTime) > 0f) return;
            _exploded = true;
            Console.WriteLine($"[Game] {gameObject.name} explodes at {transform.position}");
            var player = FindFirstObjectByType<PlayerSystem>(FindObjectsInactive.Exclude);
            if (player != null && player.TryGetEntityComponent<PlayerMovement>(out var movement))
                movement.ActivateRagdoll();
        }
    }
}
