using ConnectorLib.JSON;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    public abstract class PlayerEffect : Effect
    {
        protected PlayerEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        public override OnlineSupport OnlineSupport => OnlineSupport.Supported;

        /// <summary>
        /// Returns null when the effect may run, otherwise a reason shown to the viewer. Checks run
        /// in order, so a missing player is reported before movement or ragdoll state.
        /// </summary>
        protected static string Blocked(bool requireGround = false)
        {
            // return a reason if the player is in a weird state
            if (FS.Player == null) return "The player isn't in a level right now.";
            if (!FS.MovementEnabled) return "The player isn't on their feet yet.";
            // Only effects that knock the player down pass requireGround, so others still run while
            // ragdolled.
            if (requireGround && FS.InRagdoll) return "The player is already on the floor.";
            return null;
        }

        protected static EffectResponse Success(EffectRequest request) =>
            new EffectResponse(request.id, EffectStatus.Success);
    }
}
