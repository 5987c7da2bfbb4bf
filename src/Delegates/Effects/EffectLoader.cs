/*
 * Builds the table that Scheduler.Handle looks each request's code up in: the constructor scans
 * this assembly once, creates one instance of each concrete Effect class that carries an
 * EffectAttribute, and files it under that attribute's code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CrowdControl.Delegates.Effects
{
    /// <summary>Creates every effect class of the pack that carries an <see cref="EffectAttribute"/>.</summary>
    public class EffectLoader
    {
        public Dictionary<string, Effect> Effects { get; } = new Dictionary<string, Effect>();

        public EffectLoader(CrowdControlMod mod, NetworkClient client)
        {
            foreach (var type in typeof(EffectLoader).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(Effect).IsAssignableFrom(type)) continue;
                var attribute = type.GetCustomAttribute<EffectAttribute>();
                if (attribute == null) continue;
                // Each class needs a constructor taking (CrowdControlMod, NetworkClient), or
                // CreateInstance throws; two classes with one code leave only the one GetTypes
                // lists last.
                Effects[attribute.Code] = (Effect)Activator.CreateInstance(type, mod, client);
            }
        }
    }
}
