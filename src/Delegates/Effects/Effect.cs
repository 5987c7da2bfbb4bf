using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects
{
    /// <summary>Where an effect can run in an online session.</summary>
    public enum OnlineSupport
    {
        Supported,
        Unsupported,
        HostOnly
    }

    /// <summary>Whom an effect is meant for: the local player, or everyone in the session.</summary>
    public enum EffectAudience
    {
        Local,
        Everyone
    }

    /// <summary>Marks an effect that is refused in a multiplayer session.</summary>
    public interface ISoloOnlyEffect
    {
    }

    /// <summary>
    /// One effect of the pack. The Scheduler starts it for a request; an effect whose attribute has a
    /// duration then gets Tick every frame and Stop when its time is up.
    /// </summary>
    public abstract class Effect
    {
        protected Effect(CrowdControlMod mod, NetworkClient client)
        {
            Mod = mod;
        }

        public CrowdControlMod Mod { get; }

        public virtual OnlineSupport OnlineSupport => OnlineSupport.Supported;

        public virtual EffectAudience Audience => EffectAudience.Local;

        public abstract EffectResponse Start(EffectRequest request);

        /// <summary>A non-null answer ends a running effect early.</summary>
        public virtual EffectResponse Tick(EffectRequest request) => null;

        public virtual EffectResponse Stop(EffectRequest request) => EffectResponse.Finished(request.id);
    }
}
