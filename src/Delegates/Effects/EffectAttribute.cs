using System;

namespace CrowdControl.Delegates.Effects
{
    /// <summary>
    /// Names an effect class's code. A duration in seconds makes it a timed effect, and two effects
    /// that share a tag never run at the same time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EffectAttribute : Attribute
    {
        public EffectAttribute(string code, float duration = 0, params string[] tags)
        {
            Code = code;
            Duration = duration;
            Tags = tags;
        }

        public string Code { get; }
        public float Duration { get; }
        public string[] Tags { get; }
    }
}
