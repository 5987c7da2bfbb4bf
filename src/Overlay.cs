/*
 * Rebuilds the overlay's lines on every Draw call: a status line from ConnectionStatus and
 * ClientPresent, a diagnostics line while in Diagnostics mode, then each message whose five
 * seconds have not run out. Callers set the status properties and add messages between frames, and
 * Draw, called from OnGUI, stacks the lines as labels at the screen's top right. After Dispose,
 * Draw shows nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// The on-screen indicator, drawn with IMGUI from OnGUI: the connection status, each message for
    /// a few seconds, and in the diagnostics mode the game state.
    /// </summary>
    public class Overlay : IDisposable
    {
        public enum Status
        {
            Connecting,
            NoSession,
            Connected,
            Disconnected
        }

        public enum Mode
        {
            Status,
            Diagnostics
        }

        private const float MESSAGE_SECONDS = 5f;
        private const float WIDTH = 480f;
        private const float LINE_HEIGHT = 22f;
        private const float MARGIN = 10f;

        private readonly List<(string Text, float Until)> m_messages = new List<(string, float)>();
        private Mode m_mode;
        private bool m_disposed;

        public Status ConnectionStatus { get; set; } = Status.Connecting;
        /// <summary>Whether the Crowd Control app was found on this machine.</summary>
        public bool ClientPresent { get; set; }
        public Func<string> DiagnosticsProvider { get; set; }
        public ModConfig.OverlayCorner PreferredCorner { get; set; }

        public Overlay(ModConfig settings)
        {
        }

        /// <summary>
        /// The deadline uses unscaled time, so a message still expires when the time scale is zero.
        /// For example, a message shown at 12 s lasts until 17 s.
        /// </summary>
        public void ShowMessage(string message) => m_messages.Add((message, Time.unscaledTime + MESSAGE_SECONDS));

        /// <summary>Steps to the next mode and returns it.</summary>
        public Mode CycleMode() => m_mode = m_mode == Mode.Status ? Mode.Diagnostics : Mode.Status;

        public void Draw()
        {
            if (m_disposed) return;
            // Expired messages are dropped before the lines are built, so a message is already
            // gone on the frame its deadline is reached.
            m_messages.RemoveAll(m => m.Until <= Time.unscaledTime);

            var lines = new List<string> { "Crowd Control: " + StatusText() };
            if (m_mode == Mode.Diagnostics)
                lines.Add("Diagnostics: " + (DiagnosticsProvider?.Invoke() ?? "none"));
            foreach (var m in m_messages) lines.Add(m.Text);

            // Top right, the one corner there is.
            float x = Screen.width - WIDTH - MARGIN;
            // Each line sits one LINE_HEIGHT below the last: the third line (i = 2) is at y = 10 +
            // 2 × 22 = 54, and on a 1920-wide screen x is 1920 − 480 − 10 = 1430.
            for (int i = 0; i < lines.Count; i++)
                GUI.Label(new Rect(x, MARGIN + i * LINE_HEIGHT, WIDTH, LINE_HEIGHT), lines[i]);
        }

        private string StatusText()
        {
            // Disconnected and any value not named above fall to the last arm.
            var text = ConnectionStatus switch
            {
                Status.Connected => "Connected",
                Status.Connecting => "Connecting...",
                Status.NoSession => "No session",
                _ => "Disconnected"
            };
            // The note shows on every status but Connected, so Disconnected with no client app
            // reads "Disconnected (client app not found)".
            return ConnectionStatus != Status.Connected && !ClientPresent ? text + " (client app not found)" : text;
        }

        public void Dispose()
        {
            m_disposed = true;
            m_messages.Clear();
            DiagnosticsProvider = null;
        }
    }
}
