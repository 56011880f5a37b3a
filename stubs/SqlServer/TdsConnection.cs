// Part of the Microsoft SQL Server stand-in for running the library on Linux (see Program.cs).
// One client connection: reads TDS packets (inside MARS session framing once the client turns
// MARS on), answers PRELOGIN and LOGIN7, and hands SQL batches, sp_executesql calls and
// transaction requests to the SQLite side (SqlEngine).

using System.Net.Sockets;
using System.Text;

namespace DORNEFEN.Stubs.SqlServer
{
    /// <summary>
    /// Run loops until the client goes or Handle returns false. ReadMessage gathers packets into
    /// one whole message per session, Handle answers it through a TdsWriter, and Send cuts that
    /// answer into packets. PRELOGIN sets whether later packets may carry SMP headers
    /// (m_MarsOffered). LOGIN7 sets m_PacketSize and creates m_Engine, which every other message
    /// type needs; without it, Handle returns false and the connection closes. Each SMP session
    /// keeps its own half-built message and sequence numbers, and plain packets share m_Plain.
    /// </summary>
    public class TdsConnection
    {
        private const byte SqlBatch = 1;
        private const byte Rpc = 3;
        private const byte Reply = 4;
        private const byte Attention = 6;
        private const byte TransactionManager = 14;
        private const byte Login7 = 16;
        private const byte PreLogin = 18;

        /// <summary>A MARS session (SMP), or the plain connection when Id is -1.</summary>
        private class Session
        {
            public int Id = -1;
            public uint SendSeq;
            public uint RecvSeq;
            public MemoryStream Message = new MemoryStream();
            public byte MessageType;
            public byte MessageStatus;
        }

        private readonly TcpClient m_Client;
        private readonly Stream m_Net;
        private readonly ServerOptions m_Options;
        private readonly ushort m_Spid;
        private readonly Session m_Plain = new Session();
        private readonly Dictionary<int, Session> m_Sessions = new Dictionary<int, Session>();
        private int m_PacketSize = 4096;
        private bool m_MarsOffered;
        private SqlEngine m_Engine;

        public TdsConnection(TcpClient client, ServerOptions options, ushort spid)
        {
            m_Client = client;
            m_Net = client.GetStream();
            m_Options = options;
            m_Spid = spid;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    Session session = ReadMessage();
                    if (session == null)
                    {
                        break;
                    }
                    byte[] data = session.Message.ToArray();
                    session.Message.SetLength(0);
                    if (!Handle(session, session.MessageType, session.MessageStatus, data))
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connection " + m_Spid + ": " + e);
            }
            finally
            {
                m_Engine?.Dispose();
                m_Client.Close();
            }
        }

        #region transport
        /// <summary>Reads packets until one session has a whole message; null when the client is gone.</summary>
        private Session ReadMessage()
        {
            var header = new byte[16];
            while (true)
            {
                if (!ReadInto(header, 0, 1))
                {
                    return null;
                }
                Session session;
                byte[] packet;
                if (header[0] == 0x53 && m_MarsOffered)
                {
                    // SMP header: id, flags, session id, length, sequence number, window.
                    if (!ReadInto(header, 1, 15))
                    {
                        return null;
                    }
                    byte flags = header[1];
                    int sid = BitConverter.ToUInt16(header, 2);
                    int length = BitConverter.ToInt32(header, 4);
                    uint seq = BitConverter.ToUInt32(header, 8);
                    byte[] payload = new byte[length - 16];
                    if (!ReadInto(payload, 0, payload.Length))
                    {
                        return null;
                    }
                    if ((flags & 0x01) != 0)
                    {
                        m_Sessions[sid] = new Session { Id = sid };
                        continue;
                    }
                    if ((flags & 0x04) != 0)
                    {
                        m_Sessions.Remove(sid);
                        continue;
                    }
                    if ((flags & 0x08) == 0 || !m_Sessions.TryGetValue(sid, out session))
                    {
                        continue;
                    }
                    session.RecvSeq = seq;
                    packet = payload;
                }
                else
                {
                    if (!ReadInto(header, 1, 7))
                    {
                        return null;
                    }
                    int length = (header[2] << 8) | header[3];
                    packet = new byte[length];
                    Array.Copy(header, packet, 8);
                    if (!ReadInto(packet, 8, length - 8))
                    {
                        return null;
                    }
                    session = m_Plain;
                }

                if (session.Message.Length == 0)
                {
                    session.MessageType = packet[0];
                    session.MessageStatus = packet[1];
                }
                session.Message.Write(packet, 8, packet.Length - 8);
                if ((packet[1] & 0x01) != 0)
                {
                    return session;
                }
                if (session.Id >= 0)
                {
                    // Open the client's send window for the rest of a long request.
                    SendSmp(session, 0x02, Array.Empty<byte>());
                }
            }
        }

