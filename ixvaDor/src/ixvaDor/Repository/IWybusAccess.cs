/*
 * Extra operations of the bus-backed repository: writing a license, reading device data, and
 * raising connection and license-state events.
 */
using Calsaria.WyBus;

namespace ixvaDor.Repository;

public interface IWybusAccess
{
    string GetDllVersion();

    void WriteLicense(string content);

    event EventHandler? OnDeviceConnectionState;

    event EventHandler<LicenseStateEventArgs>? OnLicenseState;
    
    CalsariaDevice GetDevice();

    string GetDeviceIdentification();
}
