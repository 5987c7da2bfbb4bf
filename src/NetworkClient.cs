using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;

namespace CrowdControl
{
    /// <summary>
    /// The TCP link to the Crowd Control client app on this machine. A background thread connects,
    /// retries while the app is away, and hands every effect request to the Scheduler. Messages both
    /// ways are JSON objects, each followed by a zero byte.
    /// </summary>
    public class NetworkClient : IDisposable
    {
        // The client app listens on this machine, on this port.
        public const string HOST = "127.0.0.1";
        public const int PORT = 58431;
        // Wait between connection attempts while the app is not there.
        private const int RETRY_INTERVAL_MS = 2000;
        // A write that takes longer counts as a loss, so the game thread can't hang on Send.
        private const int SEND_TIMEOUT_MS = 5000;
        // How long a "client found" answer is reused, so the per-frame check stays cheap.
        private const long FOUND_CHECK_INTERVAL_MS = 1000;

        private readonly CrowdControlMod m_mod;
        private readonly Thread m_thread;
        // Wakes the thread early: for a manual reconnect, and to stop.
        private readonly AutoResetEvent m_wake = new AutoResetEvent(false);
        // Writes come from the game thread, one at a time.
        private readonly object m_sendLock = new object();

        private volatile Socket m_socket;
        private volatile bool m_connected;
        private volatile bool m_hasEverConnected;
        private volatile bool m_stopped;

        private bool m_foundCached;
        private long m_nextFoundCheck;

        public bool Connected => m_connected;
        public bool HasEverConnected => m_hasEverConnected;

        /// <summary>True while connected, else whether anything on this machine listens on the port.</summary>
        public bool CrowdControlClientFound
        {
            get
            {
                if (m_connected) return true;
                long now = Environment.TickCount64;
                if (now >= m_nextFoundCheck)
                {
                    m_foundCached = IsPortListening();
                    m_nextFoundCheck = now + FOUND_CHECK_INTERVAL_MS;
                }
                return m_foundCached;
            }
        }

        public NetworkClient(CrowdControlMod mod)
        {
            m_mod = mod;
            m_thread = new Thread(Run) { IsBackground = true, Name = "Crowd Control connection" };
            m_thread.Start();
        }

        /// <summary>Asks the thread to try to connect now. False when the client app is not found.</summary>
        public bool RequestReconnect()
        {
            if (m_stopped) return false;
            // A fresh look, not the cached one, since the player just asked.
            m_foundCached = m_connected || IsPortListening();
            if (!m_foundCached) return false;
            m_wake.Set();
            return true;
        }

        /// <summary>Writes the message as JSON and a zero byte. False when not connected or the write fails.</summary>
        public bool Send(object message)
        {
            var socket = m_socket;
            if (!m_connected || socket == null || message == null) return false;
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message) + "\0");
            lock (m_sendLock)
            {
                try
                {
                    socket.Send(data);
                    return true;
                }
                catch (Exception e)
                {
                    // A failed write is a loss: the reader thread sees the closed socket and logs it.
                    m_mod.Logger.LogWarning($"Crowd Control send failed: {e.Message}");
                    if (m_socket == socket) m_connected = false;
                    socket.Close();
                    return false;
                }
            }
        }

        /// <summary>Ends the thread and closes the socket. Safe to call more than once.</summary>
        public void Stop(string reason)
        {
            if (m_stopped) return;
            m_stopped = true;
            if (reason != null) m_mod.Logger.LogInfo($"Crowd Control connection stopped: {reason}");
            m_connected = false;
            m_wake.Set();
            Interlocked.Exchange(ref m_socket, null)?.Close();
            if (Thread.CurrentThread != m_thread) m_thread.Join(2000);
        }

        public void Dispose()
        {
            Stop(null);
            m_wake.Dispose();
        }

        private static bool IsPortListening()
        {
            try { return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == PORT); }
            catch { return false; }
        }

        private void Run()
        {
            try
            {
                // The plug-in makes its Scheduler after this client, so requests wait until it is set up.
                while (!m_stopped && !m_mod.Initialized) m_wake.WaitOne(50);
                while (!m_stopped)
                {
                    var socket = TryConnect();
                    if (socket != null) ReadUntilLost(socket);
                    if (!m_stopped) m_wake.WaitOne(RETRY_INTERVAL_MS);
                }
            }
            catch (Exception e)
            {
                if (!m_stopped) m_mod.Logger.LogError($"Crowd Control connection thread failed: {e}");
            }
        }

        private Socket TryConnect()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Published before connecting, so Stop can close it mid-attempt.
            m_socket = socket;
            try
            {
                if (m_stopped) throw new OperationCanceledException();
                socket.Connect(IPAddress.Parse(HOST), PORT);
                socket.NoDelay = true;
                socket.SendTimeout = SEND_TIMEOUT_MS;
            }
            catch
            {
                // The app is not there (yet): try again later, quietly.
                Interlocked.CompareExchange(ref m_socket, null, socket);
                socket.Close();
                return null;
            }
            m_wake.Reset();
            m_hasEverConnected = true;
            m_connected = true;
            m_mod.Logger.LogInfo($"Connected to the Crowd Control client at {HOST}:{PORT}.");
            // The app learns the game state at once.
            m_mod.GameStateManager.RequestStateResend();
            return socket;
        }

        private void ReadUntilLost(Socket socket)
        {
            var buffer = new byte[4096];
            var pending = new MemoryStream();
            string reason = "the client app closed the connection";
            try
            {
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] != 0) { pending.WriteByte(buffer[i]); continue; }
                        HandleMessage(Encoding.UTF8.GetString(pending.GetBuffer(), 0, (int)pending.Length));
                        pending.SetLength(0);
                    }
                }
            }
            catch (Exception e) { reason = e.Message; }
            Interlocked.CompareExchange(ref m_socket, null, socket);
            m_connected = false;
            socket.Close();
            if (!m_stopped) m_mod.Logger.LogWarning($"Lost the connection to Crowd Control: {reason}.");
        }

        private void HandleMessage(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            EffectRequest request;
            try
            {
                request = JsonConvert.DeserializeObject<EffectRequest>(json);
                if (request == null) throw new JsonException("not a JSON object");
            }
            catch (Exception e)
            {
                m_mod.Logger.LogWarning($"Crowd Control skipped a malformed message ({e.Message}): {json}");
                return;
            }
            m_mod.Scheduler.Enqueue(request);
        }
    }
}
