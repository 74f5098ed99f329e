using System;
using System.Collections.Generic;
using System.Threading;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Gateway
{
    /// <summary>
    /// Raises its timer handler once per interval: each tick waits for submitWork before the next
    /// interval starts. With a duration it raises the duration handler when that has passed and
    /// disposes itself; disposing raises the disposed handler once.
    /// </summary>
    public class PublishTimer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly int _interval;
        private readonly Timer _timer;
        private readonly Timer _durationTimer;
        private Action<PublishTimer, PublishTimerItem> _timerRaised;
        private Action<PublishTimer, PublishTimerItem> _disposedRaised;
        private Action<PublishTimer, PublishTimerItem> _durationRaised;
        private Action<PublishTimer, PublishTimerItem, PublishTimerItemTelemetry> _telemetryItemStopped;
        private bool _disposed;

        public PublishTimer(PublishTimerItem setting, int intervalMs, int? durationMs)
        {
            Setting = setting;
            _interval = intervalMs;
            foreach (var telemetry in setting.Telemetries ?? new List<PublishTimerItemTelemetry>())
            {
                telemetry.Stopped = item => _telemetryItemStopped?.Invoke(this, Setting, item);
            }
            _timer = new Timer(_ => tick(), null, intervalMs, Timeout.Infinite);
            if (durationMs != null)
            {
                _durationTimer = new Timer(_ =>
                {
                    _durationRaised?.Invoke(this, Setting);
                    Dispose();
                }, null, durationMs.Value, Timeout.Infinite);
            }
        }

        public PublishTimerItem Setting { get; }

        /// <summary>
        /// Arms the timer for the next tick.
        /// </summary>
        public void submitWork()
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    _timer.Change(_interval, Timeout.Infinite);
                }
            }
        }

        private void tick()
        {
            if (_timerRaised == null)
            {
                submitWork();
                return;
            }
            _timerRaised(this, Setting);
        }

        public void setTimerRaisedHandler(Action<PublishTimer, PublishTimerItem> handler)
        {
            _timerRaised = handler;
        }

        public void setDisposedRaisedHandler(Action<PublishTimer, PublishTimerItem> handler)
        {
            _disposedRaised = handler;
        }

        public void setTimerDurationRaisedHandler(Action<PublishTimer, PublishTimerItem> handler)
        {
            _durationRaised = handler;
        }

        public void setTimerTelemetryItemStoppedRaisedHandler(Action<PublishTimer, PublishTimerItem, PublishTimerItemTelemetry> handler)
        {
            _telemetryItemStopped = handler;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _timer.Dispose();
                _durationTimer?.Dispose();
            }
            _disposedRaised?.Invoke(this, Setting);
        }
    }

    /// <summary>
    /// What one timer publishes: telemetries or statistics, and for live telemetry the command
    /// that asked for it and its options.
    /// </summary>
    public class PublishTimerItem
    {
        public List<PublishTimerItemTelemetry> Telemetries { get; private set; }
        public List<PublishTimerItemStatistic> Statistics { get; private set; }
        public Command Command { get; set; }
        public LiveTelemetryOptions LiveTelemetryOption { get; set; }

        public bool isRequestByCommand => Command != null;

        public void setTelemetries(List<PublishTimerItemTelemetry> telemetries)
        {
            Telemetries = telemetries;
        }

        public void setStatistics(List<PublishTimerItemStatistic> statistics)
        {
            Statistics = statistics;
        }
    }

    public class PublishTimerItemTelemetry
    {
        public HandlerDevice Device { get; set; }
        public HandlerTelemetry Setting { get; set; }

        /// <summary>
        /// Set by the timer that publishes this item.
        /// </summary>
        internal Action<PublishTimerItemTelemetry> Stopped { get; set; }

        /// <summary>
        /// Tells the timer that this item stops, which raises its telemetry-item-stopped handler.
        /// </summary>
        public void stop()
        {
            Stopped?.Invoke(this);
        }
    }

    public class PublishTimerItemStatistic
    {
        public HandlerDevice Device { get; set; }
        public HandlerStatistic Setting { get; set; }
    }
}
