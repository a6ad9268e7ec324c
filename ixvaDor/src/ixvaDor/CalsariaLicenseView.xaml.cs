/*
 * Runs a WPF window that shows the licenses read from a device repository and a dongle repository,
 * and lets the user request new device licenses or install a license file. Initialize stores the
 * repositories, picks the one that also implements IWybusAccess, subscribes to its events, reads
 * both devices and enters the License state. SetState then decides which panel and buttons are
 * visible. A request is built from the SelectableLicense items bound to LtSelectedLicenses, filled
 * into LicenseRequestTemplate.content by ReplaceTags, and then either handed to the shell as a
 * mailto link or saved as a text file. Installing a license file moves the view to Write, and the
 * IWybusAccess license-state event moves it back to License or on to Error.
 */
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Calsaria.WyBus;
using ixvaDor.Models;
using ixvaDor.Repository;
using calsariaLICENSEShared;

namespace ixvaDor
{
    public partial class CalsariaLicenseView : Window
    {
        const string docUrl = "https://docs.vendor.example/manuals/license-manual.pdf";

        /// <summary>
        /// Error has no panel of its own: it reuses the main panel and adds a logged message box.
        /// </summary>
        private enum EState { License, SelectLicense, Write, Error }

        /// <summary>
        /// BtnNext_Click reads this and acts only while it is SelectLicense.
        /// </summary>
        private EState _currentState = EState.License;

        /// <summary>
        /// Initialize sets this to the last repository in the list that implements IWybusAccess, or
        /// to null if there is none. PrepareWyBus and BtnEnterLicense use it without a check.
        /// </summary>
        private IWybusAccess? _wybusAccess;
        private List<ICalsariaLicenseRepository> _calsariaLicenseRepositories = null!;

        public CalsariaLicenseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list must hold a CalsariaConnect repository, a DinkeyDongle repository, and one
        /// repository implementing IWybusAccess. The refresh methods and PrepareWyBus call into
        /// them without null checks.
        /// </summary>
        public void Initialize(List<ICalsariaLicenseRepository> calsariaLicenseRepositories)
        {
            _calsariaLicenseRepositories = calsariaLicenseRepositories;

            // The version shown comes from the file version resource of the executing assembly's
            // file on disk.
            var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            LblVersion.Text = info.FileVersion;

            _wybusAccess = null;

            // The loop does not stop at the first match, so when several repositories implement
            // IWybusAccess, the last one wins.
            foreach (var repository in calsariaLicenseRepositories)
            {
                if (repository is IWybusAccess hit)
                {
                    _wybusAccess = hit;
                }
            }

            if (_wybusAccess != null)
            {
                LblWyBusVersion.Text = _wybusAccess.GetDllVersion();
            }

            // This must come after the loop, because it subscribes to events on _wybusAccess.
            // Every call to Initialize adds another pair of handlers.
            PrepareWyBus();

            RefreshLicense();

            RefreshDinkeyDongleLicenses();

            // Entering License binds both license lists again, after the refresh calls have set
            // the device labels.
            SetState(EState.License);
        }

