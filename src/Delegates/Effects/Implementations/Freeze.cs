using System.Collections.Generic;
using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Holds the player's own Freeze locker for the duration, which takes the control away like
    /// the game's other lockers; the cleanup registry takes it out again.
    /// </summary>
    // [effect] freeze — The player is frozen in place.
    [Effect("freeze", 10)]
    public class Freeze : PlayerEffect
    {
        private const string CLEANUP_KEY = "freeze";

        public Freeze(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var blockers = Blocked();
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            if (!FS.TryGetField(FS.Movement, "_lockers", out Dictionary<string, bool> lockers) || lockers == null)
                return EffectResponse.Failure(request.id, "The game has changed and this effect can't find what it needs.");

            lockers[FS.LOCK_FREEZE] = true;
            EffectCleanup.Register(CLEANUP_KEY, () => lockers.Remove(FS.LOCK_FREEZE));
            Mod.ShowGameUiMessage("The player froze!");
            return Success(request);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            EffectCleanup.Complete(CLEANUP_KEY);
            return EffectResponse.Finished(request.id);
        }
    }
}
