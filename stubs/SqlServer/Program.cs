// Stand-in for SQL Server, which cannot be had here. It listens on 127.0.0.1 and speaks enough
// TDS for System.Data.SqlClient as Mono ships it: PRELOGIN (answered with encryption not
// supported), LOGIN7, and RPC calls of a stored procedure with NVARCHAR parameters. Each call is
// handed on to PostgreSQL as SELECT proc(name => value, ...), with the parameter names less
// their @; the scalar comes back as a one-row, one-column result and a PostgreSQL error as a TDS
// error, so that SqlException carries its message.
// Usage: dotnet TdsServer.dll PORT "POSTGRESQL CONNECTION STRING"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Cybevex.Stubs.SqlServer
{
    public static class TdsServer
    {
        private const byte PreLogin = 0x12;
        private const byte Login7 = 0x10;
        private const byte Rpc = 0x03;
        private const byte Attention = 0x06;
        private const byte NVarChar = 0xE7;
        private const ushort Max = 0xFFFF;
        private const ulong PlpNull = ulong.MaxValue;

        // Latin1_General_CI_AS
        private static readonly byte[] m_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Regex m_Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$");

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, args[1]));
            }
        }

        private static void Serve(TcpClient client, string postgres)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (NpgsqlConnection connection = new NpgsqlConnection(postgres))
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    if (type == PreLogin)
                    {
                        Send(stream, PreLoginReply());
                    }
                    else if (type == Login7)
                    {
                        Send(stream, Login(connection));
                    }
                    else if (type == Rpc)
                    {
                        Send(stream, Call(connection, message));
                    }
                    else if (type == Attention)
                    {
                        Send(stream, new Reply().Done(0xFD, 0x0020, 0).ToArray());
                    }
                    else
                    {
                        Send(stream, new Reply().Error("Only stored procedure calls are supported.").Done(0xFD, 0x0002, 0).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one marked end of message; null when the
        /// client has closed the connection.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, header.Length, false) < header.Length)
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - header.Length];
                stream.ReadExactly(body);
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most 4096 bytes.
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            const int size = 4096 - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(size, payload.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == payload.Length ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
        }

        /// <summary>
        /// Version 15.0, encryption not supported, no instance name check, no MARS.
        /// </summary>
        private static byte[] PreLoginReply()
        {
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            MemoryStream reply = new MemoryStream();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                reply.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
                offset += values[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] value in values)
            {
                reply.Write(value);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Opens the PostgreSQL connection that the session's calls go to, and acknowledges the
        /// login with TDS 7.4 and the collation that parameters are sent in.
        /// </summary>
        private static byte[] Login(NpgsqlConnection connection)
        {
            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                return new Reply().Error("Login failed: " + e.Message).Done(0xFD, 0x0002, 0).ToArray();
            }

            return new Reply()
                .Token(0xE3, w => { w.Write((byte)7); w.Write((byte)m_Collation.Length); w.Write(m_Collation); w.Write((byte)0); })
                .Token(0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); Reply.BVarChar(w, "SQL Server stand-in"); w.Write(new byte[] { 15, 0, 0x07, 0xD0 }); })
                .Done(0xFD, 0, 0)
                .ToArray();
        }

        /// <summary>
        /// Runs the stored procedure of an RPC request as a PostgreSQL function and returns its
        /// scalar, or PostgreSQL's error.
        /// </summary>
        private static byte[] Call(NpgsqlConnection connection, byte[] message)
        {
            BinaryReader request = new BinaryReader(new MemoryStream(message));
            request.ReadBytes(request.ReadInt32() - 4);
            ushort nameLength = request.ReadUInt16();
            if (nameLength == Max)
            {
                return new Reply().Error("Only stored procedures called by name are supported.").Done(0xFE, 0x0002, 0).ToArray();
            }
            string procedure = Encoding.Unicode.GetString(request.ReadBytes(nameLength * 2));
            request.ReadUInt16();

            List<string> names = new List<string>();
            NpgsqlCommand command = new NpgsqlCommand();
            while (request.BaseStream.Position < request.BaseStream.Length)
            {
                names.Add(Encoding.Unicode.GetString(request.ReadBytes(request.ReadByte() * 2)).TrimStart('@'));
                request.ReadByte();
                if (request.ReadByte() != NVarChar)
                {
                    return new Reply().Error("Only NVARCHAR parameters are supported.").Done(0xFE, 0x0002, 0).ToArray();
                }
                ushort maxLength = request.ReadUInt16();
                request.ReadBytes(m_Collation.Length);
                string value = maxLength == Max ? ReadPlp(request) : ReadShort(request);
                command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Text, Value = (object)value ?? DBNull.Value });
            }

            if (!m_Identifier.IsMatch(procedure) || !names.TrueForAll(m_Identifier.IsMatch))
            {
                return new Reply().Error("Invalid procedure or parameter name.").Done(0xFE, 0x0002, 0).ToArray();
            }

            command.Connection = connection;
            command.CommandText = "SELECT " + procedure + "(" + string.Join(", ", names.Select((name, i) => name + " => $" + (i + 1))) + ")";
            object result;
            try
            {
                using (command)
                {
                    result = command.ExecuteScalar();
                }
            }
            catch (PostgresException e)
            {
                return new Reply().Error(e.MessageText).Done(0xFE, 0x0002, 0).ToArray();
            }

            string text = result == null || result is DBNull ? null : Convert.ToString(result, CultureInfo.InvariantCulture);
            return new Reply()
                .Column()
                .Row(text)
                .Done(0xFF, 0x0010, 1)
                .Raw(w => { w.Write((byte)0x79); w.Write(0); })
                .Done(0xFE, 0, 0)
                .ToArray();
        }

        private static string ReadShort(BinaryReader request)
        {
            ushort length = request.ReadUInt16();
            return length == Max ? null : Encoding.Unicode.GetString(request.ReadBytes(length));
        }

        /// <summary>
        /// Reads a partially length-prefixed value: its chunks up to the empty one.
        /// </summary>
        private static string ReadPlp(BinaryReader request)
        {
            if (request.ReadUInt64() == PlpNull)
            {
                return null;
            }
            MemoryStream value = new MemoryStream();
            uint chunk;
            while ((chunk = request.ReadUInt32()) != 0)
            {
                value.Write(request.ReadBytes((int)chunk));
            }
            return Encoding.Unicode.GetString(value.ToArray());
        }

        /// <summary>
        /// The tokens of one reply.
        /// </summary>
        private class Reply
        {
            private readonly MemoryStream m_Buffer = new MemoryStream();
            private readonly BinaryWriter m_Writer;

            public Reply()
            {
                m_Writer = new BinaryWriter(m_Buffer);
            }

            public static void BVarChar(BinaryWriter w, string text)
            {
                w.Write((byte)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
            }

            public Reply Raw(Action<BinaryWriter> write)
            {
                write(m_Writer);
                return this;
            }

            /// <summary>
            /// A token whose body follows its two-byte length.
            /// </summary>
            public Reply Token(byte type, Action<BinaryWriter> body)
            {
                MemoryStream buffer = new MemoryStream();
                body(new BinaryWriter(buffer));
                m_Writer.Write(type);
                m_Writer.Write((ushort)buffer.Length);
                m_Writer.Write(buffer.ToArray());
                return this;
            }

            public Reply Error(string text)
            {
                return Token(0xAA, w =>
                {
                    w.Write(50000);
                    w.Write((byte)1);
                    w.Write((byte)16);
                    w.Write((ushort)text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                    BVarChar(w, "127.0.0.1");
                    BVarChar(w, "");
                    w.Write(1);
                });
            }

            /// <summary>
            /// One nullable NVARCHAR(MAX) column without a name.
            /// </summary>
            public Reply Column()
            {
                return Raw(w =>
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)1);
                    w.Write(0);
                    w.Write((ushort)0x0001);
                    w.Write(NVarChar);
                    w.Write(Max);
                    w.Write(m_Collation);
                    BVarChar(w, "");
                });
            }

            public Reply Row(string text)
            {
                return Raw(w =>
                {
                    w.Write((byte)0xD1);
                    if (text == null)
                    {
                        w.Write(PlpNull);
                        return;
                    }
                    byte[] value = Encoding.Unicode.GetBytes(text);
                    w.Write((ulong)value.Length);
                    if (value.Length > 0)
                    {
                        w.Write(value.Length);
                        w.Write(value);
                    }
                    w.Write(0);
                });
            }

            public Reply Done(byte token, ushort status, ulong rowCount)
            {
                return Raw(w =>
                {
                    w.Write(token);
                    w.Write(status);
                    w.Write((ushort)0);
                    w.Write(rowCount);
                });
            }

            public byte[] ToArray()
            {
                m_Writer.Flush();
                return m_Buffer.ToArray();
            }
        }
    }
}
