/*
 * Receives cloud-to-device traffic from an Azure IoT Hub DeviceClient and passes it to callbacks
 * registered through the set...Handler methods. startAsync stores the client, creates a fresh
 * cancellation source and starts a BackgroundWorker. The worker's DoWork registers a default
 * direct-method handler, then loops on ReceiveAsync and sorts each message body into a command or
 * a notification. stopAsync signals both the token source and the worker, then polls until the
 * connected flag drops; the worker's finally block clears that flag when the loop exits. Every
 * write of the flag is reported through the connection-changed callback.
 */
using Microsoft.Azure.Devices.Client;
using NLog;
using System;
using System.Text;
using System.ComponentModel;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.ModelHandlers.DeviceNotifications;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.DeviceNotifications;
using System.Threading.Tasks;
using System.Threading;

namespace DranoDor.IoT.Gateway
{
    public class AzureC2DHandler : IDisposable
    {
        private DeviceClient _AzureClient;
        private CancellationTokenSource workerCancelToken;
        private BackgroundWorker worker;
        private C2DCommandRaisedHandler c2DCommandRaised;
        private C2DNotificationRaisedHandler c2DNotificationRaised;
        private ConnectionChangedHandler connectionChangedHandler;
        private C2DDirectMethodRaisedHandler c2DDirectMethodRaised;
        private static Logger _logger;
        /// <summary>
        /// Holds 0 or 1 and is touched only through Interlocked, so the worker thread and callers
        /// of stopAsync see one consistent value.
        /// </summary>
        private int _isConnected = 0;
        public bool IsConnteced
        {
            // When value and comparand are equal, CompareExchange never changes the field and just
            // returns its current value atomically, so a result of 1 means connected.
            get { return (System.Threading.Interlocked.CompareExchange(ref _isConnected, 1, 1) == 1); }
            set
            {
                // Each branch changes the flag only from the opposite state, so writing the same
                // value twice leaves it as it is.
                if (value) System.Threading.Interlocked.CompareExchange(ref _isConnected, 1, 0);
                else System.Threading.Interlocked.CompareExchange(ref _isConnected, 0, 1);

                // Fires on every write, even when the flag already held that value, so a listener
                // can receive repeated true or false notifications.
                connectionChangedHandler?.Invoke(this, value);
            }
        }
        /// <summary>
        /// Receive timeout in milliseconds: 360000 ms is six minutes. The outer wait and
        /// stopAsync's error threshold use twice this, 720000 ms or twelve minutes.
        /// </summary>
        private int timeout = 360000;
        public AzureC2DHandler(Logger logger)
        {
            _logger = logger;
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            // Only DoWork is wired; the same worker instance is restarted by each startAsync call.
            worker.DoWork += WorkerC2D_DoWork;
            
        }

        public async Task startAsync(DeviceClient azureClient)
        {
            // A running session is stopped first, blocking until the flag drops, so the previous
            // receive loop has exited before the client is replaced.
            if (IsConnteced)
                stopAsync().Wait();

            _AzureClient = azureClient;

            // The old source is cancelled (unless the worker already has a cancellation pending)
            // and disposed before a new one is made.
            if (workerCancelToken != null)
            {
                if (!worker.CancellationPending)
                    workerCancelToken.Cancel();
                workerCancelToken.Dispose();
                workerCancelToken = null;
            }
            // Must exist before RunWorkerAsync, because DoWork reads workerCancelToken.Token as
            // its first step.
            workerCancelToken = new CancellationTokenSource();
            worker.RunWorkerAsync();
        }

        public async Task stopAsync()
        {
            _logger.Info("Stopping C2D handler");
            DateTime start = DateTime.UtcNow;
            _logger.Info("Cancel C2D worker");

            // Loops until the worker's finally clears the flag, re-signalling both cancellation
            // paths every 2 seconds. After twelve minutes it logs an error on each pass but keeps
            // waiting.
            while (IsConnteced)
            {
                workerCancelToken.Cancel();
                worker.CancelAsync();

                if ((DateTime.UtcNow - start).TotalMilliseconds > timeout * 2)
                {
                    _logger.Error("Timeout while disposing C2D handler");
                }
                await Task.Delay(2000);
            }
            _logger.Info("C2D stopped");
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _logger.Info("C2D worker completed");
            IsConnteced = false;
        }

        /// <summary>
        /// Each setter keeps only one callback and replaces the previous one. For commands,
        /// notifications and connection changes, null turns the notification off because those call
        /// sites use ?.Invoke.
        /// </summary>
        public void setC2DCommandRaisedHandler(C2DCommandRaisedHandler handler)
        {
            c2DCommandRaised = handler;
        }

        public void setC2DNotificationRaisedHandler(C2DNotificationRaisedHandler handler)
        {
            c2DNotificationRaised = handler;
        }

        public void setConnectionChangedHandler(ConnectionChangedHandler handler)
        {
            connectionChangedHandler = handler;
        }

        public void setC2DDirectMethodRaisedHandler(C2DDirectMethodRaisedHandler handler)
        {
            c2DDirectMethodRaised = handler;
        }

