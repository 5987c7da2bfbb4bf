/*
 * Declares five crowd-control effects, each pairing an effect id and a number from EffectAttribute
 * with a game buff type. The buff type is passed as the type argument of GameBuffEffect. Every
 * class only forwards mod and client to the base constructor and overrides Message. Applying the
 * buff, and any use of the attribute's number, is therefore left to GameBuffEffect.
 */
using Game.Player;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Adding another buff follows the same pattern: an attribute with a new id, a GameBuffEffect
    /// type argument naming the buff, the pass-through constructor and a Message.
    /// </summary>
    [EffectAttribute("energy_drink", 20f)]
    public class EnergyDrink : GameBuffEffect<EnergyDrinkEffect>
    {
        public EnergyDrink(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override string Message => "Someone bought the player an energy drink!";
    }
    [EffectAttribute("another_round", 30f)]
    public class AnotherRound : GameBuffEffect<IntoxicationEffect>
    {
        public AnotherRound(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override string Message => "Someone bought the player another round!";
    }
    [EffectAttribute("hot_chili", 15f)]
    public class HotChili : GameBuffEffect<ChiliEffect>
    {
        public HotChili(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override string Message => "Someone fed the player a chili!";
    }
    [EffectAttribute("gassy", 20f)]
    public class Gassy : GameBuffEffect<FartEffect>
    {
        public Gassy(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override string Message => "The player had something that disagreed with them...";
    }
    [EffectAttribute("big_head", 30f)]
    public class BigHead : GameBuffEffect<BigHeadEffect>
    {
        public BigHead(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }
        protected override string Message => "The player's head got big!";
    }
}
