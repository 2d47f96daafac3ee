// Stand-in for a MongoDB server, which can't be had here: it speaks MongoDB's wire protocol on
// 127.0.0.1 and keeps its databases in memory, for what this project's calls send.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    /// <summary>
    /// Accepts connections on 127.0.0.1 and answers OP_QUERY commands with OP_REPLY and OP_MSG
    /// commands with OP_MSG; a port of 0 takes a free one.
    /// </summary>
    public class Server : IDisposable
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;

        private readonly TcpListener listener;
        private readonly Store store = new Store();
        private int nextRequestId;

        public int Port { get; }

        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Stop();

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        int requestId = reader.ReadInt32();
                        reader.ReadInt32(); // responseTo
                        int opCode = reader.ReadInt32();
                        var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                        byte[] reply;
                        if (opCode == OpQuery)
                            reply = ReplyToQuery(body, requestId);
                        else if (opCode == OpMsg)
                            reply = ReplyToMsg(body, requestId);
                        else
                            return;
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }

        /// <summary>
        /// OP_QUERY: flags, the full collection name, skip, count, then the command document.
        /// </summary>
        private byte[] ReplyToQuery(BinaryReader body, int requestId)
        {
            body.ReadInt32();
            string collection = ReadCString(body);
            body.ReadInt32();
            body.ReadInt32();
            var command = ReadDocument(body);
            if (command.Contains("$query"))
                command = command["$query"].AsBsonDocument;
            if (!command.Contains("$db"))
                command["$db"] = collection.Substring(0, collection.IndexOf('.'));
            var answer = store.Run(command).ToBson();
            return Message(OpReply, requestId, w =>
            {
                w.Write(0);      // responseFlags
                w.Write(0L);     // cursorID
                w.Write(0);      // startingFrom
                w.Write(1);      // numberReturned
                w.Write(answer);
            });
        }

        /// <summary>
        /// OP_MSG: flag bits, then sections: kind 0 holds the command, kind 1 a named sequence of
        /// documents that joins the command as an array.
        /// </summary>
        private byte[] ReplyToMsg(BinaryReader body, int requestId)
        {
            uint flags = body.ReadUInt32();
            // The trailing checksum is skipped unchecked, while MongoDB verifies it.
            long end = body.BaseStream.Length - ((flags & 1) != 0 ? 4 : 0);
            BsonDocument command = null;
            var sequences = new BsonDocument();
            while (body.BaseStream.Position < end)
            {
                byte kind = body.ReadByte();
                if (kind == 0)
                {
                    command = ReadDocument(body);
                }
                else
                {
                    long sectionEnd = body.BaseStream.Position + body.ReadInt32();
                    string name = ReadCString(body);
                    var documents = new BsonArray();
                    while (body.BaseStream.Position < sectionEnd)
                        documents.Add(ReadDocument(body));
                    sequences[name] = documents;
                }
            }
            command.Merge(sequences, true);
            var answer = store.Run(command).ToBson();
            if ((flags & 2) != 0) // moreToCome: the client wants no answer
                return null;
            return Message(OpMsg, requestId, w =>
            {
                w.Write(0u);
                w.Write((byte)0);
                w.Write(answer);
            });
        }

        private byte[] Message(int opCode, int responseTo, Action<BinaryWriter> writeBody)
        {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            writer.Write(0);
            writer.Write(Interlocked.Increment(ref nextRequestId));
            writer.Write(responseTo);
            writer.Write(opCode);
            writeBody(writer);
            writer.Flush();
            var bytes = buffer.ToArray();
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 0);
            return bytes;
        }

        private static BsonDocument ReadDocument(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            reader.BaseStream.Position -= 4;
            return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(size));
        }

        private static string ReadCString(BinaryReader reader)
        {
            var bytes = new MemoryStream();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                bytes.WriteByte(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
