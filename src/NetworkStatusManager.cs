/*
 * Tracks whether the program is online by combining a DNS lookup for general connectivity with a
 * server-alive request. The constructor starts a 5-second timer that rechecks DNS and also listens
 * for system network-availability events; when either finds a network, the server is asked and
 * IsOnline is set. Setting IsOnline to false starts a second 5-second timer that polls DNS and
 * server until both succeed, and setting it true stops that timer. Both are System.Timers timers,
 * so IsOnline and its change notification can be set from thread-pool threads.
 */
using SydeLix.MultiFamily.Service;
using GalaSoft.MvvmLight;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;

namespace SydeLix.MultiFamily
{
    /// <summary>
    /// Manager for checking offline and online status
    /// </summary>
    public class NetworkStatusManager : ObservableObject
    {
        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                // Repeated assignments of the same value return here, so an already running
                // polling timer is not recreated.
                if (value == _isOnline) return;

                Set(ref _isOnline, value);

                if (_isOnline)
                {
                    L.Info(L.T.APP, "=> OnLine (Changed)");
                    StopCheckServerAliveTimer();
                }
                else
                {
                    L.Warn(L.T.APP, "=> OffLine");
                    StartCheckServerAliveTimer();
                }
            }
        }

        private bool _isOnline = true;
        private bool _isNetworkAvailable;

        private const int ServerCheckInterval = 5000;

        private Timer _checkServerOnlineTimer;
        private readonly Timer _checkNetworkAvailabilityChangedTimer;

        private static NetworkStatusManager _instance;
        public static NetworkStatusManager Instance
        {
            get => _instance ?? (_instance = new NetworkStatusManager());
        }

        private NetworkStatusManager()
        {
            // This timer is created but not started; the first StartCheckServerAliveTimer call
            // disposes it and creates a new one.
            _checkServerOnlineTimer = new System.Timers.Timer(ServerCheckInterval);
            _checkServerOnlineTimer.Elapsed += CheckServerOnlineTimerElapsed;

            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                NetworkChange_NetworkAvailabilityChangedImpl(e.IsAvailable);
            };

            _checkNetworkAvailabilityChangedTimer = new System.Timers.Timer(ServerCheckInterval);
            _checkNetworkAvailabilityChangedTimer.Elapsed += (sender, e) =>
            {
                var currentStatus = IsInternetAvailable();
                // Acts only when the DNS result differs from the last recorded value, which the
                // system event handler also updates.
                if (currentStatus != _isNetworkAvailable)
                {
                    NetworkChange_NetworkAvailabilityChangedImpl(currentStatus);
                }
            };
            _checkNetworkAvailabilityChangedTimer.Enabled = true;

            _isNetworkAvailable = IsInternetAvailable();

            // Initial state comes from DNS alone; the server is not asked here. Because _isOnline
            // starts true, an unavailable network makes this assignment start the polling timer.
            IsOnline = _isNetworkAvailable;

            if (!_isOnline)
                StartCheckServerAliveTimer();
        }

        private async void NetworkChange_NetworkAvailabilityChangedImpl(bool isAvailable)
        {
            L.Info(L.T.APP, $"NetworkChange : {isAvailable}");

            _isNetworkAvailable = isAvailable;

            // The server is only asked when the network is available; otherwise the result stays
            // false.
            if (isAvailable)
                isAvailable = await CheckServerAlive();

            if (isAvailable)
                IsOnline = true;
            else
                IsOnline = false;
        }

        private async void CheckServerOnlineTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var isAvailable = IsInternetAvailable();
            if (isAvailable)
                isAvailable = await CheckServerAlive();

            if (isAvailable)
                IsOnline = true;
            else
                IsOnline = false;
        }

        internal void SetOffLine()
        {
            IsOnline = false;
        }

        private void StartCheckServerAliveTimer()
        {
            // Stopping first ensures a restart never leaves an earlier timer running alongside the
            // new one.
            StopCheckServerAliveTimer();
            _checkServerOnlineTimer = new Timer(ServerCheckInterval);
            _checkServerOnlineTimer.Elapsed += CheckServerOnlineTimerElapsed;
            _checkServerOnlineTimer.Start();
        }

        private void StopCheckServerAliveTimer()
        {
            _checkServerOnlineTimer?.Stop();
            _checkServerOnlineTimer?.Dispose();
            _checkServerOnlineTimer = null;
        }

        private static async System.Threading.Tasks.Task<bool> CheckServerAlive()
        {
            return await ServerManager.GetInstance().RequestServerAlive();
        }

        /// <summary>
        /// A reachable server sets the program online (which stops the polling timer); a failure
        /// sets it offline.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckStatus()
        {
            var isServerAlive = await CheckServerAlive();

            if (isServerAlive)
            {
                IsOnline = true;
            }
            else
            {
                SetOffLine();
            }
            return isServerAlive;
        }

        private static bool IsInternetAvailable()
        {
            var isAvailable = true;

            try
            {
                // Only a SocketException counts as no connectivity; other exceptions from the
                // lookup are not caught here.
                Dns.GetHostEntry("dns.msftncsi.com");
            }
            catch (SocketException)
            {
                isAvailable = false;
            }

            return isAvailable;
        }
    }
}