        /// <summary>
        /// Every part is collapsed first, so each state starts from a blank view and turns on only
        /// its own panel and buttons. errorMsg is used only in Error, where it is logged and shown
        /// modally while the main panel stays visible.
        /// </summary>
        private void SetState(EState state, string errorMsg = "")
        {
            _currentState = state;
            PnlMain.Visibility = Visibility.Collapsed;
            PnlSelectLicense.Visibility = Visibility.Collapsed;
            PnlPendingAction.Visibility = Visibility.Collapsed;
            BtnBack.Visibility = Visibility.Collapsed;
            BtnNext.Visibility = Visibility.Collapsed;

            switch (state)
            {
                case EState.License:
                    PnlMain.Visibility = Visibility.Visible;
                    ShowCalsariaCONNECTLicenses();
                    ShowDinkeyDongleLicenses();
                    break;
                case EState.SelectLicense:
                    PnlSelectLicense.Visibility = Visibility.Visible;
                    BtnBack.Visibility = Visibility.Visible;
                    BtnNext.Visibility = Visibility.Visible;
                    break;
                case EState.Write:
                    PnlPendingAction.Visibility = Visibility.Visible;
                    LblAction.Text = "Writing License...";
                    break;
                case EState.Error:
                    PnlMain.Visibility = Visibility.Visible;
                    Log.Error(errorMsg);
                    MessageBox.Show(errorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private void ShowCalsariaCONNECTLicenses()
        {
            // FirstOrDefault takes the first CalsariaConnect repository. If there is none,
            // ItemsSource becomes null and the list shows nothing.
            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.CalsariaConnect);
            LstCalsariaCONNECTLicenses.ItemsSource = repository?.GetLicenses();
        }

        private void ShowDinkeyDongleLicenses()
        {
            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.DinkeyDongle);
            LstDinkeyDongleLicenses.ItemsSource = repository?.GetLicenses();
        }
        /// <summary>
        /// A blank or whitespace serial clears the dongle list and shows a red message. Otherwise
        /// the label shows the device type followed by the serial, and the list is rebound.
        /// </summary>
        private void RefreshDinkeyDongleLicenses()
        {
            var dinkey = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.DinkeyDongle);

            var serialNumber = dinkey.GetSerialNumber();
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                LblDinkeyDongleDevice.Text = "No DinkeyDongle found!";
                LblDinkeyDongleDevice.Foreground = Brushes.Red;
                LstDinkeyDongleLicenses.ItemsSource = null;
                return;
            }

            LblDinkeyDongleDevice.Text = $"{dinkey.GetDeviceType()} {serialNumber}";
            LblDinkeyDongleDevice.Foreground = (Brush)new BrushConverter().ConvertFrom("#007CAF");
            ShowDinkeyDongleLicenses();
        }
        /// <summary>
        /// This follows the dongle refresh, and it also hides the request and enter buttons when no
        /// serial is read. Hidden keeps their layout space. The connection-state handler from
        /// PrepareWyBus calls this again whenever the device connection changes.
        /// </summary>
        private void RefreshLicense()
        {
            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.CalsariaConnect);