        /// <summary>
        /// Runs the receive loop on the worker thread. Its finally always writes IsConnteced =
        /// false, which is what stopAsync waits for.
        /// </summary>
        private async void WorkerC2D_DoWork(object sender, DoWorkEventArgs e)
        {           
            try
            {
                CancellationToken token = workerCancelToken.Token;     
                
                _logger.Info("C2D Handler started");

                // The flag is raised, and the callback notified, before the direct-method handler
                // is registered.
                IsConnteced = true;
                // Every direct method name is routed to directMethodRequest, with a null user
                // context.
                await _AzureClient.SetMethodDefaultHandlerAsync(directMethodRequest, null);

                // Exits when the client is cleared, the token source is cancelled, or stopAsync
                // has called worker.CancelAsync.
                while (_AzureClient != null && !token.IsCancellationRequested && !worker.CancellationPending)
                {
                    try
                    {
                        var task1 = Task.Run(async () =>
                        {
                            try
                            {
                                // The linked source is cancelled either by the outer token or by
                                // the watchdog below, so a receive that never returns ends after
                                // the timeout.
                                CancellationTokenSource receiveCancelToken = CancellationTokenSource.CreateLinkedTokenSource(token);
                                CancellationTokenSource timeoutToken = new CancellationTokenSource();

                                // Watchdog: after timeout ms it cancels the receive. If
                                // timeoutToken is cancelled first, Wait throws inside this task,
                                // so the task ends without calling Cancel.
                                Task.Run(() =>
                                {
                                    Task.Delay(timeout, timeoutToken.Token).Wait();
                                    receiveCancelToken.Cancel();
                                });

                                // ReceiveAsync can yield null, for example when it is cancelled or
                                // times out; the using block disposes a real message once it has
                                // been handled.
                                using (Message msg = await _AzureClient.ReceiveAsync(receiveCancelToken.Token).ConfigureAwait(false))
                                {
                                    if (msg != null)
                                    {
                                        // The body is decoded as ASCII, so any byte above 127
                                        // becomes '?'.
                                        string data = System.Text.Encoding.ASCII.GetString(msg.GetBytes());
                                        // The message is completed before parsing, so the hub
                                        // removes it even if parsing or a callback fails later.
                                        await _AzureClient.CompleteAsync(msg, token).ConfigureAwait(true);
                                        // Parsing and callbacks run on their own task, so the loop
                                        // returns to receiving without waiting on them.
                                        Task.Run(() =>
                                        {
                                            DeviceCommandHandler deviceCommand = new DeviceCommandHandler();
                                            deviceCommand.setJson(data);
                                            // A body whose DeviceCommand.Type deserializes
                                            // non-null is a command. If that Type is null, the
                                            // body is parsed again as a notification. If both are
                                            // null, it is logged as unknown and dropped.
                                            if (deviceCommand.Value.DeviceCommand.Type == null)
                                            {
                                                DeviceNotificationHandler deviceNotification = new DeviceNotificationHandler();
                                                deviceNotification.setJson(data);
                                                if(deviceNotification.Value.DeviceNotification.Type == null)
                                                {
                                                    _logger.Warn("Unkonwn C2D Message: " + data);
                                                    return;
                                                }
                                                c2DNotificationRaised?.Invoke(this, deviceNotification.Value);
                                                return;
                                            }

                                            c2DCommandRaised?.Invoke(this, deviceCommand.Value);
                                        });
                                    }
                                }
                                // Ends the watchdog early after a normal receive.
                                timeoutToken.Cancel();
                                receiveCancelToken.Dispose();
                            }
                            catch (Exception ex)
                            {
                                // Cancellations that arrive wrapped with an inner
                                // OperationCanceledException, from stop or from the watchdog, are
                                // expected and not logged; anything else is a warning.
                                if (ex.InnerException != null)
                                {
                                    if (ex.InnerException.GetType() != typeof(OperationCanceledException))
                                        _logger.Warn(ex);
                                }
                                else
                                    _logger.Warn(ex);
                            }
                            
                        }, token);

                        try
                        {
                            // Blocks up to twelve minutes. If Wait returns false, the loop still
                            // moves on to the next receive. Wait throws if the task was cancelled
                            // before it started, and that is only logged.
                            task1.Wait(timeout * 2);
                        }

                        catch (Exception ex)
                        {
                            _logger.Warn(ex);
                        }
                        
                    }
                    catch (Microsoft.Azure.Devices.Client.Exceptions.IotHubCommunicationException ex)
                    {
                        // Logs only when the communication failure was caused by cancellation.
                        if (ex.InnerException?.GetType() == typeof(OperationCanceledException))
                            _logger.Info("C2D Handler canceled");
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.Info("C2D Handler canceled");
                    }
                }

                _logger.Info("C2D Handler stopped");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
           
            }

            finally { IsConnteced = false; }
          
        }

        /// <summary>
        /// With no callback registered, the hub gets MethodResponse(0). Otherwise the callback runs
        /// on a thread-pool task and its response is returned to the hub.
        /// </summary>
        private async Task<MethodResponse> directMethodRequest(MethodRequest request, object userContext)
        {
            if (c2DDirectMethodRaised == null)
                return new MethodResponse(0);

            // Created cold and started explicitly on the default scheduler, so the SDK's calling
            // thread does not run the callback itself.
            var task1 = new Task<MethodResponse>(() =>
            {
                var back = c2DDirectMethodRaised?.Invoke(this, request);
                return back;
            });

            task1.Start();

            return await task1;
        }

        /// <summary>
        /// Blocks until stopAsync finishes; any exception is logged rather than thrown out of
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _logger.Info("Disposing C2D Handler");
                stopAsync().Wait();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public delegate void C2DCommandRaisedHandler(AzureC2DHandler sender, Command command);
        /// <summary>
        /// The MethodResponse returned by this callback is what the IoT Hub reports back to the
        /// caller of the direct method.
        /// </summary>
        public delegate MethodResponse C2DDirectMethodRaisedHandler(AzureC2DHandler sender, MethodRequest request);
        public delegate void C2DNotificationRaisedHandler(AzureC2DHandler sender, Notification notfication);
        public delegate void ConnectionChangedHandler(AzureC2DHandler sender, bool isConnected);
    }
}
