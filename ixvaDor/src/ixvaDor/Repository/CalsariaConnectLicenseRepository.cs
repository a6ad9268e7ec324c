/*
 * Reads and writes licenses on a Connect or Lizenz device reached through a WyBus instance, and
 * turns the bus's license list into view models. The constructor subscribes to the bus's
 * connection and characteristic events. Connection changes are passed on as
 * OnDeviceConnectionState, and changes to characteristic 11 of the license service become
 * OnLicenseState. Writing a license first switches on notification for that characteristic, so the
 * resulting state change reaches the handler, which switches it off again once state 0 arrives.
 */
using Serilog;
using ixvaDor.Models;
using Calsaria.WyBus;

namespace ixvaDor.Repository;

public class CalsariaConnectLicenseRepository : ICalsariaLicenseRepository, IWybusAccess {
    private readonly Calsaria.WyBus.WyBus _wyBus;

    public CalsariaConnectLicenseRepository(Calsaria.WyBus.WyBus wyBus)
    {
        _wyBus = wyBus;
        _wyBus.OnDeviceConnectionState += OnDeviceConnectionStateHandler;
        _wyBus.OnCharacteristicChanged += OnCharacteristicChangedHandler;
    }

    public string GetDllVersion()
    {
        return $"WyBus dll: {_wyBus.Version}";
    }

    /// <summary>
    /// Throws when the bus list has no Connect or Lizenz device. Otherwise notification is enabled
    /// before the write, so a state report sent in reply to the write is not missed.
    /// </summary>
    public void WriteLicense(string content)
    {
        var device = GetCalsariaConnect();
        if (device == null) {
            throw new Exception("no calsariaCONNECT found");
        }
        SetLicenseStateNotification(true);
        _wyBus.WriteLicense(device.URLphysical, content);
    }

    public CalsariaDevice GetDevice()
    {
        return _wyBus.Devices.FirstOrDefault(c => c.SerialNumber == this.GetSerialNumber());
    }

    public string GetDeviceIdentification()
    {
        var dev = _wyBus.Devices.FirstOrDefault(c => c.SerialNumber == GetSerialNumber());
        return _wyBus.ReadLicenseIdentification(dev.URLphysical);
    }

    /// <summary>
    /// Keeps only licenses whose device is of Connect or Lizenz type; a default DateTime start or
    /// end is shown as Unlimited.
    /// </summary>
    public List<LicenseViewModel> GetLicenses()
    {
        var result = new List<LicenseViewModel>();
        foreach (var license in _wyBus.Licenses.Where(c =>
                     c.Device.DeviceType == EDeviceType.Connect
                     || c.Device.DeviceType == EDeviceType.Lizenz
                     ))
        {
            // StateDisplay and LicenseState are decided separately. Activated gives the Expired
            // text and the Expired state, a past EndTime gives the Expired text, and Valid gives
            // the Active text. For example, a Valid license whose EndTime was yesterday shows
            // License Expired while its LicenseState stays Ok.
            result.Add(new LicenseViewModel
            {
                ApplicationName = license.Application,
                StartDateDisplay =
                    license.StartTime == default(DateTime) ? "Unlimited" : license.StartTime.ToString("dd-MM-yyyy"),
                ExpireDateDisplay =
                    license.EndTime == default(DateTime) ? "Unlimited" : license.EndTime.ToString("dd-MM-yyyy"),
                StateDisplay = license.State == WyBusLicenseState.Activated ? "License Expired" :
                    license.EndTime != default(DateTime) && license.EndTime < DateTime.Now ? "License Expired" :
                    license.State == WyBusLicenseState.Valid ? "License Active" : "License Invalid",
                Tag = license,
                LicenseState = license.State == WyBusLicenseState.Valid
                    ? Models.LicenseState.Ok
                    : license.State == WyBusLicenseState.Activated
                        ? Models.LicenseState.Expired
                        : Models.LicenseState.NotActive
            });
        }

        return result;
    }

    public event EventHandler? OnDeviceConnectionState;
    public event EventHandler<LicenseStateEventArgs>? OnLicenseState;

    public RepositoryType GetRepositoryType()
    {
        return RepositoryType.CalsariaConnect;
    }

    /// <summary>
    /// Returns null if the bus has no devices or if the first device in the list is disconnected,
    /// without looking at any later device. Otherwise it returns the serial of the first Connect or
    /// Lizenz device, or null if there is none.
    /// </summary>
    public string? GetSerialNumber()
    {
        if (_wyBus.Devices.Count == 0 || _wyBus.Devices[0].DeviceConnectionState == EDeviceConnectionState.Disconnected)
            return null;

        var device = _wyBus.Devices.FirstOrDefault(dev =>
            dev.DeviceType == EDeviceType.Lizenz
            || dev.DeviceType == EDeviceType.Connect);
        if (device == null) return null;
        return device.SerialNumber;
    }

    public string? GetDeviceType()
    {
        if (_wyBus.Devices.Count == 0)
            return null;

        return _wyBus.Devices.FirstOrDefault(dev =>
            dev.DeviceType == EDeviceType.Lizenz
            || dev.DeviceType == EDeviceType.Connect)?.DeviceTypeName;
    }

    /// <summary>
    /// Takes characteristic 11 of the first license service on the first Connect or Lizenz device
    /// and switches its notification on or off.
    /// </summary>
    private void SetLicenseStateNotification(bool enable)
    {
        var characteristic = GetCalsariaConnect()
            .Services.FirstOrDefault(x => x.ServiceType == EServiceType.LicenseService)
            .GetCharacteristicByIndex(11);
        if (enable)
        {
            characteristic.EnableNotification(0);
            Log.Information("license state charateristic notification enabled");
        }
        else
        {
            characteristic.DisableNotification();
            Log.Information("license state charateristic notification disabled");
        }
    }

    private CalsariaDevice GetCalsariaConnect()
    {
        return _wyBus.Devices.FirstOrDefault(dev =>
            dev.DeviceType == EDeviceType.Lizenz
            || dev.DeviceType == EDeviceType.Connect);
    }

    private void OnDeviceConnectionStateHandler(CalsariaDevice device, EDeviceConnectionState status,
        EDeviceConnectionState prev)
    {
        OnDeviceConnectionState?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Ignores everything except characteristic 11 of the license service on a Connect or Lizenz
    /// device, and reads that characteristic as an unsigned byte.
    /// </summary>
    private void OnCharacteristicChangedHandler(CalsariaDevice device, CalsariaService service,
        CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
    {
        if ((device.DeviceType != EDeviceType.Lizenz) && (device.DeviceType != EDeviceType.Connect) ||
            service.ServiceType != EServiceType.LicenseService ||
            characteristic.CharacteristicIndex != 11)
            return;

        // license state updated
        var characteristicUint8 = characteristic as CalsariaCharacteristicUint8;
        Serilog.Log.Information($"new licence state: {characteristicUint8.Value}");

        // Value 0 reports success and then turns notification off after a 100 ms delay on a
        // continuation. Value 1 raises nothing. Any other value is reported as a failure, with
        // that value as ErrorCode.
        switch (characteristicUint8.Value)
        {
            case 0:
                Log.Debug($"licence ready");
                OnLicenseState?.Invoke(this, new LicenseStateEventArgs(true));
                Task.Delay(100).ContinueWith(_ =>
                {
                    SetLicenseStateNotification(false);
                });
                break;
            case 1:
                break;
            default:
                OnLicenseState?.Invoke(this, new LicenseStateEventArgs(false, characteristicUint8.Value));
                break;
        }
    }
}
