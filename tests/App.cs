using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The engine and the game are one process-wide world, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrowdControl.Tests
{
    /// <summary>
    /// One run of the plug-in: the game's level, the plug-in created as the loader does, and the client
    /// app's end of the connection, played by the test. It keeps what the game printed.
    /// </summary>
    sealed class App : IDisposable
    {
        readonly TextWriter m_console = Console.Out;
        readonly StringWriter m_output = new StringWriter();
        readonly BlockingCollection<JObject> m_received = new BlockingCollection<JObject>();
        TcpListener m_listener;
        Socket m_socket;
        uint m_nextId;

        public CrowdControlMod Mod { get; }

        public App(int players = 1, bool host = true, bool listen = true)
        {
            Console.SetOut(TextWriter.Synchronized(m_output));
            Game.Level.Load(players, host);
            if (listen) Listen();
            Mod = new GameObject("BepInEx_Manager").AddComponent<CrowdControlMod>();
            if (listen) Accept();
        }

        public string Output => m_output.ToString();

        public string Overlay => string.Join("\n", GUI.Drawn);

        public void Listen()
        {
            m_listener = new TcpListener(IPAddress.Loopback, NetworkClient.PORT);
            m_listener.Start();
        }

        /// <summary>Waits for the plug-in to connect, running frames meanwhile.</summary>
        public void Accept()
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!m_listener.Pending())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The plug-in did not connect.");
                EngineLoop.Frame();
                Thread.Sleep(5);
            }
            var socket = m_socket = m_listener.AcceptSocket();
            new Thread(() => Read(socket)) { IsBackground = true }.Start();
        }

        void Read(Socket socket)
        {
            var pending = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                    foreach (var b in buffer.Take(count))
                    {
                        if (b != 0) { pending.Add(b); continue; }
                        m_received.Add(JObject.Parse(Encoding.UTF8.GetString(pending.ToArray())));
                        pending.Clear();
                    }
            }
            catch (SocketException) { }
        }

        /// <summary>The client app quits: the listener and the connection close.</summary>
        public void Quit()
        {
            m_socket.Close();
            m_listener.Stop();
        }

        public uint Send(string code)
        {
            var id = ++m_nextId;
            SendRaw(new JObject { ["id"] = id, ["code"] = code }.ToString(Formatting.None));
            return id;
        }

        public void SendRaw(string message) => m_socket.Send(Encoding.UTF8.GetBytes(message + "\0"));

        /// <summary>
        /// Runs frames of the given length (none for 0) until a matching message arrives, and gives it;
        /// the messages before it are dropped.
        /// </summary>
        public JObject Next(Func<JObject, bool> match, float frame = 1f / 60f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                if (frame > 0) EngineLoop.Frame(frame);
                while (m_received.TryTake(out var message, 1))
                    if (match(message)) return message;
            }
            throw new TimeoutException("No matching message arrived.");
        }

        public JObject State(string state, float frame = 1f / 60f) => Next(m => (string)m["state"] == state, frame);

        public JObject Answer(uint id, string status = null, float frame = 1f / 60f)
            => Next(m => (uint?)m["id"] == id && (status == null || (string)m["status"] == status), frame);

        /// <summary>Sends the code and gives the answer's status and message.</summary>
        public (string Status, string Message) Run(string code)
        {
            var answer = Answer(Send(code));
            return ((string)answer["status"], (string)answer["message"]);
        }

        /// <summary>Runs frames of 0.1 s, the longest step the plug-in counts, for that many seconds.</summary>
        public void Seconds(float seconds)
        {
            for (var t = 0f; t < seconds; t += 0.1f) EngineLoop.Frame(0.1f);
        }

        public void Dispose()
        {
            EngineLoop.Clear();
            m_socket?.Close();
            m_listener?.Stop();
            Console.SetOut(m_console);
        }
    }
}
