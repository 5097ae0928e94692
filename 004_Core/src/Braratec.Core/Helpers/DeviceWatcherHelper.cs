/*
 * Wraps a DeviceWatcher and re-raises its events with this wrapper as the sender. It also adds a
 * Changed event that fires after every Added, Updated or Removed. Start and Stop are guarded by a
 * flag so repeated calls do nothing, and Dispose stops the watcher while discarding errors.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace Braratec.Core.Helpers;
public sealed class DeviceWatcherHelper : IDisposable
{
    private readonly DeviceWatcher _watcher;
    /// <summary>
    /// Only Start and Stop change this flag. The watcher raising Stopped by itself does not clear
    /// it.
    /// </summary>
    private bool _started = false;

    public event EventHandler<DeviceInformation>? Added;
    public event EventHandler<DeviceInformationUpdate>? Updated;
    public event EventHandler<DeviceInformationUpdate>? Removed;
    public event EventHandler? EnumerationCompleted;
    public event EventHandler? Stopped;
    public event EventHandler? Changed;

    /// <summary>
    /// When requestedProperties is null, kind is ignored and the filter-only overload is used.
    /// </summary>
    public DeviceWatcherHelper(string aqsFilter, IEnumerable<string>? requestedProperties = null, DeviceInformationKind kind = DeviceInformationKind.DeviceInterface)
    {
        _watcher = requestedProperties == null
            ? DeviceInformation.CreateWatcher(aqsFilter)
            : DeviceInformation.CreateWatcher(aqsFilter, requestedProperties, kind);

        // Changed fires after the specific event, so a subscriber to both sees the specific one
        // first.
        _watcher.Added += (w, di) => { Added?.Invoke(this, di); Changed?.Invoke(this, EventArgs.Empty); };
        _watcher.Updated += (w, u) => { Updated?.Invoke(this, u); Changed?.Invoke(this, EventArgs.Empty); };
        _watcher.Removed += (w, u) => { Removed?.Invoke(this, u); Changed?.Invoke(this, EventArgs.Empty); };
        _watcher.EnumerationCompleted += (w, o) => EnumerationCompleted?.Invoke(this, EventArgs.Empty);
        _watcher.Stopped += (w, o) => Stopped?.Invoke(this, EventArgs.Empty);
    }

    public void Start()
    {
        if (_started) return;
        _watcher.Start();
        _started = true;
    }

    public void Stop()
    {
        if (!_started) return;
        _watcher.Stop();
        _started = false;
    }

    public void Dispose()
    {
        // Exceptions from Stop are discarded so that Dispose itself never throws.
        try { Stop(); } catch { }
    }
}
