// Stand-in for SQL Server, which does not run on these machines: it speaks as much TDS as
// Microsoft.Data.SqlClient needs with Encrypt=false, and hands each batch to TSql.
namespace SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Listens on 127.0.0.1 and answers each connection on its own thread
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// The one database that every connection shares
        /// </summary>
        public static readonly TSql Database = new TSql();

        /// <summary>
        /// Arguments: the port, then the T-SQL scripts to run at start
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + Start(int.Parse(args[0]), args[1..]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the scripts, batch by batch on lines that say GO, and starts to listen; returns the port
        /// </summary>
        /// <param name="port"></param>
        /// <param name="scripts"></param>
        /// <returns></returns>
        public static int Start(int port, params string[] scripts)
        {
            foreach (string script in scripts)
                foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    Database.Run(batch);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); new Thread(() => Serve(client)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Answers PRELOGIN, LOGIN7 and SQLBatch messages until the client goes
        /// </summary>
        /// <param name="client"></param>
        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[8];
                try
                {
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        do
                        {
                            stream.ReadExactly(header);
                            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                            stream.ReadExactly(body);
                            message.Write(body);
                        }
                        while ((header[1] & 0x01) == 0);
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(reply, Encoding.Unicode);
                        if (header[0] == 0x12) writer.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 });
                        else if (header[0] == 0x10)
                        {
                            writer.Write((byte)0xAD);
                            writer.Write((ushort)(1 + 4 + 1 + 2 * "SqlServer".Length + 4));
                            writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                            Name(writer, "SqlServer");
                            writer.Write(new byte[] { 0x10, 0x00, 0x00, 0x00 });
                            Done(writer, 0, 0);
                        }
                        else if (header[0] == 0x01)
                        {
                            byte[] batch = message.ToArray();
                            Answer(writer, Encoding.Unicode.GetString(batch[BitConverter.ToInt32(batch, 0)..]));
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (EndOfStreamException) { }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Writes each result set of the batch, or the error that stopped it
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="batch"></param>
        static void Answer(BinaryWriter writer, string batch)
        {
            List<(string[] Columns, List<string[]> Rows)> results;
            try
            {
                results = Database.Run(batch);
            }
            catch (Exception ex)
            {
                MemoryStream error = new MemoryStream();
                BinaryWriter token = new BinaryWriter(error, Encoding.Unicode);
                token.Write(50000);
                token.Write(new byte[] { 0x01, 16 });
                token.Write((ushort)ex.Message.Length);
                token.Write(ex.Message.ToCharArray());
                Name(token, "SqlServer");
                Name(token, "");
                token.Write(1);
                writer.Write((byte)0xAA);
                writer.Write((ushort)error.Length);
                writer.Write(error.ToArray());
                Done(writer, 0x02, 0);
                return;
            }
            foreach ((string[] columns, List<string[]> rows) in results)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)columns.Length);
                foreach (string column in columns)
                {
                    writer.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    Name(writer, column);
                }
                foreach (string[] row in rows)
                {
                    writer.Write((byte)0xD1);
                    foreach (string value in row)
                    {
                        writer.Write((ushort)(value == null ? 0xFFFF : 2 * value.Length));
                        if (value != null) writer.Write(value.ToCharArray());
                    }
                }
                Done(writer, 0x11, rows.Count);
            }
            Done(writer, 0, 0);
        }

        /// <summary>
        /// Writes a B_VARCHAR: its length in characters, then UTF-16LE
        /// </summary>
        static void Name(BinaryWriter writer, string name)
        {
            writer.Write((byte)name.Length);
            writer.Write(name.ToCharArray());
        }

        /// <summary>
        /// Writes a DONE token
        /// </summary>
        static void Done(BinaryWriter writer, ushort status, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rows);
        }

        /// <summary>
        /// Sends the reply in packets of type 0x04 of at most 4096 bytes
        /// </summary>
        static void Send(NetworkStream stream, byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4088, data.Length - offset);
                bool last = offset + size == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id++, 0 });
                stream.Write(data, offset, size);
                offset += size;
            }
            while (offset < data.Length);
        }
    }
}
