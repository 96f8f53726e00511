// Stand-in for SQL Server with its linked OLAP server, which can't be had here: a TDS server on
// 127.0.0.1 that the real System.Data.SqlClient talks to. It answers every SQL batch with the
// rows of a CSV data file (first line the column names, an empty field NULL), reporting their
// count before the result set, as SQL Server does for the inserts of the script that
// MdxToSqlBuilder.GetSqlCommand writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public sealed class SqlServer : IDisposable
    {
        const int PacketSize = 4096;
        const ushort DoneCount = 0x0010;
        const ushort DoneMore = 0x0001;

        readonly string[] columns;
        readonly string[][] rows;
        readonly TcpListener listener;

        public SqlServer(int port, string dataFile)
        {
            var lines = File.ReadAllLines(dataFile).Where(l => l.Length > 0).Select(l => l.Split(',')).ToArray();
            columns = lines[0];
            rows = lines.Skip(1).ToArray();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new SqlServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{args[0]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                int type;
                while ((type = ReadMessage(stream)) >= 0)
                {
                    // Packet types other than these four, such as RPC requests, get no reply, so a
                    // client that sends one waits; SQL Server answers them.
                    switch (type)
                    {
                        case 0x12: // PRELOGIN: a version, and encryption not supported
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 0x0F, 0, 0x07, 0xD0, 0, 0, 0x02 });
                            break;
                        case 0x10: // LOGIN7
                            // Any login is accepted without checking the name or password, unlike
                            // SQL Server.
                            var login = Tokens();
                            login.Write((byte)0xAD);
                            login.Write((ushort)10);
                            login.Write(new byte[] { 0x01, 0x74, 0, 0, 0x04, 0, 0x0F, 0, 0x07, 0xD0 });
                            Done(login, 0xFD, 0, 0, 0);
                            Send(stream, ((MemoryStream)login.BaseStream).ToArray());
                            break;
                        case 0x01: // SQL batch
                            // The batch text is read but never looked at. Every batch gets the
                            // same result set, whereas SQL Server runs the batch.
                            Send(stream, ResultSet());
                            break;
                        case 0x06: // ATTENTION
                            var attention = Tokens();
                            Done(attention, 0xFD, 0x0020, 0, 0);
                            Send(stream, ((MemoryStream)attention.BaseStream).ToArray());
                            break;
                    }
                }
            }
        }

        byte[] ResultSet()
        {
            var w = Tokens();
            Done(w, 0xFF, DoneCount | DoneMore, 0xC3, rows.Length);

            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            foreach (var name in columns)
            {
                // Every column gets the same type metadata and every value is sent as UTF-16 text,
                // so numbers reach the client as strings rather than the numeric types SQL Server
                // would report.
                w.Write(0u);
                w.Write((ushort)0x0009);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                w.Write((byte)name.Length);
                w.Write(Encoding.Unicode.GetBytes(name));
            }

            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    string value = i < row.Length ? row[i] : "";
                    w.Write(value.Length == 0 ? (ushort)0xFFFF : (ushort)(value.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(value));
                }
            }

            Done(w, 0xFD, DoneCount, 0xC1, rows.Length);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static BinaryWriter Tokens()
        {
            return new BinaryWriter(new MemoryStream());
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        /// <summary>
        /// Reads one whole message and gives its packet type, or -1 when the client has gone.
        /// </summary>
        static int ReadMessage(Stream stream)
        {
            var header = new byte[8];
            do
            {
                if (!ReadAll(stream, header))
                {
                    return -1;
                }
                var payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadAll(stream, payload))
                {
                    return -1;
                }
            }
            while ((header[1] & 0x01) == 0);
            return header[0];
        }

        static bool ReadAll(Stream stream, byte[] buffer)
        {
            try
            {
                stream.ReadExactly(buffer);
                return true;
            }
            catch (Exception e) when (e is EndOfStreamException || e is IOException)
            {
                return false;
            }
        }

        static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(payload, offset, length);
                offset += length;
            }
            while (offset < payload.Length);
        }
    }
}