            var serialNumber = repository.GetSerialNumber();

            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                LblCalsariaCONNECTDevice.Text = "No calsariaCONNECT found!";
                LblCalsariaCONNECTDevice.Foreground = Brushes.Red;
                LstCalsariaCONNECTLicenses.ItemsSource = null;
                BtnReqLicense.Visibility = Visibility.Hidden;
                BtnEnterLicense.Visibility = Visibility.Hidden;
                return;
            }

            LblCalsariaCONNECTDevice.Text = $"{repository.GetDeviceType()} {serialNumber}";
            LblCalsariaCONNECTDevice.Foreground = (Brush)new BrushConverter().ConvertFrom("#007CAF");


            ShowCalsariaCONNECTLicenses();

            BtnReqLicense.Visibility = Visibility.Visible;
            BtnEnterLicense.Visibility = Visibility.Visible;
        }

        #region BtnClicks

        /// <summary>
        /// One selectable entry is built for each entry in Licenses.LicenseTypes. Each starts
        /// unchecked, enabled, NotActive and bound to the current device, and is then adjusted from
        /// what the device already holds.
        /// </summary>
        private void BtnReqLicense_Click(object sender, RoutedEventArgs e)
        {
            var selectedLicense = new List<SelectableLicense>();

            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.CalsariaConnect);
            var wybusAccess = repository as IWybusAccess;
            var licenses = repository.GetLicenses();

            foreach (var licenseType in Licenses.LicenseTypes)
            {
                var item = new SelectableLicense
                {
                    DisplayText = licenseType.ApplicationName,
                    License = new CalsariaLicense
                    {
                        Application = licenseType.ApplicationName,
                        Code = licenseType.CalsariaConnectEntryCode,
                        Device = wybusAccess.GetDevice(),
                        Flags = licenseType.CalsariaConnectEntryFlags,
                        State = WyBusLicenseState.NotActive
                    },
                    EntryName = licenseType.CalsariaConnectEntryName,
                    IsChecked = false,
                    IsEnabled = true
                };

                // The device list names entries by CalsariaConnectEntryName, not by the display
                // ApplicationName.
                var hit = licenses.FirstOrDefault(c => c.ApplicationName == licenseType.CalsariaConnectEntryName);
                // For example, an entry found on the device with LicenseState.Ok maps to Valid and
                // is then reset to unchecked and enabled. Expired behaves the same way. Any other
                // state leaves the entry checked and disabled. ReplaceTags includes only items
                // that are both checked and enabled, so locked entries never enter a request,
                // while Valid and Expired ones can be ticked for renewal.
                if (hit != null)
                {
                    item.IsChecked = true;
                    item.IsEnabled = false;
                    item.License.State = hit.LicenseState switch
                    {
                        LicenseState.Ok => WyBusLicenseState.Valid,
                        LicenseState.Expired => WyBusLicenseState.Expired,
                        _ => WyBusLicenseState.NotActive
                    };

                    // TryParse uses the current culture. If the text cannot be parsed, EndTime and
                    // StartTime keep whatever CalsariaLicense gave them.
                    if (DateTime.TryParse(hit.ExpireDateDisplay, out DateTime endTime))
                    {
                        item.License.EndTime = endTime;
                    }
                    if (DateTime.TryParse(hit.StartDateDisplay, out DateTime startTime))
                    {
                        item.License.StartTime = startTime;
                    }

                    switch (item.License.State)
                    {
                        case WyBusLicenseState.Valid:
                        case WyBusLicenseState.Expired:
                            {
                                item.IsChecked = false;
                                item.IsEnabled = true;
                                break;
                            }
                    }
                }

                selectedLicense.Add(item);
            }

            // Later steps (ReplaceTags, CreateLicenseRequest, SaveRequestFile) read the selection
            // back from LtSelectedLicenses.Items, not from this local list.
            LtSelectedLicenses.ItemsSource = selectedLicense;

            SetState(EState.SelectLicense);
        }


        private void BtnEnterLicense_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Calsaria Lic files|*.wlic",
                Title = "Open License File"
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // The whole file text is passed to WriteLicense as a single license string.
                    var license = System.IO.File.ReadAllText(dlg.FileName);
                    // The label reads "No calsariaCONNECT found!" when no serial was read, and
                    // then the write is skipped.
                    if (!LblCalsariaCONNECTDevice.Text.Contains("found"))
                    {
                        _wybusAccess.WriteLicense(license);
                    }
                    // Write is entered whether or not the write ran. If WriteLicense throws, this
                    // line is never reached and the view keeps its previous state.
                    SetState(EState.Write);
                }
                catch (CalsariaException wyex)
                {
                    // A CalsariaException reports its ErrorCode. Any other exception reports its
                    // message.
                    MessageBox.Show($"Failed to write license: WyBus error {wyex.ErrorCode}");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to write license: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// There are three paths: no mail handler registered, so the request is saved to a file;
        /// the user answers No, so it is saved to a file; the user answers Yes, so a mailto link is
        /// opened. Each path ends back in the License state.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_currentState == EState.SelectLicense)
            {
                // A null result means no COM class is registered under that ProgID, so the user is
                // told and the file save runs instead.
                if (System.Type.GetTypeFromProgID("Outlook.Application") == null)
                {
                    MessageBox.Show(this, "Outlook is not installed! Please save the license request file on your computer and send it to Calsaria AG.");
                    SaveRequestFile();
                    SetState(EState.License);
                    return;
                }

                var sendViaOutlook = MessageBox.Show(this,
                    "Do you want to send the request via Outlook? \n\r If you select 'No', then you can save the request file on your computer and use a different email provider to send the file.",
                    "calsariaLICENSE",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (sendViaOutlook == MessageBoxResult.No)
                {
                    SaveRequestFile();
                    SetState(EState.License);
                    return;
                }

                // CreateLicenseRequest is async void and not awaited, so the state change below
                // runs at once while the link is opened on a worker thread.
                CreateLicenseRequest();
                SetState(EState.License);
            }
        }

        /// <summary>
        /// The subject carries the serial of the first listed item's device, and the body is the
        /// filled template. An empty list sends nothing.
        /// </summary>
        private async void CreateLicenseRequest()
        {
            await Task.Run(() =>
            {
                var recipient = "licensing@vendor.example";
                var items = LtSelectedLicenses.Items;
                if (items.Count > 0)
                {
                    var license = items[0] as SelectableLicense;
                    var subject = "License request for " + license.License.Device.SerialNumber;
                    var body = GetLicenseRequest();

                    // Escaping the subject and body keeps spaces, line breaks and '&' from
                    // breaking the mailto query.
                    var mailtoUrl = $"mailto:{recipient}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}";
                    Process.Start(new ProcessStartInfo(mailtoUrl) { UseShellExecute = true });
                }
            });
        }

        private void SaveRequestFile()
        {
            // Any exception here is swallowed, so a failed save shows the user nothing.
            try
            {
                var items = LtSelectedLicenses.Items;
                if (items.Count > 0)
                {
                    var license = items[0] as SelectableLicense;
                    var body = GetLicenseRequest();

                    // The GUID keeps temporary names distinct across repeated saves. The temporary
                    // file is not removed afterwards.
                    var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"MailTemplateRequestFor{license.License.Device.SerialNumber}{Guid.NewGuid()}.txt");
                    System.IO.File.WriteAllText(path, body);

                    var saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = $"MailTemplateLicenseRequestFor{license.License.Device.SerialNumber}.txt";
                    bool? result = saveFileDialog.ShowDialog();
                    // Copy is called with overwrite set to true, so an existing file at the chosen
                    // path is replaced.
                    if (result == true && saveFileDialog.FileName != "")
                    {
                        System.IO.File.Copy(path, saveFileDialog.FileName, true);
                    }
                }
            }
            catch (Exception) { }
        }

        private string GetLicenseRequest()
        {
            return ReplaceTags(LicenseRequestTemplate.content, true);
        }

        /// <summary>
        /// Fills four placeholders in order: the short license list, the rows of current licenses,
        /// the verbose license lines, and the device identification block. Only items that are both
        /// checked and enabled count.
        /// </summary>
        private string ReplaceTags(string txt, bool blnReplaceInEmail)
        {
            var licenseNames = new List<string>();
            foreach (SelectableLicense item in LtSelectedLicenses.Items)
            {
                if (item.IsChecked && item.IsEnabled)
                {
                    licenseNames.Add($"{item.DisplayText} ({item.EntryName})");
                }
            }
            // For example, two selected items give "A (a), B (b)": each entry is DisplayText
            // followed by EntryName in parentheses, joined by a comma and a space.
            txt = txt.Replace("##lics##", string.Join(", ", licenseNames.ToArray()));
            // The HTML spacing and break markers are turned into plain spaces and CRLF so the
            // padded rows stay readable in a text mail.
            txt = txt.Replace("##licscurrent##", GetCurrentLicensesAsList().Replace("&nbsp;", "  ").Replace("<br>", "\r\n"));

            var licenseLines = new List<string>();
            foreach (SelectableLicense item in LtSelectedLicenses.Items)
            {
                if (item.IsChecked && item.IsEnabled)
                {
                    var license = $"{item.DisplayText} ({item.EntryName})";
                    var wlic = item.License;
                    if (wlic != null)
                    {
                        // "(Renew)" is added when the license is expired or has an end date. "
                        // Expiring on: dd-MM-yyyy" is added only for Valid licenses with an end date.
                        if (wlic.State == WyBusLicenseState.Expired || wlic.EndTime != DateTime.MinValue)
                        {
                            license += $" (Renew)" + ((wlic.EndTime != DateTime.MinValue && wlic.State == WyBusLicenseState.Valid) ? $" Expiring on: {wlic.EndTime:dd-MM-yyyy}" : "");
                        }
                    }
                    licenseLines.Add(license);
                }
            }
            // The tab goes only before the first line. The lines are joined by CRLF, and one CRLF
            // ends the block.
            var verboseLicenses = "\t" + string.Join("\r\n", licenseLines.ToArray()) + "\r\n";
            txt = txt.Replace("##licsverbose##", verboseLicenses.Replace("&nbsp;", "  ").Replace("<br>", "\r\n"));

            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.CalsariaConnect) as IWybusAccess;
            // The two markers must sit next to each other in the template to be replaced. The
            // replacement puts the device identification on its own line between them.
            txt = txt.Replace("###LICENSE_REQUEST######LICENSE_REQUEST_END###", "###LICENSE_REQUEST###\n" + repository.GetDeviceIdentification() + "\n###LICENSE_REQUEST_END###");
            return txt;
        }

        /// <summary>
        /// Builds one row per license on the device, as fixed-width text: the device name and
        /// serial, then application, start date, end date and status.
        /// </summary>
        private string GetCurrentLicensesAsList()
        {
            var txt = "";

            var repository = _calsariaLicenseRepositories.FirstOrDefault(c => c.GetRepositoryType() == RepositoryType.CalsariaConnect);
            var wybusAccess = repository as IWybusAccess;

            var licenses = repository.GetLicenses();

            foreach (var license in licenses)
            {
                var entParts = new string[4];
                entParts[0] = license.ApplicationName;
                entParts[1] = license.StartDateDisplay;
                entParts[2] = license.ExpireDateDisplay;

                switch (license.LicenseState)
                {
                    case LicenseState.Ok:
                        entParts[3] = "License OK";
                        break;
                    case LicenseState.Expired:
                        entParts[3] = "License Expired";
                        break;
                    case LicenseState.NotActive:
                        entParts[3] = "License Not Active";
                        break;
                }
                for (var i = 0; i < entParts.Length; i++)
                {
                    // Each field is padded with spaces to at least 25 characters, so "Spec" gains
                    // 21 spaces. Longer fields are not cut, which shifts the later columns.
                    while (entParts[i].Length < 25) // padding
                    {
                        entParts[i] += " ";
                    }
                }
                var device = $"calsariaCONNECT {wybusAccess.GetDevice().SerialNumber}";
                while (device.Length < 25)
                {
                    device += " ";
                }
                var entry = device + string.Join(string.Empty, entParts) + "\r\n";
                // Identical rows are added only once.
                if (!txt.Contains(entry))
                {
                    txt += entry;
                }
            }

            return txt;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            SetState(EState.License);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens the manual address with the default handler.
            Process.Start(new ProcessStartInfo(docUrl) { UseShellExecute = true });
        }

        private void LplPrivacy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            const string privacyUrl = "https://www.vendor.example/en/support/privacy-statement";
            Process.Start(new ProcessStartInfo(privacyUrl) { UseShellExecute = true });
        }

        #endregion

        /// <summary>
        /// Subscribes two handlers. A connection change refreshes the device view. A license-state
        /// event either refreshes and returns to License, or shows the error code.
        /// </summary>
        private void PrepareWyBus()
        {
            _wybusAccess.OnDeviceConnectionState += (sender, args) =>
            {
                // Invoke runs the refresh on the UI thread and blocks the raising thread until it
                // finishes.
                Dispatcher.Invoke(() =>
                {
                    RefreshLicense();
                });
            };
            _wybusAccess.OnLicenseState += async (sender, args) =>
            {
                if (args.IsOk)
                {
                    Log.Debug("refresh in one second");
                    // Waits one second after a successful write before reading the licenses back
                    // and returning to License.
                    await Task.Delay(1000);

                    await Dispatcher.InvokeAsync(() =>
                    {
                        Log.Debug("refresh license");
                        RefreshLicense();
                        SetState(EState.License);
                    });

                }
                else
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        SetState(EState.Error, $"Writing license to calsariaCONNECT has failed with error {args.ErrorCode}");
                    });
                }
            };
        }

        private void BtnRefreshDinkey_Click(object sender, RoutedEventArgs e)
        {
            RefreshDinkeyDongleLicenses();
        }

        /// <summary>
        /// Starts DinkeyChange.exe from the current working directory, not from the application's
        /// base directory. If the start fails, the exception message is shown.
        /// </summary>
        private void BtnUpdateDinkey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process newProcess = new Process();
                newProcess.StartInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory();
                newProcess.StartInfo.FileName = newProcess.StartInfo.WorkingDirectory + "\\DinkeyChange.exe";
                newProcess.StartInfo.UseShellExecute = true;
                newProcess.StartInfo.Arguments = string.Empty;
                newProcess.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
