// Stands in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt); written from the callers in src/.
// A small MQTT 3.1.1 client over TcpClient (optionally SslStream): CONNECT/CONNACK, SUBSCRIBE/SUBACK,
// incoming PUBLISH at QoS 0/1/2, keep-alive with PINGREQ/PINGRESP and DISCONNECT.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>Handler for <see cref="MqttClient.MqttMsgPublishReceived"/>.</summary>
    public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

    /// <summary>Handler for <see cref="MqttClient.ConnectionClosed"/>.</summary>
    public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

    /// <summary>MQTT 3.1.1 client.</summary>
    public class MqttClient
    {
        /// <summary>Keep-alive period sent in CONNECT, in seconds.</summary>
        public const ushort KeepAlivePeriodSeconds = 60;

        private const int ConnectTimeoutMs = 30000;

        // Control packet types (upper nibble of the first header byte).
        private const byte CONNECT = 1, CONNACK = 2, PUBLISH = 3, PUBACK = 4, PUBREC = 5, PUBREL = 6,
            PUBCOMP = 7, SUBSCRIBE = 8, SUBACK = 9, UNSUBACK = 11, PINGREQ = 12, PINGRESP = 13, DISCONNECT = 14;

        private readonly string _host;
        private readonly int _port;
        private readonly bool _secure;
        private readonly X509Certificate _caCert;
        private readonly X509Certificate _clientCert;
        private readonly MqttSslProtocols _sslProtocol;

        private readonly object _connectLock = new object();
        private volatile Session _session;
        private int _nextPacketId;

        /// <summary>Raised (on a dispatch thread) for every application message received.</summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        /// <summary>Raised once when the connection ends (socket dropped, read/write error, keep-alive
        /// timeout or <see cref="Disconnect"/>).</summary>
        public event ConnectionClosedEventHandler ConnectionClosed;

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert,
            X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            if (string.IsNullOrEmpty(brokerHostName)) throw new ArgumentNullException("brokerHostName");
            if (brokerPort <= 0 || brokerPort > 65535) throw new ArgumentOutOfRangeException("brokerPort");
            _host = brokerHostName;
            _port = brokerPort;
            _secure = secure;
            _caCert = caCert;
            _clientCert = clientCert;
            _sslProtocol = sslProtocol;
        }

        /// <summary>True between a successful CONNACK and the end of the connection.</summary>
        public bool IsConnected
        {
            get
            {
                Session s = _session;
                return s != null && s.Connected;
            }
        }

        /// <summary>Opens the connection with a clean session and waits for CONNACK.
        /// Returns the CONNACK return code (0 = accepted); on any other code the socket is closed.
        /// Throws when the network connection or the handshake fails.</summary>
        public byte Connect(string clientId, string username, string password)
        {
            if (clientId == null) throw new ArgumentNullException("clientId");
            lock (_connectLock)
            {
                if (IsConnected) throw new InvalidOperationException("The client is already connected.");

                // Connection, TLS and handshake failures leave this stub as plain SocketException,
                // AuthenticationException or IOException. M2Mqtt's Connect instead wraps a failed
                // connection in its own MqttConnectionException and reports a missing CONNACK as
                // an MqttCommunicationException.
                TcpClient tcp = OpenTcp();
                Stream stream = null;
                try
                {
                    tcp.NoDelay = true;
                    stream = tcp.GetStream();
                    if (_secure)
                    {
                        var ssl = new SslStream(stream, false, ValidateServerCertificate);
                        var clientCerts = new X509CertificateCollection();
                        if (_clientCert != null) clientCerts.Add(_clientCert);
                        ssl.AuthenticateAsClient(_host, clientCerts, ToSslProtocols(_sslProtocol), false);
                        stream = ssl;
                    }

                    byte[] connectPacket = BuildConnect(clientId, username, password);
                    stream.Write(connectPacket, 0, connectPacket.Length);
                    stream.Flush();

                    tcp.ReceiveTimeout = ConnectTimeoutMs;
                    byte header;
                    byte[] body;
                    try
                    {
                        ReadPacket(stream, out header, out body);
                    }
                    catch (IOException e)
                    {
                        throw new IOException("No CONNACK received from the MQTT broker.", e);
                    }
                    tcp.ReceiveTimeout = 0;
                    if ((header >> 4) != CONNACK || body.Length < 2)
                        throw new IOException("Unexpected packet from the MQTT broker instead of CONNACK.");

                    byte returnCode = body[1];
                    if (returnCode != 0)
                    {
                        stream.Dispose();
                        tcp.Close();
                        return returnCode;
                    }

                    var session = new Session(this, tcp, stream);
                    _session = session;
                    session.Start();
                    return returnCode;
                }
                catch
                {
                    if (stream != null) stream.Dispose();
                    tcp.Close();
                    throw;
                }
            }
        }

        /// <summary>Sends SUBSCRIBE for the given topic filters and QoS levels; returns the packet id.
        /// The broker's SUBACK is read by the receive thread.</summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (topics == null || qosLevels == null || topics.Length == 0 || topics.Length != qosLevels.Length)
                throw new ArgumentException("topics and qosLevels must be non-empty and of the same length.");
            Session s = RequireSession();

            ushort packetId = NextPacketId();
            var payload = new MemoryStream();
            WriteUInt16(payload, packetId);
            for (int i = 0; i < topics.Length; i++)
            {
                if (string.IsNullOrEmpty(topics[i])) throw new ArgumentException("Empty topic filter.");
                if (qosLevels[i] > MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE) throw new ArgumentException("Bad QoS level.");
                WriteString(payload, topics[i]);
                payload.WriteByte(qosLevels[i]);
            }
            s.Send(BuildPacket((SUBSCRIBE << 4) | 0x02, payload.ToArray()));
            return packetId;
        }

        /// <summary>Sends DISCONNECT and closes the connection.</summary>
        public void Disconnect()
        {
            Session s = _session;
            if (s == null) return;
            try
            {
                if (s.Connected) s.Send(new byte[] { DISCONNECT << 4, 0 });
            }
            finally
            {
                s.Close();
            }
        }

        // ----------------------------------------------------------------------------------------

        private Session RequireSession()
        {
            Session s = _session;
            if (s == null || !s.Connected) throw new InvalidOperationException("The client is not connected.");
            return s;
        }

        private ushort NextPacketId()
        {
            while (true)
            {
                ushort id = unchecked((ushort)Interlocked.Increment(ref _nextPacketId));
                if (id != 0) return id;
            }
        }

        private TcpClient OpenTcp()
        {
            IPAddress[] addresses;
            IPAddress literal;
            if (IPAddress.TryParse(_host, out literal)) addresses = new[] { literal };
            else addresses = Dns.GetHostAddresses(_host);
            if (addresses.Length == 0) throw new SocketException((int)SocketError.HostNotFound);

            Exception last = null;
            foreach (IPAddress address in addresses)
            {
                var tcp = new TcpClient(address.AddressFamily);
                try
                {
                    IAsyncResult ar = tcp.BeginConnect(address, _port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
                    {
                        tcp.Close();
                        last = new SocketException((int)SocketError.TimedOut);
                        continue;
                    }
                    tcp.EndConnect(ar);
                    return tcp;
                }
                catch (Exception e)
                {
                    tcp.Close();
                    last = e;
                }
            }
            throw last;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None) return true;
            // With an explicit CA certificate, accept a chain that ends at that CA.
            if (_caCert == null || certificate == null || errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return false;
            var ca = new X509Certificate2(_caCert);
            using (var own = new X509Chain())
            {
                own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                own.ChainPolicy.ExtraStore.Add(ca);
                if (!own.Build(new X509Certificate2(certificate))) return false;
                X509ChainElement root = own.ChainElements[own.ChainElements.Count - 1];
                return root.Certificate.Thumbprint == ca.Thumbprint;
            }
        }

        private static SslProtocols ToSslProtocols(MqttSslProtocols p)
        {
            switch (p)
            {
#pragma warning disable 618
                case MqttSslProtocols.SSLv3: return SslProtocols.Ssl3;
#pragma warning restore 618
                case MqttSslProtocols.TLSv1_0: return SslProtocols.Tls;
                case MqttSslProtocols.TLSv1_1: return SslProtocols.Tls11;
                case MqttSslProtocols.TLSv1_2: return SslProtocols.Tls12;
                default: return SslProtocols.None; // let the OS choose
            }
        }

        private static byte[] BuildConnect(string clientId, string username, string password)
        {
            bool hasUser = !string.IsNullOrEmpty(username);
            bool hasPassword = hasUser && !string.IsNullOrEmpty(password);

            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4); // protocol level 3.1.1
            byte flags = 0x02; // clean session
            if (hasUser) flags |= 0x80;
            if (hasPassword) flags |= 0x40;
            body.WriteByte(flags);
            WriteUInt16(body, KeepAlivePeriodSeconds);
            WriteString(body, clientId);
            if (hasUser) WriteString(body, username);
            if (hasPassword) WriteString(body, password);
            return BuildPacket(CONNECT << 4, body.ToArray());
        }

        private static byte[] BuildPacket(int firstByte, byte[] body)
        {
            var packet = new MemoryStream(body.Length + 5);
            packet.WriteByte((byte)firstByte);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0) digit |= 0x80;
                packet.WriteByte(digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            return packet.ToArray();
        }

        private static byte[] BuildAck(byte type, int flags, ushort packetId)
        {
            return new byte[] { (byte)((type << 4) | flags), 2, (byte)(packetId >> 8), (byte)packetId };
        }

        private static void WriteUInt16(Stream s, ushort value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > 0xFFFF) throw new ArgumentException("String too long for MQTT.");
            WriteUInt16(s, (ushort)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads one control packet: the fixed header byte and the body of
        /// "remaining length" bytes.</summary>
        private static void ReadPacket(Stream stream, out byte header, out byte[] body)
        {
            int first = stream.ReadByte();
            if (first < 0) throw new EndOfStreamException("Connection closed by the broker.");
            header = (byte)first;

            int length = 0, multiplier = 1, count = 0;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException("Connection closed by the broker.");
                length += (b & 0x7F) * multiplier;
                if ((b & 0x80) == 0) break;
                multiplier *= 128;
                if (++count >= 4) throw new IOException("Malformed remaining length.");
            }

            body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) throw new EndOfStreamException("Connection closed by the broker.");
                read += n;
            }
        }

        private void OnSessionClosed(Session s)
        {
            ConnectionClosedEventHandler handler = ConnectionClosed;
            if (handler != null)
            {
                try { handler(this, EventArgs.Empty); }
                catch { /* a failing handler must not break the client */ }
            }
        }

        private void Deliver(MqttMsgPublishEventArgs e)
        {
            MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
            if (handler != null)
            {
                try { handler(this, e); }
                catch { /* a failing handler must not stop delivery of later messages */ }
            }
        }

        // ----------------------------------------------------------------------------------------

        /// <summary>One open network connection with its receive, dispatch and keep-alive machinery.</summary>
        private sealed class Session
        {
            private readonly MqttClient _owner;
            private readonly TcpClient _tcp;
            private readonly Stream _stream;
            private readonly object _writeLock = new object();
            private readonly BlockingCollection<MqttMsgPublishEventArgs> _deliveries =
                new BlockingCollection<MqttMsgPublishEventArgs>();
            // QoS 2 messages received (PUBREC sent) and waiting for PUBREL.
            private readonly Dictionary<ushort, MqttMsgPublishEventArgs> _qos2Pending =
                new Dictionary<ushort, MqttMsgPublishEventArgs>();
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private Timer _keepAliveTimer;
            private long _lastSentMs;
            private long _pingSentMs = -1;
            private int _closed;

            public Session(MqttClient owner, TcpClient tcp, Stream stream)
            {
                _owner = owner;
                _tcp = tcp;
                _stream = stream;
            }

            public bool Connected { get { return Volatile.Read(ref _closed) == 0; } }

            public void Start()
            {
                new Thread(ReceiveLoop) { IsBackground = true, Name = "MqttClient receive" }.Start();
                new Thread(DispatchLoop) { IsBackground = true, Name = "MqttClient dispatch" }.Start();
                _keepAliveTimer = new Timer(KeepAliveTick, null, 1000, 1000);
            }

            public void Send(byte[] packet)
            {
                try
                {
                    lock (_writeLock)
                    {
                        _stream.Write(packet, 0, packet.Length);
                        _stream.Flush();
                        Interlocked.Exchange(ref _lastSentMs, _clock.ElapsedMilliseconds);
                    }
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
            }

            public void Close()
            {
                if (Interlocked.Exchange(ref _closed, 1) != 0) return;
                Timer timer = _keepAliveTimer;
                if (timer != null) timer.Dispose();
                try { _stream.Dispose(); } catch { }
                try { _tcp.Close(); } catch { }
                _deliveries.CompleteAdding();
                _owner.OnSessionClosed(this);
            }

            private void KeepAliveTick(object state)
            {
                if (!Connected) return;
                long now = _clock.ElapsedMilliseconds;
                long keepAliveMs = KeepAlivePeriodSeconds * 1000L;
                long pingSent = Interlocked.Read(ref _pingSentMs);
                if (pingSent >= 0)
                {
                    // No PINGRESP within one keep-alive period: the connection is dead.
                    if (now - pingSent > keepAliveMs) Close();
                    return;
                }
                if (now - Interlocked.Read(ref _lastSentMs) >= keepAliveMs * 3 / 4)
                {
                    Interlocked.Exchange(ref _pingSentMs, now);
                    try { Send(new byte[] { PINGREQ << 4, 0 }); }
                    catch { /* Send already closed the session */ }
                }
            }

            private void ReceiveLoop()
            {
                try
                {
                    while (Connected)
                    {
                        byte header;
                        byte[] body;
                        ReadPacket(_stream, out header, out body);
                        Handle(header, body);
                    }
                }
                catch (Exception)
                {
                    // socket dropped, read error or malformed packet: fall through to Close
                }
                Close();
            }

            private void Handle(byte header, byte[] body)
            {
                int type = header >> 4;
                switch (type)
                {
                    case PUBLISH:
                        HandlePublish(header, body);
                        break;
                    case PUBREL:
                        {
                            ushort id = ReadUInt16(body, 0);
                            MqttMsgPublishEventArgs msg;
                            bool found;
                            lock (_qos2Pending)
                            {
                                found = _qos2Pending.TryGetValue(id, out msg);
                                if (found) _qos2Pending.Remove(id);
                            }
                            if (found) Enqueue(msg);
                            Send(BuildAck(PUBCOMP, 0, id));
                            break;
                        }
                    case PINGRESP:
                        Interlocked.Exchange(ref _pingSentMs, -1);
                        break;
                    // M2Mqtt raises its MqttMsgSubscribed event when a SUBACK arrives. This stub
                    // has no such event and drops the packet.
                    case SUBACK:
                        // body: packet id + one return code per topic (0x80 = failure); nothing waits on it.
                        break;
                    // M2Mqtt's client can also publish and unsubscribe and raises events for these
                    // acknowledgements. This stub has neither operation, so these packets are read
                    // and discarded.
                    case PUBACK:
                    case PUBREC:
                    case PUBCOMP:
                    case UNSUBACK:
                    case CONNACK:
                        // this client does not publish or unsubscribe; nothing to do
                        break;
                    default:
                        throw new IOException("Unexpected MQTT packet type " + type + ".");
                }
            }

            private void HandlePublish(byte header, byte[] body)
            {
                byte qos = (byte)((header >> 1) & 0x03);
                bool retain = (header & 0x01) != 0;
                if (qos > 2) throw new IOException("Invalid QoS in PUBLISH.");

                int topicLength = ReadUInt16(body, 0);
                int pos = 2;
                if (pos + topicLength > body.Length) throw new IOException("Malformed PUBLISH.");
                string topic = Encoding.UTF8.GetString(body, pos, topicLength);
                pos += topicLength;
                ushort packetId = 0;
                if (qos > 0)
                {
                    packetId = ReadUInt16(body, pos);
                    pos += 2;
                }
                byte[] payload = new byte[body.Length - pos];
                Buffer.BlockCopy(body, pos, payload, 0, payload.Length);
                var msg = new MqttMsgPublishEventArgs(topic, payload, qos, retain);

                switch (qos)
                {
                    case 0:
                        Enqueue(msg);
                        break;
                    case 1:
                        Enqueue(msg);
                        Send(BuildAck(PUBACK, 0, packetId));
                        break;
                    case 2:
                        // Keep it until PUBREL so a redelivered PUBLISH is handed over only once.
                        lock (_qos2Pending)
                        {
                            if (!_qos2Pending.ContainsKey(packetId)) _qos2Pending[packetId] = msg;
                        }
                        Send(BuildAck(PUBREC, 0, packetId));
                        break;
                }
            }

            private void Enqueue(MqttMsgPublishEventArgs msg)
            {
                try { _deliveries.Add(msg); }
                catch (InvalidOperationException) { /* closed meanwhile */ }
            }

            private void DispatchLoop()
            {
                foreach (MqttMsgPublishEventArgs msg in _deliveries.GetConsumingEnumerable())
                    _owner.Deliver(msg);
            }

            private static ushort ReadUInt16(byte[] data, int offset)
            {
                if (offset + 2 > data.Length) throw new IOException("Malformed MQTT packet.");
                return (ushort)((data[offset] << 8) | data[offset + 1]);
            }
        }
    }
}
