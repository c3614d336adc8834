/*
 * Stand-in for the desktop communicator: a small WebSocket server on localhost that serves the
 * session capabilities and the contact list of an input file to every client that connects, and
 * prints each communication request it receives with its type and participants (a contact id is
 * shown with the Email it stands for). Commands change the state while it runs:
 * "remove <id>", "signout", "caps <code>".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Communicator
{
    public class CommunicatorServer
    {
        private readonly TcpListener m_listener;
        private readonly TextWriter m_output;
        private readonly List<Stream> m_clients = new List<Stream>();
        private readonly List<Dictionary<string, string>> m_contacts = new List<Dictionary<string, string>>();
        private int m_nSessionCapabilities;

        public CommunicatorServer(int nPort, string strContactsFile, TextWriter output)
        {
            m_output = TextWriter.Synchronized(output);
            foreach (string strLine in File.ReadAllLines(strContactsFile))
            {
                string[] fields = strLine.Split('|');
                if (strLine.StartsWith("caps="))
                {
                    m_nSessionCapabilities = int.Parse(strLine.Substring(5));
                }
                else if (fields.Length == 4 && strLine.StartsWith("#") == false)
                {
                    m_contacts.Add(new Dictionary<string, string> { { "ContactID", fields[0] }, { "Email", fields[1] }, { "Jid", fields[2] }, { "ContactCapabilities", fields[3] } });
                }
            }
            m_listener = new TcpListener(IPAddress.Loopback, nPort);
        }

        public void Start()
        {
            m_listener.Start();
            m_output.WriteLine("Communicator listening on ws://localhost:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/ with " + m_contacts.Count + " contacts");
            Thread acceptThread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = m_listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    new Thread(() => serveClient(client)) { IsBackground = true }.Start();
                }
            });
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void Stop()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                m_clients.ForEach(c => c.Dispose());
            }
        }

        public void Execute(string strCommand)
        {
            string[] words = strCommand.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "remove")
            {
                m_contacts.RemoveAll(c => c["ContactID"] == words[1]);
                broadcast(new JObject { ["event"] = "contactRemoved", ["contactId"] = int.Parse(words[1]) });
            }
            else if (words.Length == 1 && words[0] == "signout")
            {
                m_nSessionCapabilities = 0;
                broadcast(new JObject { ["event"] = "signedOut" });
            }
            else if (words.Length == 2 && words[0] == "caps")
            {
                m_nSessionCapabilities = int.Parse(words[1]);
                broadcast(new JObject { ["event"] = "sessionCapabilities", ["caps"] = m_nSessionCapabilities });
            }
            else
            {
                m_output.WriteLine("Commands: remove <id>, signout, caps <code>");
                return;
            }
            m_output.WriteLine("Sent " + words[0]);
        }

        private void serveClient(TcpClient client)
        {
            Stream stream = client.GetStream();
            try
            {
                handshake(stream);
                lock (m_clients)
                {
                    m_clients.Add(stream);
                }
                m_output.WriteLine("Client connected");
                send(stream, new JObject { ["event"] = "sessionCapabilities", ["caps"] = m_nSessionCapabilities });
                foreach (Dictionary<string, string> contact in m_contacts.ToList())
                {
                    send(stream, new JObject { ["event"] = "contactProperties", ["contactId"] = int.Parse(contact["ContactID"]), ["props"] = JObject.FromObject(contact), ["caps"] = int.Parse(contact["ContactCapabilities"]) });
                }
                string strMessage;
                while ((strMessage = readMessage(stream)) != null)
                {
                    printRequest(JObject.Parse(strMessage));
                }
            }
            catch (EndOfStreamException)
            {
            }
            catch (Exception ex)
            {
                m_output.WriteLine("Client error: " + ex.Message);
            }
            lock (m_clients)
            {
                m_clients.Remove(stream);
            }
            client.Close();
            m_output.WriteLine("Client disconnected");
        }

        private void printRequest(JObject request)
        {
            List<string> participants = new List<string>();
            foreach (string strItem in ((string)request["participants"] ?? "").Split(','))
            {
                string strParticipant = strItem.Trim();
                Dictionary<string, string> contact = m_contacts.FirstOrDefault(c => c["ContactID"] == strParticipant);
                participants.Add(contact == null ? strParticipant : strParticipant + " (" + contact["Email"] + ")");
            }
            m_output.WriteLine("Request " + request["request"] + " " + request["type"] + ": " + string.Join(", ", participants));
        }

        private void broadcast(JObject message)
        {
            lock (m_clients)
            {
                foreach (Stream stream in m_clients)
                {
                    send(stream, message);
                }
            }
        }

        // RFC 6455 opening handshake: answer the client's key.
        private static void handshake(Stream stream)
        {
            string strKey = null;
            string strLine;
            while ((strLine = readLine(stream)) != "")
            {
                if (strLine.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    strKey = strLine.Substring(18).Trim();
                }
            }
            string strAccept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(strKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + strAccept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
        }

        private static string readLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) != '\n')
            {
                if (c < 0)
                {
                    throw new EndOfStreamException();
                }
                if (c != '\r')
                {
                    line.Append((char)c);
                }
            }
            return line.ToString();
        }

        private static void send(Stream stream, JObject message)
        {
            byte[] payload = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            List<byte> frame = new List<byte> { 0x81 };
            if (payload.Length < 126)
            {
                frame.Add((byte)payload.Length);
            }
            else
            {
                frame.Add(126);
                frame.Add((byte)(payload.Length >> 8));
                frame.Add((byte)payload.Length);
            }
            frame.AddRange(payload);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, frame.Count);
            }
        }

        // Reads one text message of masked client frames; null once the client closes.
        private static string readMessage(Stream stream)
        {
            List<byte> message = new List<byte>();
            while (true)
            {
                byte[] header = readExactly(stream, 2);
                int nOpcode = header[0] & 0x0F;
                long nLength = header[1] & 0x7F;
                if (nLength == 126)
                {
                    byte[] ext = readExactly(stream, 2);
                    nLength = (ext[0] << 8) | ext[1];
                }
                else if (nLength == 127)
                {
                    byte[] ext = readExactly(stream, 8);
                    nLength = 0;
                    foreach (byte b in ext)
                    {
                        nLength = (nLength << 8) | b;
                    }
                }
                byte[] mask = (header[1] & 0x80) != 0 ? readExactly(stream, 4) : new byte[4];
                byte[] payload = readExactly(stream, (int)nLength);
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }
                // A close frame ends reading without a close frame being sent back, while RFC 6455
                // has an endpoint answer a close with its own close frame.
                if (nOpcode == 8)
                {
                    return null;
                }
                // Control frames above 8, such as ping (9), are read and dropped here and no pong
                // is sent, while RFC 6455 requires an endpoint to answer a ping with a pong.
                if (nOpcode < 8)
                {
                    message.AddRange(payload);
                    if ((header[0] & 0x80) != 0)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }

        private static byte[] readExactly(Stream stream, int nCount)
        {
            byte[] data = new byte[nCount];
            int nRead = 0;
            while (nRead < nCount)
            {
                int n = stream.Read(data, nRead, nCount - nRead);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                nRead += n;
            }
            return data;
        }
    }
}