        private bool ReadInto(byte[] buffer, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = m_Net.Read(buffer, offset + done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        private void SendSmp(Session session, byte flags, byte[] payload)
        {
            var packet = new byte[16 + payload.Length];
            packet[0] = 0x53;
            packet[1] = flags;
            BitConverter.TryWriteBytes(new Span<byte>(packet, 2, 2), (ushort)session.Id);
            BitConverter.TryWriteBytes(new Span<byte>(packet, 4, 4), packet.Length);
            if (flags == 0x08)
            {
                session.SendSeq++;
            }
            BitConverter.TryWriteBytes(new Span<byte>(packet, 8, 4), session.SendSeq);
            BitConverter.TryWriteBytes(new Span<byte>(packet, 12, 4), session.RecvSeq + 4);
            Array.Copy(payload, 0, packet, 16, payload.Length);
            m_Net.Write(packet, 0, packet.Length);
        }

        /// <summary>Sends one message, cut into packets of the agreed size and at the writer's breaks.</summary>
        private void Send(Session session, byte type, TdsWriter w)
        {
            byte[] message = w.ToArray();
            var ends = new List<int>(w.Breaks) { message.Length };
            int offset = 0;
            byte packetId = 1;
            foreach (int end in ends)
            {
                do
                {
                    int count = Math.Min(m_PacketSize - 8, end - offset);
                    bool last = offset + count >= message.Length;
                    var packet = new byte[8 + count];
                    packet[0] = type;
                    packet[1] = (byte)(last ? 0x01 : 0x00);
                    packet[2] = (byte)((8 + count) >> 8);
                    packet[3] = (byte)(8 + count);
                    packet[4] = (byte)(m_Spid >> 8);
                    packet[5] = (byte)m_Spid;
                    packet[6] = packetId++;
                    Array.Copy(message, offset, packet, 8, count);
                    if (session.Id >= 0)
                    {
                        SendSmp(session, 0x08, packet);
                    }
                    else
                    {
                        m_Net.Write(packet, 0, packet.Length);
                    }
                    offset += count;
                }
                while (offset < end);
            }
            m_Net.Flush();
        }
        #endregion

        /// <summary>Answers one whole message; false closes the connection (failed login).</summary>
        private bool Handle(Session session, byte type, byte status, byte[] data)
        {
            switch (type)
            {
                case PreLogin:
                    Send(session, Reply, PreLoginAnswer(data));
                    return true;
                case Login7:
                    return DoLogin(session, data);
            }

            if (m_Engine == null)
            {
                return false;
            }

            var w = new TdsWriter(m_PacketSize - 8);
            if ((status & 0x18) != 0)
            {
                // Reset connection, as sp_reset_connection: an open transaction is rolled back,
                // unless the client asks to keep it (0x10).
                if ((status & 0x08) != 0)
                {
                    m_Engine.Reset();
                }
                w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
            }

            var reader = new TdsReader(data);
            switch (type)
            {
                case SqlBatch:
                    reader.SkipAllHeaders();
                    m_Engine.Execute(reader.Chars((data.Length - reader.Position) / 2), null, w, false);
                    break;
                case Rpc:
                    reader.SkipAllHeaders();
                    DoRpc(reader, w);
                    break;
                case TransactionManager:
                    reader.SkipAllHeaders();
                    m_Engine.TransactionRequest(reader, w);
                    break;
                case Attention:
                    w.Done(TdsWriter.DoneToken, TdsWriter.DoneAttention, 0, 0);
                    break;
                default:
                    w.Error(50000, 1, 16, "The stand-in does not handle TDS message type " + type + ".");
                    w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
                    break;
            }
            Send(session, Reply, w);
            return true;
        }

        private TdsWriter PreLoginAnswer(byte[] request)
        {
            // Option tokens: version, encryption (not supported), instance, thread id, MARS.
            byte mars = 0;
            for (int i = 0; i < request.Length && request[i] != 0xFF; i += 5)
            {
                int offset = (request[i + 1] << 8) | request[i + 2];
                if (request[i] == 4 && offset < request.Length)
                {
                    mars = request[offset];
                }
            }
            m_MarsOffered = mars == 1;

            byte[][] values =
            {
                new byte[] { 16, 0, 0x10, 0x00, 0, 0 },
                new byte[] { 2 },
                new byte[] { 0 },
                Array.Empty<byte>(),
                new byte[] { mars }
            };
            var w = new TdsWriter();
            int dataOffset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.U8(i);
                w.U8(dataOffset >> 8);
                w.U8(dataOffset);
                w.U8(values[i].Length >> 8);
                w.U8(values[i].Length);
                dataOffset += values[i].Length;
            }
            w.U8(0xFF);
            foreach (byte[] value in values)
            {
                w.Bytes(value);
            }
            return w;
        }

        private bool DoLogin(Session session, byte[] data)
        {
            var r = new TdsReader(data);
            int packetSize = BitConverter.ToInt32(data, 8);
            string user = r.At(40);
            string database = r.At(68);
            string password = DecodePassword(data, 44);

            var w = new TdsWriter();
            // Only the single login and password from the options are accepted, unlike SQL Server,
            // which checks its own logins. A failure here sends the error and then ends the
            // connection.
            if (user != m_Options.Login || password != m_Options.Password)
            {
                w.Error(18456, 1, 14, "Login failed for user '" + user + "'.");
                w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
                Send(session, Reply, w);
                return false;
            }

            if (string.IsNullOrEmpty(database))
            {
                database = "master";
                string master = Path.Combine(m_Options.Folder, "master.db");
                if (!File.Exists(master))
                {
                    File.WriteAllBytes(master, Array.Empty<byte>());
                }
            }
            string file = SqlEngine.DatabaseFile(m_Options.Folder, database);
            if (file == null)
            {
                w.Error(4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                w.Error(18456, 1, 14, "Login failed for user '" + user + "'.");
                w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
                Send(session, Reply, w);
                return false;
            }
            database = Path.GetFileNameWithoutExtension(file);
            m_Engine = new SqlEngine(m_Options.Folder, database);

            m_PacketSize = Math.Clamp(packetSize, 512, 32767);
            w.EnvChange(1, database, "master");
            w.EnvChange(7, TdsWriter.Collation, Array.Empty<byte>());
            w.EnvChange(2, "us_english", "");
            w.EnvChange(4, m_PacketSize.ToString(), "4096");

            // The login acknowledgement carries a fixed TDS version, product name and server
            // version whatever the client sent, unlike SQL Server, which reports its own build and
            // the version it agreed.
            var ack = new TdsWriter();
            ack.U8(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 16, 0, 0x10, 0x00 });
            w.U8(0xAD);
            w.U16(ack.Length);
            w.Bytes(ack.ToArray());
            w.Done(TdsWriter.DoneToken, 0, 0, 0);
            Send(session, Reply, w);
            return true;
        }

        private static string DecodePassword(byte[] data, int at)
        {
            int offset = BitConverter.ToUInt16(data, at);
            int length = BitConverter.ToUInt16(data, at + 2) * 2;
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int b = data[offset + i] ^ 0xA5;
                bytes[i] = (byte)(((b << 4) & 0xF0) | (b >> 4));
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>An RPC request: only sp_executesql (procedure id 10 or by name) is known.</summary>
        private void DoRpc(TdsReader r, TdsWriter w)
        {
            int nameLength = r.U16();
            string name = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.U16();   // option flags

            if (!name.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                w.Error(2812, 62, 16, "Could not find stored procedure '" + name + "'.");
                w.Done(TdsWriter.DoneProcToken, TdsWriter.DoneError, 0, 0);
                return;
            }

            string statement = null;
            var parameters = new List<KeyValuePair<string, object>>();
            int index = 0;
            while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                string parameterName = r.BVarChar();
                int flags = r.U8();   // status flags
                object value;
                try
                {
                    value = r.Value();
                }
                catch (NotSupportedException e)
                {
                    w.Error(8016, 1, 16, e.Message);
                    w.Done(TdsWriter.DoneProcToken, TdsWriter.DoneError, 0, 0);
                    return;
                }
                // 0x02 "default value": the client has no value for it (a C# null), which SQL Server refuses.
                if ((flags & 0x02) != 0)
                {
                    w.Error(8178, 1, 16, "The parameterized query expects the parameter '" + parameterName + "', which was not supplied.");
                    w.Done(TdsWriter.DoneProcToken, TdsWriter.DoneError, 0, 0);
                    return;
                }
                // The second parameter, the declaration of the parameters, is read but dropped, so
                // the types come only from the values sent, whereas SQL Server types the
                // parameters by that declaration.
                if (index == 0)
                {
                    statement = value as string;
                }
                else if (index > 1)
                {
                    parameters.Add(new KeyValuePair<string, object>(parameterName, value));
                }
                index++;
            }
            m_Engine.Execute(statement ?? "", parameters, w, true);
        }
    }
}
