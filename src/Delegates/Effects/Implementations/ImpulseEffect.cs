using ConnectorLib.JSON;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Effects that one-shot the character body with a physical impulse
    /// (<see cref="Game.Player.PlayerPhysicsModel.AddImpulse"/>). Instantaneous: nothing to
    /// lease, cancel or revert.
    /// </summary>
    public abstract class ImpulseEffect : PlayerEffect
    {
        protected abstract Vector3 Impulse { get; }
        protected abstract string  Message { get; }

        protected ImpulseEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var blockers = Blocked(requireGround: true);
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            // A null physics model is reported as "not ready" and retried instead of failed.
            var physics = FS.Physics;
            if (physics == null) return EffectResponse.Retry(request.id, "The player's body isn't ready.");

            // Impulse is read once per request, so subclasses that randomize it roll a fresh
            // vector each time.
            physics.AddImpulse(Impulse);
            Mod.ShowGameUiMessage(Message);
            return Success(request);
        }
    }
}
