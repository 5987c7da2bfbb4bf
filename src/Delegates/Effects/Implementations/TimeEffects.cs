/*
 * Declares two TimeScaleEffect subclasses that differ only in their effect id, Scale value and
 * Message. The shared base class is what reads Scale.
 */
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Both attributes list the same two ids after the number, so SlowMotion and FastForward carry
    /// an identical id list.
    /// </summary>
    [EffectAttribute("slow_motion", 20f, "slow_motion", "fast_forward")]
    public class SlowMotion : TimeScaleEffect
    {
        public SlowMotion(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override float Scale => 0.5f;
        protected override string Message => "Slow motion...";
    }
    [EffectAttribute("fast_forward", 20f, "slow_motion", "fast_forward")]
    public class FastForward : TimeScaleEffect
    {
        public FastForward(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override float Scale => 1.6f;
        protected override string Message => "Fast forward!";
    }
}
