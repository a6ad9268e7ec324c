// Stand-in for Calsaria.WyBus, the bus library of the calsariaCONNECT licence device, which is a
// device and can't be had here. It starts with no device and no licence: every WyBus in the
// process sees one simulated bus, which only a test's own call fills. Like the real device keeps
// its licences to itself, the simulated device refuses every licence written to it.
using System.Text.RegularExpressions;

namespace Calsaria.WyBus
{
    public enum ELogLevel { eLog_Verbose, eLog_Debug, eLog_Info, eLog_Warning, eLog_Error }

    public enum EDeviceType { Lizenz, Connect, Dragon, DragonDetection }

    public enum EDeviceConnectionState { Connected, Disconnected, Error }

    public enum WyBusLicenseState { Unkown, NotValid, Valid, Expired, NotActive, Activated }

    public enum EServiceType { LicenseService }

    public delegate void LogMessageHandler(ELogLevel level, string message);

    public delegate void DeviceConnectionStateHandler(CalsariaDevice device, EDeviceConnectionState status, EDeviceConnectionState prevStatus);

    public delegate void CharacteristicChangedHandler(CalsariaDevice device, CalsariaService service, CalsariaCharacteristicBase characteristic, CalsariaValueBase value);

    public class WyBusConfig
    {
        public string iniFile;
        public string instanceName;
        public int maxSizeKb;
        public bool syncLogging;
        public LogMessageHandler onLogMessage;
    }

    public class CalsariaException : Exception
    {
        public CalsariaException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class CalsariaValueBase
    {
    }

    public class CalsariaCharacteristicBase
    {
        public CalsariaCharacteristicBase(int index)
        {
            CharacteristicIndex = index;
        }

        public int CharacteristicIndex { get; }

        public bool NotificationEnabled { get; private set; }

        public void EnableNotification(int interval)
        {
            NotificationEnabled = true;
        }

        public void DisableNotification()
        {
            NotificationEnabled = false;
        }
    }

    public class CalsariaCharacteristicUint8 : CalsariaCharacteristicBase
    {
        public CalsariaCharacteristicUint8(int index) : base(index)
        {
        }

        public byte Value { get; set; }
    }

    public class CalsariaService
    {
        readonly List<CalsariaCharacteristicBase> _characteristics = new List<CalsariaCharacteristicBase>();

        public CalsariaService(EServiceType serviceType, params CalsariaCharacteristicBase[] characteristics)
        {
            ServiceType = serviceType;
            _characteristics.AddRange(characteristics);
        }

        public EServiceType ServiceType { get; }

        public CalsariaCharacteristicBase GetCharacteristicByIndex(int index)
        {
            return _characteristics.FirstOrDefault(c => c.CharacteristicIndex == index);
        }
    }

    public class CalsariaDevice
    {
        /// <summary>Index of the licence-state characteristic in the licence service.</summary>
        public const int LicenseStateIndex = 11;

        public string SerialNumber { get; set; }
        public string URLphysical { get; set; }
        public EDeviceType DeviceType { get; set; }
        public string DeviceTypeName => DeviceType.ToString();
        public EDeviceConnectionState DeviceConnectionState { get; set; } = EDeviceConnectionState.Connected;

        public List<CalsariaService> Services { get; } = new List<CalsariaService>
        {
            new CalsariaService(EServiceType.LicenseService, new CalsariaCharacteristicUint8(LicenseStateIndex))
        };
    }

    public class CalsariaLicense
    {
        public string Application { get; set; }
        public int Code { get; set; }
        public CalsariaDevice Device { get; set; }
        public int Flags { get; set; }
        public WyBusLicenseState State { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class WyBus
    {
        /// <summary>Licence-state value the device reports for a licence it refuses.</summary>
        public const byte LicenseRefused = 2;

        static readonly List<CalsariaDevice> _devices = new List<CalsariaDevice>();
        static readonly List<CalsariaLicense> _licenses = new List<CalsariaLicense>();

        public WyBus(WyBusConfig config)
        {
            config.onLogMessage?.Invoke(ELogLevel.eLog_Info, $"WyBus stand-in {Version} started");
        }

        public event DeviceConnectionStateHandler OnDeviceConnectionState;
        public event CharacteristicChangedHandler OnCharacteristicChanged;

        public string Version => typeof(WyBus).Assembly.GetName().Version.ToString();

        /// <summary>The devices on the simulated bus, shared by every WyBus of the process.</summary>
        public List<CalsariaDevice> Devices => _devices;

        /// <summary>The licences the devices on the simulated bus hold.</summary>
        public List<CalsariaLicense> Licenses => _licenses;

        /// <summary>Licences whose application matches the pattern, where "*" stands for any text.</summary>
        public List<CalsariaLicense> GetLicense(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
            return _licenses.Where(l => regex.IsMatch(l.Application ?? "")).ToList();
        }

        public string ReadLicenseIdentification(string url)
        {
            var device = deviceAt(url);
            return $"{device.DeviceTypeName};{device.SerialNumber};{device.URLphysical}";
        }

        /// <summary>
        /// The device refuses the licence: its licence-state characteristic turns to
        /// LicenseRefused, which is reported when its notification is on.
        /// </summary>
        public void WriteLicense(string url, string content)
        {
            var device = deviceAt(url);
            var service = device.Services.First(s => s.ServiceType == EServiceType.LicenseService);
            var state = (CalsariaCharacteristicUint8)service.GetCharacteristicByIndex(CalsariaDevice.LicenseStateIndex);
            state.Value = LicenseRefused;
            if (state.NotificationEnabled)
            {
                OnCharacteristicChanged?.Invoke(device, service, state, new CalsariaValueBase());
            }
        }

        CalsariaDevice deviceAt(string url)
        {
            return _devices.FirstOrDefault(d => d.URLphysical == url && d.DeviceConnectionState == EDeviceConnectionState.Connected)
                ?? throw new CalsariaException("no device at " + url, 1);
        }
    }
}
