// Stand-in for the game's own assembly: the player (Game.Player) - the PlayerSystem on the body with its entity
// components, the consumables and their buffs, the checkpoint teleporter, the wardrobe and each network player's
// skin and colour. Each call that changes the game's state prints one line starting with "[Game] ".
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Network;
using Mirror;
using UnityEngine;

namespace Game.Player
{
    public interface IPlayerComponent { }

    /// <summary>The player's body: holds the entity components and ticks them each frame.</summary>
    public class PlayerSystem : MonoBehaviour
    {
        readonly PlayerMovement _movement = new();
        readonly PlayerVomitController _vomit = new();
        IPlayerComponent[] _components;

        void Awake() => _components = new IPlayerComponent[]
        {
            _movement, new PlayerPhysicsModel(), new PlayerCutsceneHandler(), new PlayerStateController(),
            new PlayerInteractableHandler(), _vomit
        };

        void Update()
        {
            _movement.Tick(Time.deltaTime);
            _vomit.Tick(Time.deltaTime);
        }

        public bool TryGetEntityComponent<T>(out T component) where T : class, IPlayerComponent
        {
            component = _components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    // The camera, legs and intro that read these fields are left out; the plug-in reaches them by reflection.
#pragma warning disable CS0414

    public class PlayerMovement : IPlayerComponent
    {
        // Whoever takes the control away holds a locker under its own key ("Pause", "Cutscene", ...).
        Dictionary<string, bool> _lockers = new();
        float _legTargetDeviation = 1f;
        float _cameraDistance = 4f;
        float _mouseSensetivityMultiplier = 1f;
        float _ragdollLeft, _teleportLeft;

        /// <summary>True once the level has loaded, whatever lockers are held.</summary>
        public bool IsMovementEnabled { get; internal set; }
        public bool InRagdoll { get; private set; }
        public bool IsTeleporting { get; private set; }

        public void ActivateRagdoll()
        {
            InRagdoll = true;
            _ragdollLeft = 3f;
            Console.WriteLine("[Game] The player falls over (ragdoll)");
        }

        internal bool HasLocker(string key) => _lockers.ContainsKey(key);

        internal void AddLocker(string key)
        {
            _lockers[key] = true;
            Console.WriteLine($"[Game] Locker {key} added");
        }

        internal void RemoveLocker(string key)
        {
            if (_lockers.Remove(key)) Console.WriteLine($"[Game] Locker {key} removed");
        }

        internal void Teleport(float seconds)
        {
            IsTeleporting = true;
            _teleportLeft = seconds;
        }

        internal void Tick(float deltaTime)
        {
            if (InRagdoll && (_ragdollLeft -= deltaTime) <= 0f)
            {
                InRagdoll = false;
                Console.WriteLine("[Game] The player gets up");
            }
            if (IsTeleporting && (_teleportLeft -= deltaTime) <= 0f) IsTeleporting = false;
            if (!IsMovementEnabled || InRagdoll || _lockers.Count > 0) return;

            if (NInputSystem.GetMouseButton(0)) Console.WriteLine("[Game] left leg steps");
            if (NInputSystem.GetMouseButton(1)) Console.WriteLine("[Game] right leg steps");
            var stick = NInputSystem.GetLeftStickDirection();
            if (stick == Vector3.zero) return;
            var way = Mathf.Abs(stick.z) >= Mathf.Abs(stick.x)
                ? (stick.z > 0f ? "forward" : "back")
                : (stick.x > 0f ? "right" : "left");
            Console.WriteLine($"[Game] The player walks {way}");
        }
    }

    public class PlayerStateController : IPlayerComponent
    {
        // False while the intro still holds the player.
        bool _unlocked = true;
    }

#pragma warning restore CS0414

    public class PlayerPhysicsModel : IPlayerComponent
    {
        public void AddImpulse(Vector3 impulse) => Console.WriteLine($"[Game] Impulse {impulse} on the player");
    }

    public class PlayerCutsceneHandler : IPlayerComponent
    {
        public bool InCutscene { get; internal set; }
    }

    public class PlayerInteractableHandler : IPlayerComponent
    {
        Interactable _currentInteractable;

        internal void Hold(Interactable item) => _currentInteractable = item;

        public void Drop(bool inCache, bool stacked)
        {
            if (_currentInteractable == null || !_currentInteractable.CanDrop) return;
            Console.WriteLine($"[Game] The player dropped {_currentInteractable.name}");
            _currentInteractable = null;
        }
    }

    /// <summary>Once the meter is full the player throws up for a while; then it is empty again.</summary>
    public class PlayerVomitController : IPlayerComponent
    {
        float _maxVomit = 100f;
        float _currentVomit;
        float _vomitLeft;

        public bool IsVomitState { get; private set; }

        internal void Tick(float deltaTime)
        {
            if (IsVomitState && (_vomitLeft -= deltaTime) <= 0f)
            {
                IsVomitState = false;
                _currentVomit = 0f;
            }
            else if (!IsVomitState && _currentVomit >= _maxVomit)
            {
                IsVomitState = true;
                _vomitLeft = 2f;
                Console.WriteLine("[Game] The player throws up");
            }
        }
    }

    public class Interactable : MonoBehaviour
    {
        public bool CanDrop { get; internal set; } = true;
    }

    public class SystemHandler : MonoBehaviour
    {
        public static SystemHandler Instance { get; private set; }

        void Awake() => Instance = this;
    }

    /// <summary>A timed buff that a consumable gives.</summary>
    public class PlayerEffectBase : ScriptableObject
    {
        public virtual void StartExecute(SystemHandler handler) => Console.WriteLine($"[Game] {name} started");
        public virtual void UpdateEffect(SystemHandler handler, float deltaTime) { }
        public virtual void StopExecute(SystemHandler handler) => Console.WriteLine($"[Game] {name} stopped");
    }

    public class EnergyDrinkEffect : PlayerEffectBase { }
    public class IntoxicationEffect : PlayerEffectBase { }
    public class ChiliEffect : PlayerEffectBase { }
    public class FartEffect : PlayerEffectBase { }
    public class BigHeadEffect : PlayerEffectBase { }

    /// <summary>An item to eat or drink; Effect is null for one that does nothing.</summary>
    public class ConsumableObject : ScriptableObject
    {
        public PlayerEffectBase Effect;
    }

    /// <summary>Sends the local player back to the checkpoint (this object's position).</summary>
    public class PlayerTeleporter : MonoBehaviour
    {
        public void ResetPlayer(float delay, int checkpointIndex, bool instant)
        {
            var player = FindFirstObjectByType<PlayerSystem>(FindObjectsInactive.Exclude);
            if (player == null || !player.TryGetEntityComponent<PlayerMovement>(out var movement)) return;
            movement.Teleport(1f);
            player.transform.position = transform.position;
            Console.WriteLine($"[Game] The player is reset to the checkpoint at {transform.position}");
        }
    }

    public enum SkinElementType { Hat, Hair, Top }

    public class SkinElementOption
    {
        public bool IsUnlocked;
        public int ColorOptionCount = 1;
    }

    public class SkinElementSet
    {
        public Dictionary<SkinElementType, List<SkinElementOption>> Elements { get; } = new();
    }

    /// <summary>The wardrobe: the options for each skin slot.</summary>
    public class PlayerSkinSystem : MonoBehaviour
    {
        public SkinElementSet SkinElements { get; internal set; }
    }

    /// <summary>What a player wears: per slot (a SkinElementType), the element and its colour option.</summary>
    public class PlayerNetworkSkin : NetworkBehaviour
    {
        readonly Dictionary<int, Vector2Int> _worn = new() { [0] = default, [1] = default, [2] = default };

        public IEnumerable<KeyValuePair<int, Vector2Int>> GetCurrentSkinElements() => _worn.ToList();

        /// <summary>Wears an unlocked option of the wardrobe in one of its colours, or no hat (element -1).</summary>
        public bool TryApplySkin(int slot, int element, int color)
        {
            var type = (SkinElementType)slot;
            var options = FindFirstObjectByType<PlayerSkinSystem>(FindObjectsInactive.Include)?.SkinElements?.Elements;
            if (options == null || !options.TryGetValue(type, out var list)) return false;
            var ok = element == -1
                ? type == SkinElementType.Hat && color == 0
                : element >= 0 && element < list.Count && list[element] is { IsUnlocked: true } option
                    && color >= 0 && color < Math.Max(1, option.ColorOptionCount);
            if (!ok) return false;
            _worn[slot] = new Vector2Int(element, color);
            Console.WriteLine(element == -1
                ? $"[Game] Player {netIdentity.netId} wears no {type}"
                : $"[Game] Player {netIdentity.netId} wears {type} {element} (colour {color})");
            return true;
        }
    }

    public class PlayerNetworkColor : NetworkBehaviour
    {
        public int Color { get; internal set; }

        public int GetAvailableColorCount() => 6;

        /// <summary>Takes any colour, even another player's.</summary>
        public bool TryApplyCheatColor(int color, out string error)
        {
            error = color < 0 || color >= GetAvailableColorCount() ? $"There is no colour {color}." : null;
            if (error != null) return false;
            Console.WriteLine($"[Game] Player {netIdentity.netId} colour {Color} -> {color}");
            Color = color;
            return true;
        }
    }
}
