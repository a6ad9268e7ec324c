using Calsaria.WyBus;
using ixvaDor.Models;
using ixvaDor.Repository;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The licence window's calsariaCONNECT repository on the WyBus stand-in's simulated bus.
    /// </summary>
    public class CalsariaConnectLicenseRepositoryTests : IDisposable
    {
        readonly WyBus _bus = new WyBus(new WyBusConfig());

        public void Dispose()
        {
            _bus.Devices.Clear();
            _bus.Licenses.Clear();
        }

        CalsariaDevice connect(EDeviceType type = EDeviceType.Connect)
        {
            var device = new CalsariaDevice { SerialNumber = "4711", URLphysical = "usb://4711", DeviceType = type };
            _bus.Devices.Add(device);
            return device;
        }

        [Fact]
        public void SerialNumberAndDeviceType_ComeFromAConnectedLicenceDevice()
        {
            var repository = new CalsariaConnectLicenseRepository(_bus);
            Assert.Null(repository.GetSerialNumber());
            Assert.Null(repository.GetDeviceType());

            var dragon = connect(EDeviceType.Dragon);
            Assert.Null(repository.GetSerialNumber());
            connect(EDeviceType.Lizenz);
            Assert.Equal("4711", repository.GetSerialNumber());
            Assert.Equal("Lizenz", repository.GetDeviceType());

            dragon.DeviceConnectionState = EDeviceConnectionState.Disconnected;
            Assert.Null(repository.GetSerialNumber());
        }

        [Fact]
        public void GetLicenses_MapsStatesAndDates()
        {
            var device = connect();
            var end = new DateTime(2099, 3, 5);
            _bus.Licenses.AddRange(new[]
            {
                new CalsariaLicense { Application = "029-SPEC", Device = device, State = WyBusLicenseState.Valid },
                new CalsariaLicense { Application = "029-DYNAM", Device = device, State = WyBusLicenseState.Valid, StartTime = new DateTime(2020, 1, 2), EndTime = new DateTime(2021, 1, 2) },
                new CalsariaLicense { Application = "029-CHART", Device = device, State = WyBusLicenseState.Activated, EndTime = end },
                new CalsariaLicense { Application = "029-PROF", Device = device, State = WyBusLicenseState.NotActive, EndTime = end },
                new CalsariaLicense { Application = "other", Device = new CalsariaDevice { DeviceType = EDeviceType.Dragon }, State = WyBusLicenseState.Valid },
            });

            var licenses = new CalsariaConnectLicenseRepository(_bus).GetLicenses();

            Assert.Equal(new[]
            {
                "029-SPEC Unlimited Unlimited License Active Ok",
                "029-DYNAM 02-01-2020 02-01-2021 License Expired Ok",
                "029-CHART Unlimited 05-03-2099 License Expired Expired",
                "029-PROF Unlimited 05-03-2099 License Invalid NotActive",
            }, licenses.Select(l => $"{l.ApplicationName} {l.StartDateDisplay} {l.ExpireDateDisplay} {l.StateDisplay} {l.LicenseState}"));
            Assert.Same(_bus.Licenses[0], licenses[0].Tag);
        }

        [Fact]
        public void WriteLicense_IsRefusedByTheDeviceAndReportedWithItsErrorCode()
        {
            connect();
            var repository = new CalsariaConnectLicenseRepository(_bus);
            var states = new List<LicenseStateEventArgs>();
            repository.OnLicenseState += (sender, args) => states.Add(args);

            repository.WriteLicense("licence file");

            var state = Assert.Single(states);
            Assert.False(state.IsOk);
            Assert.Equal(WyBus.LicenseRefused, state.ErrorCode);
            Assert.Equal("Connect;4711;usb://4711", repository.GetDeviceIdentification());
        }

        [Fact]
        public void WriteLicense_WithoutADeviceFails()
        {
            var repository = new CalsariaConnectLicenseRepository(_bus);

            Assert.Equal("no calsariaCONNECT found", Assert.Throws<Exception>(() => repository.WriteLicense("licence file")).Message);
        }
    }
}
