// Stand-in for the application server's host: speaks the .NET Message Framing protocol that the
// client's NetTcpBinding(SecurityMode.None) speaks, on 127.0.0.1, and dispatches each request to
// the service through the IKNmDaconWCF contract by reflection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmDaconBD.ServiceReference;

namespace AppServer
{
    public class AppServerHost
    {
        private const String FaultAction = "http://www.w3.org/2005/08/addressing/soap/fault";
        private static readonly String Namespace = typeof(IKNmDaconWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;

        private readonly IKNmDaconWCF service;
        private readonly int port;
        private readonly MessageEncoderFactory encoderFactory = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory();
        private readonly BufferManager bufferManager = BufferManager.CreateBufferManager(0, int.MaxValue);
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private TcpListener listener;

        public AppServerHost(IKNmDaconWCF service, int port)
        {
            this.service = service;
            this.port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var accepting = listener;
            new Thread(() => Accept(accepting)) { IsBackground = true }.Start();
        }

        /// <summary>Closes the listener and every open connection.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                foreach (TcpClient client in connections)
                {
                    client.LingerState = new LingerOption(true, 0); // reset, as a server that goes away
                    client.Close();
                }
                connections.Clear();
            }
        }

        private void Accept(TcpListener accepting)
        {
            try
            {
                while (true)
                {
                    TcpClient client = accepting.AcceptTcpClient();
                    lock (connections)
                        connections.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    ReadPreamble(stream);
                    stream.WriteByte(0x0B); // preamble ack
                    MessageEncoder encoder = encoderFactory.CreateSessionEncoder();
                    int record;
                    while ((record = stream.ReadByte()) == 0x06) // sized envelope
                    {
                        byte[] request = ReadBytes(stream, ReadLength(stream));
                        Message reply = Dispatch(encoder.ReadMessage(new ArraySegment<byte>(request), bufferManager), encoder.MessageVersion);
                        ArraySegment<byte> encoded = encoder.WriteMessage(reply, int.MaxValue, bufferManager);
                        stream.WriteByte(0x06);
                        WriteLength(stream, encoded.Count);
                        stream.Write(encoded.Array, encoded.Offset, encoded.Count);
                    }
                    if (record == 0x07) // end
                        stream.WriteByte(0x07);
                }
            }
            catch (IOException)
            {
                // the connection was closed
            }
            catch (ObjectDisposedException)
            {
                // the connection was closed by Stop
            }
            finally
            {
                lock (connections)
                    connections.Remove(client);
            }
        }

        private static void ReadPreamble(Stream stream)
        {
            while (true)
            {
                switch (stream.ReadByte())
                {
                    case 0x00: ReadBytes(stream, 2); break; // version
                    case 0x01: ReadBytes(stream, 1); break; // mode
                    case 0x02: ReadBytes(stream, ReadLength(stream)); break; // via
                    case 0x03: ReadBytes(stream, 1); break; // known encoding
                    case 0x0C: return; // preamble end
                    default: throw new IOException("Unexpected preamble record");
                }
            }
        }

        private Message Dispatch(Message request, MessageVersion version)
        {
            String action = request.Headers.Action;
            MethodInfo method = typeof(IKNmDaconWCF).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            Type[] knownTypes = method.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            using (XmlDictionaryReader body = request.GetReaderAtBodyContents())
            {
                body.ReadStartElement(method.Name, Namespace);
                foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
                    args[parameter.Position] = Serializer(PartType(parameter), parameter.Name, knownTypes).ReadObject(body);
            }

            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(version, action + "Response", new ReplyWriter(method, result, args, knownTypes));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException fault)
            {
                reply = Message.CreateMessage(version, fault.Code, fault.Message, FaultAction);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static Type PartType(ParameterInfo parameter)
        {
            return parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
        }

        private static DataContractSerializer Serializer(Type type, String name, Type[] knownTypes)
        {
            return new DataContractSerializer(type, name, Namespace, knownTypes);
        }

        /// <summary>Writes {operation}Response: {operation}Result unless void, then each ref and out parameter.</summary>
        private class ReplyWriter : BodyWriter
        {
            private readonly MethodInfo method;
            private readonly object result;
            private readonly object[] args;
            private readonly Type[] knownTypes;

            public ReplyWriter(MethodInfo method, object result, object[] args, Type[] knownTypes) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
                this.knownTypes = knownTypes;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Namespace);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result", knownTypes).WriteObject(writer, result);
                foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(PartType(parameter), parameter.Name, knownTypes).WriteObject(writer, args[parameter.Position]);
                writer.WriteEndElement();
            }
        }

        private static int ReadLength(Stream stream)
        {
            int length = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed");
                length |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return length;
            }
        }

        private static void WriteLength(Stream stream, int length)
        {
            while (length >= 0x80)
            {
                stream.WriteByte((byte)(length | 0x80));
                length >>= 7;
            }
            stream.WriteByte((byte)length);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }
    }
}
