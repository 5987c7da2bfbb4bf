using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConnectorLib.JSON;
using CrowdControl.Delegates.Effects;

namespace CrowdControl
{
    /// <summary>
    /// Acts on the client app's effect requests on the game's thread: refuses what the game can't
    /// take right now, starts the rest, and keeps the timed ones running until their time is up.
    /// </summary>
    public class Scheduler
    {
        class RunningEffect
        {
            public Effect Effect;
            public EffectRequest Request;
            public EffectAttribute Attribute;
            public float Remaining;
        }

        readonly CrowdControlMod m_mod;
        readonly NetworkClient m_client;
        /// <summary>Filled by the client's reader thread, emptied by Tick on the game's thread.</summary>
        readonly ConcurrentQueue<EffectRequest> m_requests = new ConcurrentQueue<EffectRequest>();
        readonly List<RunningEffect> m_running = new List<RunningEffect>();

        public Scheduler(CrowdControlMod mod, NetworkClient client)
        {
            m_mod = mod;
            m_client = client;
        }

        /// <summary>Takes a request from any thread; the next Tick acts on it.</summary>
        public void Enqueue(EffectRequest request) => m_requests.Enqueue(request);

        public void Tick()
        {
            while (m_requests.TryDequeue(out var request))
                m_client.Send(Handle(request));
            foreach (var running in m_running.ToList())
                Advance(running);
        }

        /// <summary>Stops every running effect and reports each as finished, with the reason.</summary>
        public void StopAll(string reason)
        {
            var running = m_running.ToList();
            m_running.Clear();
            foreach (var r in running)
            {
                Stop(r);
                m_client.Send(EffectResponse.Finished(r.Request.id, reason));
            }
        }

        EffectResponse Handle(EffectRequest request)
        {
            if (request.code == null || !m_mod.EffectLoader.Effects.TryGetValue(request.code, out var effect))
            {
                Log($"Unknown effect \"{request.code}\" requested.");
                return EffectResponse.Unavailable(request.id, $"There is no effect \"{request.code}\" in this game.");
            }

            var name = EffectNames.Describe(request.code);
            var state = m_mod.GameStateManager;
            if (!state.IsEffectAvailable(effect, out var reason))
            {
                Log($"{name} is not available: {reason}");
                return EffectResponse.Unavailable(request.id, reason);
            }
            if (!state.IsReady(effect))
                return EffectResponse.Retry(request.id, state.DescribeCurrentState());

            var attribute = effect.GetType().GetCustomAttribute<EffectAttribute>();
            var conflict = m_running.FirstOrDefault(r =>
                r.Attribute.Code == attribute.Code || r.Attribute.Tags.Intersect(attribute.Tags).Any());
            if (conflict != null)
                return EffectResponse.Retry(request.id, $"{EffectNames.Describe(conflict.Attribute.Code)} is already running.");

            EffectResponse response;
            try
            {
                response = effect.Start(request);
            }
            catch (Exception e)
            {
                m_mod.Logger.LogError($"[Crowd Control] {name} failed to start: {e}");
                return EffectResponse.Failure(request.id, "The effect failed - check the BepInEx log.");
            }

            Log($"{name}: {response.status}{(response.message != null ? " - " + response.message : "")}");
            if (response.status == EffectStatus.Success && attribute.Duration > 0)
                m_running.Add(new RunningEffect { Effect = effect, Request = request, Attribute = attribute, Remaining = attribute.Duration });
            return response;
        }

        /// <summary>
        /// One frame of a timed effect. Its time runs only while the game is ready for it; a Tick
        /// answer or the end of its time stops it.
        /// </summary>
        void Advance(RunningEffect running)
        {
            if (m_mod.GameStateManager.IsReady(running.Effect))
                running.Remaining -= CrowdControlMod.DeltaTime;

            EffectResponse answer = null;
            try
            {
                answer = running.Effect.Tick(running.Request);
            }
            catch (Exception e)
            {
                m_mod.Logger.LogWarning($"[Crowd Control] {EffectNames.Describe(running.Attribute.Code)} tick failed: {e.Message}");
            }
            if (answer == null && running.Remaining > 0) return;

            m_running.Remove(running);
            var stopped = Stop(running);
            m_client.Send(answer ?? stopped ?? EffectResponse.Finished(running.Request.id));
        }

        EffectResponse Stop(RunningEffect running)
        {
            var name = EffectNames.Describe(running.Attribute.Code);
            try
            {
                var response = running.Effect.Stop(running.Request);
                Log($"{name} finished.");
                return response;
            }
            catch (Exception e)
            {
                m_mod.Logger.LogWarning($"[Crowd Control] {name} failed to stop: {e.Message}");
                return null;
            }
        }

        void Log(string message) => m_mod.Logger.LogInfo($"[Crowd Control] {message}");
    }
}
