// Stand-in for the Crowd Control client app. It listens on 127.0.0.1:58431 and accepts the mod, one connection at a
// time. Each line typed on standard input is an effect code, sent to the mod as an effect request with a new id;
// "quit" closes the listener and the connection and exits. It prints every answer and game state the mod sends back.
// Messages both ways are JSON objects, each ended by a zero byte.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

const int Port = 58431;

var listener = new TcpListener(IPAddress.Loopback, Port);
listener.Start();
Console.WriteLine($"Listening on 127.0.0.1:{Port}. Type an effect code to send it, or quit.");

object gate = new object();
Socket mod = null;
bool quitting = false;
uint lastId = 0;
// The code sent under each id, to label the answers.
var codes = new ConcurrentDictionary<uint, string>();

new Thread(() =>
{
    while (true)
    {
        Socket socket;
        try { socket = listener.AcceptSocket(); }
        catch { return; } // the listener was stopped
        lock (gate) mod = socket;
        Console.WriteLine("mod connected");
        Read(socket);
        lock (gate) if (mod == socket) mod = null;
        socket.Close();
        if (!quitting) Console.WriteLine("mod lost");
    }
}) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "quit") break;
    if (line.Length == 0) continue;
    Socket target;
    lock (gate) target = mod;
    if (target == null) { Console.WriteLine("no mod connected"); continue; }
    uint id = ++lastId;
    codes[id] = line;
    var json = JsonConvert.SerializeObject(new EffectRequest { id = id, code = line });
    try { target.Send(Encoding.UTF8.GetBytes(json + "\0")); }
    catch (Exception e) { Console.WriteLine($"send failed: {e.Message}"); }
}

quitting = true;
listener.Stop();
lock (gate)
{
    try { mod?.Shutdown(SocketShutdown.Both); } catch { }
    mod?.Close();
}

// Reads zero-ended messages until the mod goes away.
void Read(Socket socket)
{
    var buffer = new byte[4096];
    var pending = new MemoryStream();
    try
    {
        int count;
        while ((count = socket.Receive(buffer)) > 0)
        {
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] != 0) { pending.WriteByte(buffer[i]); continue; }
                Print(Encoding.UTF8.GetString(pending.GetBuffer(), 0, (int)pending.Length));
                pending.SetLength(0);
            }
        }
    }
    catch (Exception) { } // a reset or our own close
}

void Print(string json)
{
    try
    {
        var message = JObject.Parse(json);
        string text = (string)message["message"];
        string suffix = string.IsNullOrEmpty(text) ? "" : $" - {text}";
        if (message["status"] != null)
        {
            uint id = (uint)message["id"];
            Console.WriteLine($"answer {id} {codes.GetValueOrDefault(id, "?")}: {message["status"]}{suffix}");
        }
        else if (message["state"] != null) Console.WriteLine($"game state: {message["state"]}{suffix}");
        else Console.WriteLine($"message: {json}");
    }
    catch (Exception e) { Console.WriteLine($"unreadable message ({e.Message}): {json}"); }
}
