// Stand-in for the Mirror networking library: the session flags that the game stand-in's level sets, the local
// player, and the server's spawn and destroy, which print what they do.
using System;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        public static bool isConnected { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }

        public static void Spawn(GameObject obj) => Console.WriteLine($"[Mirror] Spawned {obj.name} at {obj.transform.position}");

        public static void Destroy(GameObject obj)
        {
            Console.WriteLine($"[Mirror] Destroyed {obj.name}");
            UnityEngine.Object.Destroy(obj);
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
    }
}
