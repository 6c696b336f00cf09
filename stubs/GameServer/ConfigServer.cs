// Stand-in for the game's config server (push.gameserver.example/nrl/nrl.php), which ServerListener asks
// for its live-tuning data. It listens on 127.0.0.1 only and answers
//   GET /nrl/nrl.php?task=<T>&b=<device key>&app=MANAGER&version=<build>
// from a data file of its own (see data.txt beside this file for its format), each answer obscured with
// the device key `b` exactly the way ServerListener.decodeData reads it back. NumUpgrades is answered in
// the clear (ServerListener reads it with int.Parse as it comes); `Upgrades&n=i` is the i-th line (from 1)
// of the Upgrades section. An unknown task or path is a 404, which ServerListener treats like no server.
// Uses only the BCL: a TcpListener with a minimal HTTP/1.1 responder, one request a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class ConfigServer
    {
        const string kPagePath = "/nrl/nrl.php";
        const string kUpgradesSection = "Upgrades";

        TcpListener m_listener;
        Thread m_thread;
        volatile bool m_running;
        Dictionary<string, string> m_sections;
        List<string> m_upgrades;

        /// <summary>The data file copied beside the stand-ins' assembly (GameServer/data.txt).</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "GameServer", "data.txt"); }
        }

        /// <summary>The address ServerListener.m_serverUrl takes, e.g. http://127.0.0.1:PORT/nrl/nrl.php</summary>
        public string Url { get; private set; }

        /// <summary>Reads the data file and starts answering on 127.0.0.1:port (a free port when port is 0).</summary>
        public static ConfigServer Start(string dataFile, int port = 0)
        {
            ConfigServer server = new ConfigServer();
            server.Load(dataFile ?? DefaultDataFile);
            server.m_listener = new TcpListener(IPAddress.Loopback, port);
            server.m_listener.Start();
            int boundPort = ((IPEndPoint)server.m_listener.LocalEndpoint).Port;
            server.Url = "http://127.0.0.1:" + boundPort + kPagePath;
            server.m_running = true;
            server.m_thread = new Thread(server.AcceptLoop);
            server.m_thread.IsBackground = true;
            server.m_thread.Name = "GameServer.ConfigServer";
            server.m_thread.Start();
            return server;
        }

        public void Stop()
        {
            if (!m_running)
                return;
            m_running = false;
            m_listener.Stop();
            m_thread.Join(2000);
        }

        // Data file: "[Task]" starts a section, the line(s) below it are its answer; blank lines and lines
        // starting with '#' are skipped. Every section holds one line, except Upgrades: one line an attribute.
        void Load(string dataFile)
        {
            m_sections = new Dictionary<string, string>();
            m_upgrades = new List<string>();
            string section = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(dataFile))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                for (int i = 0; i < line.Length; ++i)
                {
                    // the obscuring only round-trips 7-bit text
                    if (line[i] > 127)
                        throw new InvalidDataException(dataFile + ":" + lineNumber + ": only ASCII text can be served");
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    if (section != kUpgradesSection)
                        m_sections[section] = string.Empty;
                    continue;
                }
                if (section == null)
                    throw new InvalidDataException(dataFile + ":" + lineNumber + ": data before the first [Task]");
                if (section == kUpgradesSection)
                    m_upgrades.Add(line);
                else if (m_sections[section].Length == 0)
                    m_sections[section] = line;
                else
                    throw new InvalidDataException(dataFile + ":" + lineNumber + ": [" + section + "] holds one line");
            }
        }

        void AcceptLoop()
        {
            while (m_running)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    break; // stopped
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(Serve, client);
            }
        }

        void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    string requestLine = ReadHead(stream);
                    int status;
                    string body;
                    Answer(requestLine, out status, out body);
                    WriteResponse(stream, status, body);
                }
                catch (IOException)
                {
                    // the client went away; nothing to answer
                }
            }
        }

        // Reads the request head (up to the blank line) and returns its first line. A GET has no body.
        static string ReadHead(NetworkStream stream)
        {
            List<byte> head = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    break;
                head.Add((byte)b);
                int n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                    break;
                if (n > 65536)
                    break;
            }
            string text = Encoding.ASCII.GetString(head.ToArray());
            int end = text.IndexOf("\r\n", StringComparison.Ordinal);
            return end >= 0 ? text.Substring(0, end) : text;
        }

        void Answer(string requestLine, out int status, out string body)
        {
            // "GET /nrl/nrl.php?task=Race&b=KEY&app=MANAGER&version=4666 HTTP/1.1"
            string[] parts = requestLine.Split(' ');
            if (parts.Length < 3)
            {
                status = 400; body = "bad request"; return;
            }
            if (parts[0] != "GET")
            {
                status = 405; body = "GET only"; return;
            }
            string target = parts[1];
            string query = string.Empty;
            int q = target.IndexOf('?');
            if (q >= 0)
            {
                query = target.Substring(q + 1);
                target = target.Substring(0, q);
            }
            if (target != kPagePath)
            {
                status = 404; body = "no such page"; return;
            }

            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = eq >= 0 ? pair.Substring(0, eq) : pair;
                string value = eq >= 0 ? pair.Substring(eq + 1) : string.Empty;
                // ServerListener puts the key in the URL as it is; undo only the URL's own %XX escapes ('+' stays '+')
                args[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
            }

            string task;
            string key;
            args.TryGetValue("task", out task);
            args.TryGetValue("b", out key);
            key = key ?? string.Empty;

            if (task == "NumUpgrades")
            {
                status = 200; body = m_upgrades.Count.ToString(); return;
            }
            if (task == kUpgradesSection)
            {
                string n;
                int index;
                if (args.TryGetValue("n", out n) && int.TryParse(n, out index) && index >= 1 && index <= m_upgrades.Count)
                {
                    status = 200; body = Encode(m_upgrades[index - 1], key); return;
                }
                status = 404; body = "no such upgrade"; return;
            }
            string data;
            if (task != null && m_sections.TryGetValue(task, out data))
            {
                status = 200; body = Encode(data, key); return;
            }
            status = 404; body = "no such task";
        }

        /// <summary>
        /// The inverse of ServerListener.decodeData (the same steps as its encodeData): every character is
        /// moved up by (key[k] % 10 + sum of the key's characters % 10), wrapping past 128, k cycling over the key.
        /// </summary>
        static string Encode(string data, string key)
        {
            if (key.Length == 0)
                return string.Empty;

            int sum = 0;
            for (int i = 0; i < key.Length; ++i)
                sum += key[i];
            int mod = sum % 10;

            StringBuilder encoded = new StringBuilder(data.Length);
            int keyIndex = 0;
            for (int i = 0; i < data.Length; ++i)
            {
                int final = data[i] + key[keyIndex] % 10 + mod;
                if (final > 128)
                    final -= 128;
                encoded.Append((char)final);
                keyIndex = (keyIndex + 1) % key.Length;
            }
            return encoded.ToString();
        }

        static void WriteResponse(NetworkStream stream, int status, string body)
        {
            string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : status == 405 ? "Method Not Allowed" : "Bad Request";
            byte[] content = new UTF8Encoding(false).GetBytes(body);
            string head = "HTTP/1.1 " + status + " " + reason + "\r\n"
                        + "Content-Type: text/plain; charset=utf-8\r\n"
                        + "Content-Length: " + content.Length + "\r\n"
                        + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }
    }
}
