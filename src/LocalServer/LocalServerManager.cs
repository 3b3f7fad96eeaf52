/*
 * Runs a TCP link for Fidelio-style messages that either listens for any number of clients (server
 * mode) or connects out to one configured host (client mode), chosen from application settings on
 * each Start. Bytes read from a socket are decoded with that socket's own decoder, split into
 * messages at each ETX character and parsed; when the key code matches the configured device, or
 * no device is set, the message goes to a view model on the UI dispatcher or is answered directly.
 * Outgoing strings are framed by FidelioParser.Create and sent to every accepted client or to the
 * single outbound socket. State lives in the lazily created singleton and the static Status
 * object; client-mode failures schedule a randomized Retry that calls Start again, and Start
 * always closes the previous listener and outbound socket first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.ViewModels;

namespace SydeLix.MultiFamily.LocalServer
{
    public class LocalServerManager
    {
        /// <summary>
        /// Receive buffer size for sockets accepted in server mode; the outbound client socket uses
        /// 4096 bytes instead.
        /// </summary>
        private const int BUFFER = 1024;

        /// <summary>
        /// Static, so the UI can bind to it before the singleton exists and it survives Stop and
        /// re-creation.
        /// </summary>
        private static readonly ServerMode _Status = new ServerMode();

        private static readonly object _instanceLock = new object();

        private static LocalServerManager _instance;

        /// <summary>
        /// Sockets accepted in server mode: added in AcceptCallback, removed when a read returns
        /// zero bytes or fails, and written to by SendDataImpl.
        /// </summary>
        private readonly System.Collections.Generic.List<Socket> _clients = new System.Collections.Generic.List<Socket>();

        /// <summary>
        /// Set only in client mode; in server mode the log lines show whatever a previous
        /// client-mode start left here.
        /// </summary>
        private string _ip;
        private int _port;

        /// <summary>
        /// Key-code filter for incoming messages; null or whitespace accepts every device.
        /// </summary>
        private string _device;

        public static ServerMode Status => _Status;

        public static LocalServerManager Instance
        {
            // Created on first access under the lock; after Stop clears _instance, the next access
            // builds a new manager.
            get { lock (_instanceLock) { return _instance ?? (_instance = new LocalServerManager()); } }
        }

        /// <summary>
        /// First IPv4 address of this host; stays null if the host has none.
        /// </summary>
        public string _LocalIp { get; private set; }
        private Socket _client;
        private Socket _server;

        private bool _serverMode;

        /// <summary>
        /// Called with true once an outbound connection completes and with false on start or
        /// connect failures; every call is null-conditional, so no handler is required.
        /// </summary>
        private StatusUpdate StatusUpdateCallback { get; set; }

        public LocalServerManager()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    _LocalIp = ip.ToString();
                    return;
                }
            }
        }

        /// <summary>
        /// Shutdown throws on a socket that never connected, so its errors are ignored and Close in
        /// the finally block still runs.
        /// </summary>
        private void CloseSocket(Socket socket)
        {
            if (socket == null)
                return;
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Closes only the listener and the outbound socket; sockets already accepted into _clients
        /// stay open.
        /// </summary>
        private void CloseAllSocket()
        {
            L.Trace(L.T.LS, $"LocalServer.CloseAllSocket(serverMode: {_serverMode}) - {_ip}, {_port}, {_device}");
            CloseSocket(_server);
            CloseSocket(_client);
            _server = null;
            _client = null;
        }

        public void Stop()
        {
            L.Trace(L.T.LS, $"LocalServer.Stop()");
            // Acts on the singleton rather than on this; clearing _instance also makes pending
            // Retry calls skip their restart.
            _instance?.CloseAllSocket();
            _instance = null;
        }

        public void Start()
        {
            // Closing first lets a restart rebind the same port and drops an older outbound socket
            // before a new one is created.
            CloseAllSocket();

            _serverMode = Settings.Default.ServerMode;
            Status.Enable = _serverMode;
            Status.Running = false;

            try
            {
                var ipstr = Settings.Default.Ip;
                var portstr = Settings.Default.Port;
                _device = Settings.Default.Device;

                // _ip and _port are logged before this run assigns them, so they show the previous
                // values.
                L.Trace(L.T.LS, $"LocalServer.Start(serverMode: {_serverMode}) - {_ip}, {_port}, {_device}");
                if (_serverMode)
                {
                    _server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Listens on every local interface at the configured port, with a backlog of
                    // 10 pending connections.
                    _server.Bind(new IPEndPoint(IPAddress.Any, int.Parse(portstr)));
                    _server.Listen(10);
                    // AcceptCallback re-arms itself, so this single call keeps accepting for the
                    // life of the listener.
                    _server.BeginAccept(AcceptCallback, null);

                    Status.Running = true;
                }
                else
                {
                    // A blank address or port leaves client mode idle: no socket is created and no
                    // retry is scheduled.
                    if (string.IsNullOrWhiteSpace(ipstr) || string.IsNullOrWhiteSpace(portstr))
                    {
                        _ip = null;
                        _port = 0;
                    }
                    else
                    {
                        _ip = ipstr;
                        _port = int.Parse(portstr);
                    }

                    if (_ip != null && _port > 0)
                    {
                        _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                        // The socket is passed as state so ConnectCallback works on the exact
                        // socket it started, even if _client changes meanwhile.
                        _client.BeginConnect(_ip, _port, ConnectCallback, _client);
                    }
                }
            }
            catch (SocketException ex)
            {
                L.Error(L.T.LS, $"Error LocalServer.Start(serverMode: {_serverMode}) - {ex}");
                StatusUpdateCallback?.Invoke(false);

                // Only client mode retries; a failed bind in server mode leaves Status.Running
                // false until Start is called again.
                if (!_serverMode) Retry(tag: "1");
            }
        }

        /// <summary>
        /// Callers do not await this, so it runs in the background. The wait is 1000 * (1 + n % 10)
        /// ms, 1 to 10 seconds; n = 23 gives 23 % 10 = 3 and a 4000 ms delay. _instance is checked
        /// only before the delay.
        /// </summary>
        private async Task Retry(string tag = "")
        {
            if (_instance != null)
            {
                L.Debug(L.T.LS, "[RETRY] : tag(" + tag + ")");

                var random = new Random();
                await Task.Delay(1000 * (1 + random.Next() % 10));

                Start();
            }
        }


        /// <summary>
        /// Any exception from framing or sending is logged and reported as false, so callers only
        /// see the boolean.
        /// </summary>
        public bool SendData(string message)
        {
            try
            {
                return SendDataImpl(message);
            }
            catch (Exception e)
            {
                L.Error(L.T.LS, $"[SEND] Error: {e}");
            }

            return false;
        }

        private bool SendDataImpl(string message)
        {
            // FidelioParser.Create frames the message text, and the result is sent as UTF-8.
            var byteData = Encoding.UTF8.GetBytes(FidelioParser.Create(message));

            L.Debug(L.T.LS, "[SEND] : " + message);
            if (_serverMode)
            {
                var count = 0;

                foreach (var socket in _clients)
                {
                    // Synchronous send; an exception on one client ends the loop, and SendData
                    // then returns false even if earlier clients already got the data.
                    socket.Send(byteData);
                    ++count;
                }

                // Zero here means no client is connected at the moment.
                if (count <= 0)
                {
                    L.Warn(L.T.LS, $"SendData() - Bind = {_clients.Count}");

                    return false;
                }

                return true;
            }
            else if (_client.IsBound && _client.Connected)
            {
                // Client mode sends only on a bound, connected socket; while _client is null the
                // property check throws, and SendData reports false.
                _client.Send(byteData);

                return true;
            }

            L.Warn(L.T.LS, $"SendData() - Bind = {_client.IsBound}, Connected = {_client.Connected}");

            return false;
        }


        /// <summary>
        /// Adds the bytes read to what this socket already holds and hands each complete message,
        /// up to its ETX, to ReceiveData; a message split across reads waits for its rest.
        /// </summary>
        private void ReceiveFrames(AsyncObject ao, int count)
        {
            // Decoding at most count chars fits because UTF-8 yields no more chars than bytes; the
            // per-socket decoder holds a multi-byte character split across reads. Example: pending
            // "A\x03B" gives ReceiveData("A\x03") and keeps "B".
            var chars = new char[count];
            ao._pending.Append(chars, 0, ao._decoder.GetChars(ao._buffer, 0, count, chars, 0));
            var text = ao._pending.ToString();
            int end;
            while ((end = text.IndexOf('\x03')) >= 0)
            {
                // Each message passed on includes its ETX character.
                ReceiveData(text.Substring(0, end + 1));
                text = text.Substring(end + 1);
            }
            ao._pending.Clear().Append(text);
        }

        private void ReceiveData(string text)
        {
            L.Debug(L.T.LS, "[RECV] : " + text);

            // Messages that fail parsing are logged and dropped with no reply.
            var message = new FidelioParser(text);
            if (!message.IsValid())
            {
                L.Error(L.T.APP, "[RECV] : Invalid Fidelio.");
                return;
            }

            // Messages for other devices are ignored silently; the device match is
            // case-insensitive.
            if (string.IsNullOrWhiteSpace(_device) || _device.Equals(message?.GetKeyCode(), StringComparison.OrdinalIgnoreCase))
            {
                // While offline, KR still goes to key issuing, and every other command gets an
                // immediate reply built from its response command, workstation and key code plus
                // fixed status fields.
                if (!NetworkStatusManager.Instance.IsOnline)
                {
                    OnUiThread(new Action(() =>
                    {
                        if (message.GetFidelioCommand()  == FidelioCommand.KR)
                        {
                            var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                            vm.LocalServerIssueKey(message);
                        }
                        else
                        {
                            var offline = message.GetResponseCommand() +
                                          $"|WS{message.GetWorkStationID()}" +
                                          $"|KC{message.GetKeyCode()}" +
                                          "|ASDN|CTOFFLINE|";
                            // Sent through the singleton rather than this, on the UI thread where
                            // the handler runs.
                            Instance.SendData(offline);
                        }
                    }));

                    return;
                }

                switch (message.GetFidelioCommand())
                {
                    case FidelioCommand.KZ:
                        OnUiThread(new Action(() =>
                        {
                            try
                            {
                                var vm = ServiceLocator.Current.GetInstance<CardReadViewModel>();
                                vm.CardProces(message.GetWorkStationID(), message.GetKeyCode());
                            }
                            catch (Exception)
                            {
                                // If card processing throws, the reader gets a failure reply whose
                                // prefix depends on the OraclePms setting.
                                var prefix = Settings.Default.OraclePms ? "KZ" : "KA";
                                var str = prefix + "" +
                                          $"|WS{message.GetWorkStationID()}" +
                                          $"|KC{message.GetKeyCode()}" +
                                          "|ASFAIL" + 
                                          "|CTFAILREAD|";

                                SendData(str);
                            }
                        }));
                        break;
                    case FidelioCommand.KD:
                        OnUiThread(new Action(() =>
                        {
                            // Which view model handles a delete depends on the OraclePms setting.
                            if (Settings.Default.OraclePms)
                            {
                                var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                                vm.LocalBookingDelete(message);
                            }
                            else
                            {
                                var vm = ServiceLocator.Current.GetInstance<CardReadViewModel>();
                                vm.LocalCardDelete(message.GetWorkStationID(), message.GetKeyCode(), message.GetBookingId(),
                                    message.GetRequestType());
                            }
                        }));
                        break;
                    // KR, KP and KM all go to the same key-issuing handler.
                    case FidelioCommand.KR:
                        OnUiThread(new Action(() =>
                        {
                            var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                            vm.LocalServerIssueKey(message);
                        }));
                        break;
                    case FidelioCommand.KP:
                        OnUiThread(new Action(() =>
                        {
                            var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                            vm.LocalServerIssueKey(message);
                        }));
                        break;
                    case FidelioCommand.KM:
                        OnUiThread(new Action(() =>
                        {
                            var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                            vm.LocalServerIssueKey(message);
                        }));
                        break;
                    case FidelioCommand.RE:
                        OnUiThread(new Action(() =>
                        {
                            var vm = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                            // A null booking id selects the plain reservation search; otherwise
                            // the extended search is used.
                            if (message.GetBookingId() == null)
                            {
                                vm.LocalServerSearchReservation(message);
                            }
                            else
                            {
                                vm.LocalServerSearchReservationEx(message);
                            }
                        }));
                        break;
                    case FidelioCommand.LA:
                        // Answered at once on the receive thread with the local time, without
                        // going through the dispatcher.
                        SendData($"LA|DA{DateTime.Now:yyyy-MM-dd HH:mm:ss}|");
                        break;
                    case FidelioCommand.ER:
                        // ER is only logged; commands without a case here get no action and no
                        // reply.
                        L.Error(L.T.APP, "ReceivedDataCallback ER = " + text);
                        break;
                }
            }
        }

        /// <summary>
        /// Queues a handler on the application's (UI) dispatcher. Kept apart from ReceiveData so
        /// that ReceiveData itself names no WPF type.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            // BeginInvoke queues without waiting, so handlers run after ReceiveData returns, in
            // the order they were queued.
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        private void ConnectCallback(IAsyncResult result)
        {
            try
            {
                var socket = (Socket)result.AsyncState;
                var endpoint = (IPEndPoint)socket.RemoteEndPoint;

                // EndConnect throws SocketException when the connection fails and
                // ObjectDisposedException when the socket was closed meanwhile; both are handled
                // below.
                socket.EndConnect(result);

                _client = socket;

                var ao = new AsyncObject(_client, 4096);
                // Starts the client read loop; ReceivedDataCallback re-arms each read itself.
                _client.BeginReceive(ao._buffer, 0, ao._bufferSize, SocketFlags.None, ReceivedDataCallback, ao);

                StatusUpdateCallback?.Invoke(true);

                L.Trace(L.T.LS, $"LocalServer : Connected - {_client.RemoteEndPoint}");
            }
            catch (SocketException ex)
            {
                L.Error(L.T.LS, $"ConnectCallback() - {ex}");

                // The failed socket is closed before the retry, because the next Start creates a
                // fresh one.
                CloseSocket(result.AsyncState as Socket);
                StatusUpdateCallback?.Invoke(false);
                Retry(tag: "2");
            }
            catch (ObjectDisposedException ex)
            {
                L.Error(L.T.LS, $"ConnectCallback() - {ex}");

                // Start's CloseAllSocket nulls _client, so a connect aborted by a restart triggers
                // no second retry.
                if (_client != null && !_client.Connected)
                {
                    StatusUpdateCallback?.Invoke(false);
                    Retry(tag: "3");
                }
            }
        }

        /// <summary>
        /// Client-mode read loop. A zero-byte read means the peer closed: the socket is closed and
        /// a retry scheduled. A read on a disconnected socket or an exception falls through to full
        /// cleanup and a retry.
        /// </summary>
        private void ReceivedDataCallback(IAsyncResult result)
        {
            var ao = (AsyncObject)result.AsyncState;
            try
            {
                if (ao._socket.Connected)
                {
                    var count = ao._socket.EndReceive(result);
                    if (count <= 0)
                    {
                        ao._socket.Close();
                        Retry(tag: "4");
                    }
                    else
                    {
                        ReceiveFrames(ao, count);

                        // The buffer is cleared before the next read; only unfinished text in
                        // _pending carries over.
                        ao.ClearBuffer();
                        ao._socket.BeginReceive(ao._buffer, 0, ao._bufferSize, SocketFlags.None, ReceivedDataCallback, ao);
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.LS, $"ReceivedDataCallback - {e}");
            }

            CloseSocket(ao._socket);

            if (_client != null)
            {
                if (_client.Connected)
                {
                    _client.Disconnect(false);
                    _client.Close();
                }
                
                // Dispose runs even when the socket was not connected, and clearing _client makes
                // the next Start build a new one.
                _client.Dispose();
                _client = null;
            }

            Retry(tag: "5");
        }

        /// <summary>
        /// Per-client read loop in server mode; a zero-byte read or a disconnected socket closes
        /// the client and removes it, with no retry.
        /// </summary>
        private void ServerReceivedDataCallback(IAsyncResult result)
        {
            var ao = (AsyncObject)result.AsyncState;
            var s = ao._socket;

            try
            {
                var count = 0;
                if (s.Connected)
                {
                    count = s.EndReceive(result);
                }

                if (count <= 0)
                {
                    s.Shutdown(SocketShutdown.Both);
                    s.Close();
                    s.Dispose();

                    _clients.Remove(s);
                }
                else
                {
                    ReceiveFrames(ao, count);

                    ao.ClearBuffer();
                    s.BeginReceive(ao._buffer, 0, ao._bufferSize, SocketFlags.None, ServerReceivedDataCallback, ao);
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.LS, $"ServerReceivedDataCallback - {e}");

                // The Contains check avoids closing a socket twice when it has already been
                // removed.
                if (_clients.Contains(s))
                {
                    CloseSocket(s);

                    _clients.Remove(s);
                }
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // After CloseAllSocket sets _server to null, the pending accept completes here and
                // the loop ends.
                if (_server == null || !_server.IsBound)
                {
                    return;
                }

                Socket socket;
                try
                {
                    socket = _server.EndAccept(ar);
                }
                finally
                {
                    // Re-arming in finally keeps the listener accepting even when one EndAccept
                    // throws.
                    _server.BeginAccept(AcceptCallback, null);
                }

                var ao = new AsyncObject(socket, BUFFER);
                // Registered before its first read, so SendData can reach the new client at once.
                _clients.Add(socket);

                L.Trace(L.T.LS, $"LocalServer : Connected - {socket.RemoteEndPoint}");

                socket.BeginReceive(ao._buffer, 0, BUFFER, SocketFlags.None, ServerReceivedDataCallback, ao);
            }
            catch (Exception e)
            {
                L.Error(L.T.LS, $"AcceptCallback - {e}");
            }
        }

        

        /// <summary>
        /// Bindable server status; MvvmLight's Set raises PropertyChanged only when the value
        /// actually changes. Enable mirrors the ServerMode setting, and Running becomes true only
        /// after the listener starts.
        /// </summary>
        public class ServerMode : ObservableObject
        {
            private bool _Enable;

            private bool _Running;

            public bool Enable
            {
                get => _Enable;
                set => Set(ref _Enable, value);
            }

            public bool Running
            {
                get => _Running;
                set => Set(ref _Running, value);
            }
        }


        private delegate void RequestKiosk(FidelioParser message);

        /// <summary>
        /// Signature of StatusUpdateCallback: true after a successful connect, false after a
        /// failure.
        /// </summary>
        private delegate void StatusUpdate(bool connected);
    }
}
