using ConnectorLib.JSON;
using Game.Player;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Forces a drop of whatever the player is currently holding, if it can be dropped.
    /// </summary>
    // [effect] butterfingers — Fingers wide open!
    [Effect("butterfingers")]
    public class Butterfingers : PlayerEffect
    {
        public Butterfingers(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var blockers = Blocked();
            if (blockers != null) return EffectResponse.Retry(request.id, blockers);

            // Unlike the checks below, a missing handler fails the request instead of retrying it.
            var handler = FS.Component<PlayerInteractableHandler>();
            if (handler == null)
                return EffectResponse.Failure(request.id, "The player has no hands to fumble with.");

            // Instantaneous, like the impulse effects: nothing to lease or restore.
            if (!FS.TryGetField(handler, "_currentInteractable", out Interactable held) || FS.Live(held) == null)
                return EffectResponse.Retry(request.id, "The player isn't holding anything.");
            // This is reached only with a live held item, and an item that refuses dropping is
            // retried later rather than failed.
            if (!held.CanDrop)
                return EffectResponse.Retry(request.id, "The player is holding something that can't be dropped.");

            handler.Drop(inCache: true, stacked: false);
            Mod.ShowGameUiMessage("Butterfingers!");
            return Success(request);
        }
    }
}
