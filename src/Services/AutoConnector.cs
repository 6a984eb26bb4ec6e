/*
 * Retries a Bluetooth connection in the background. While the timer runs, it ticks every ten
 * seconds, and each tick asks ConnectionManager to connect to the address stored in the app
 * configuration, if one is set. Start and Stop only switch the timer, so attempts keep repeating
 * until Stop is called, whatever each attempt returns.
 */
using Microsoft.Extensions.Logging;
using CalleZo.Exceptions;
using CalleZo.Interfaces;
using CalleZo.Logging;
using System;
using System.Timers;

namespace CalleZo.Services
{
    public class AutoConnector : IAutoConnector
    {
        /// <summary>
        /// Milliseconds between attempts; 10000 gives one try every ten seconds.
        /// </summary>
        private const int RetryWaitTime = 10000;
        private readonly ConnectionManager _connectionManger;
        private readonly IConfigurationManager _configurationManager;
        private readonly ILogger<AutoConnector> _logger;
        private readonly Timer _timer;
        private readonly object _lockObject = new();

        public AutoConnector(ConnectionManager connectionManager, IConfigurationManager configurationManager, ILogger<AutoConnector> logger)
        {
            _connectionManger = connectionManager;
            _configurationManager = configurationManager;
            _logger = logger;
            _timer = new Timer(RetryWaitTime);
            _timer.Elapsed += RetryConnect;
            // AutoReset keeps the timer firing repeatedly instead of just once after Start.
            _timer.AutoReset = true;
        }

        public void Start()
        {
            lock (_lockObject)
            {
                _timer.Start();
            }
        }

        public void Stop()
        {
            lock (_lockObject)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Timeouts and connect failures are expected while the device is away and are dropped
        /// silently; any other exception is logged, so none escapes this async void handler.
        /// </summary>
        private async void RetryConnect(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (_configurationManager.AppConfiguration.AutoConnectBluetoothAddress is ulong autoConnectAddress)
                {
                    await _connectionManger.TryConnectAsync(autoConnectAddress);
                }
            }
            catch (Exception ex) when (ex is TimeoutException or ConnectException)
            {
                // Ignore
            }catch(Exception ex)
            {
                _logger.LogWarningWithVersion(ex, "Could not auto connect to device for unknown reason");
                return;
            }
        }
    }
}
