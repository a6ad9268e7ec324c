// Stand-in for calsariaEXPLORER3, the maker's device explorer, another product that can't be had
// here: a plain window that shows what it was started with and saves its settings when closed.
using System.Windows;
using System.Windows.Controls;
using Calsaria.WyBus;

namespace calsariaEXPLORER3
{
    public class calsariaExplorerSettings
    {
        public string FirmwareFilesFolder { get; set; }
        public bool AdvancedEnabled { get; set; }
        public int SelectedProtocols { get; set; }
        public int StdAddressStart { get; set; }
        public int StdAddressEnd { get; set; }
        public int ExtAddressStart { get; set; }
        public int ExtAddressEnd { get; set; }
        public bool TunneledWyDcpEnabled { get; set; }

        public virtual void Load()
        {
        }

        public virtual void Save()
        {
        }
    }

    public class calsariaExplorerWindow : Window
    {
        public void Initialize(calsariaExplorerSettings settings, WyBus wyBus)
        {
            Title = "calsariaEXPLORER";
            Width = 500;
            Height = 200;
            Content = new TextBlock
            {
                Margin = new Thickness(10),
                Text = $"calsariaEXPLORER (stand-in)\nfirmware folder: {settings.FirmwareFilesFolder}\n" +
                       $"advanced: {settings.AdvancedEnabled}\ndevices on the bus: {wyBus?.Devices.Count ?? 0}"
            };
            Closed += (s, e) => settings.Save();
        }
    }
}
