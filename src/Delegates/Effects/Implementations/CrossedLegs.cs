using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Crossed legs: sets <see cref="InputPatches.SwapLegs"/> for the duration; the cleanup
    /// registry clears it again when the effect stops.
    /// </summary>
    // [effect] crossed_legs — legs in a pickle!
    [Effect("crossed_legs", 30)]
    public class CrossedLegs : PlayerEffect
    {
        private const string CLEANUP_KEY = "crossed_legs";

        public CrossedLegs(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var blockers = Blocked();
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            InputPatches.SwapLegs = true;
            // The reset is registered under a key so that Stop can undo the flag by key alone,
            // with no reference to this lambda.
            EffectCleanup.Register(CLEANUP_KEY, () => InputPatches.SwapLegs = false);
            Mod.ShowGameUiMessage("The player's legs got crossed!");
            return Success(request);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // This runs the reset registered in Start, and the key string must match that
            // registration.
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }
    }
}
