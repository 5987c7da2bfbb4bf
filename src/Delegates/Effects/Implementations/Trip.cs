using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Knocks the player into ragdoll.
    /// </summary>
    // [effect] trip — The player's body goes ragdoll.
    [Effect("trip")]
    public class Trip : PlayerEffect
    {
        public Trip(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Any blocker reason goes back as a retry rather than a failure, so the request can be
            // tried again later.
            var blockers = Blocked(requireGround: true);
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);
            FS.Movement.ActivateRagdoll();
            Mod.ShowGameUiMessage("Whoops.");
            return Success(request);
        }
    }
}
