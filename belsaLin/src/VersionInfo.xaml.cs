/*
 * Backs a window that lists every application from the model with installed and newest versions,
 * and every firmware component from the repository helper's report. Application rows are built
 * from Clone results of the model entries, so in release-only mode a non-release newest build can
 * be replaced without assigning to the model's entry. The firmware grid fills asynchronously after
 * construction. Buttons copy both lists as column-aligned text to the clipboard, open release
 * notes, and download an installer. During the download, closing and copying are disabled until
 * progress reports 100.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using dalneRel;

namespace belsaLin
{
    /// <summary>
    /// ComponentInfoApp is one application grid row: a cloned component entry plus whether a
    /// download is offered for it.
    /// </summary>
    public class ComponentInfoApp
    {
        public bool DownloadAvailable { get; set; }
        public ComponentInfo info { get; set; }

    }

    /// <summary>
    /// Interaction logic for VersionInfo.xaml
    /// </summary>
    public partial class VersionInfo : Window
    {
        public ObservableCollection<ComponentInfoApp> ApplicationList { get; set; }
        public ObservableCollection<FullComponentInfo> FirmwareList { get; set; }
        public VersionInfo()
        {
            InitializeComponent();
            // Hidden rather than Collapsed keeps the layout space of these elements reserved.
            pnlPushInfo.Visibility = Model.Instance.HasFailed ? Visibility.Visible : Visibility.Hidden;
            lblStatus.Visibility = Visibility.Hidden;
            progress.Visibility = Visibility.Hidden;
            Title = (Model.Instance.ShowReleaseOnly) ? belsaLin.Resources.Strings.versionsTitlePublic : belsaLin.Resources.Strings.versionsTitlePrivate;
            ApplicationList = new ObservableCollection<ComponentInfoApp>(
                Model.Instance.ApplicationVersions.Values.Select(x=> 
                { 
                    ComponentInfo info = x.Clone(x.Product);
                    // In release-only mode, a newest build of any other build type is replaced by
                    // an empty ComponentVersion, so the row no longer carries that build.
                    if (Model.Instance.ShowReleaseOnly && info.LatestAvailableVersion.TypeOfBuild != TypeOfBuild.release)
                    {
                        info.LatestAvailableVersion = new ComponentVersion();
                    }
                    // DownloadAvailable is true only when the newest version, after any
                    // replacement above, has a non-null Version.
                    bool download = info.LatestAvailableVersion.Version != null;
                    return new ComponentInfoApp() { info = info, DownloadAvailable = download }; 
                })
            );
            gridApplication.ItemsSource = ApplicationList;
            // Not awaited, since constructors cannot be async; the firmware grid fills in later,
            // and an exception from the task is logged.
            LoadFirmwareAsync().ContinueWith(t => Utilities.ExceptionReport("loading firmware report has failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// load all firmware components
        /// </summary>
        /// <returns></returns>
        private async Task LoadFirmwareAsync()
        {
            // The constructor starts this method on the UI thread, so the code after the await
            // resumes there and may set the grid's ItemsSource.
            List<FullComponentInfo> firmwareList = await Model.Instance.RepoHelper.GetFirmwareReport();
            FirmwareList = new ObservableCollection<FullComponentInfo>(firmwareList);
            gridFirmware.ItemsSource = FirmwareList;
        }

        /// <summary>
        /// The handler is async void because it is an event handler. It requests the firmware
        /// report again instead of reading FirmwareList.
        /// </summary>
        private async void btnCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            List<string> txt = new List<string>();
            txt.Add(Model.Instance.ShowReleaseOnly ? "-- Component Versions --" : "-- Component Versions (alpha/beta/rc/release) --");
            txt.Add("Firmware:");

            List<List<string>> lines = new List<List<string>>();
            // Release-only mode drops the Release Type column from both the firmware and
            // application tables.
            if (Model.Instance.ShowReleaseOnly)
            {
                lines.Add(new List<string> { "Name:", "Fw-Art-Nr:", "Version:", "Revision:" });
            } else {
                lines.Add(new List<string> { "Name:", "Fw-Art-Nr:", "Version:", "Revision:", "Release Type:" });
            }

            foreach (FullComponentInfo info in await Model.Instance.RepoHelper.GetFirmwareReport())
            {
                if (Model.Instance.ShowReleaseOnly)
                {
                    // Missing number, version or revision values become empty strings, so every
                    // row keeps one cell per header column.
                    lines.Add(new List<string> { 
                        info.Name, info.ArtNr?.ToString()??"", info.ComponentVersion?.ToString()??"", info.Revision?.ToString()??""
                    });
                } else {
                    lines.Add(new List<string> { 
                        info.Name, info.ArtNr?.ToString()??"", info.ComponentVersion?.ToString()??"", info.Revision?.ToString()??"", 
                        info.VersionType.ToString()
                    });
                }
            }
            // getTable aligns each section on its own, so firmware and application columns can
            // have different widths.
            txt.AddRange(getTable(lines));

            txt.Add("");
            txt.Add("");
            txt.Add("Application:");

            lines = new List<List<string>>();
            if (Model.Instance.ShowReleaseOnly)
            {
                lines.Add(new List<string> { "Name:", "SW-Art-Nr:", "Version:", "Newest Available Version:" });
            }
            else {
                lines.Add(new List<string> { "Name:", "SW-Art-Nr:", "Version:", "Release Type:", "Newest Available Version:" });
            }
            // The grid's rows, so a build hidden there in release-only mode is not copied either.
            foreach (ComponentInfo info in ApplicationList.Select(x => x.info))
            {
                if (Model.Instance.ShowReleaseOnly)
                {
                    lines.Add(new List<string> { 
                        info.Name, info.ArtNr?.ToString()??"", info.InstalledVersion.Version?.ToString()??"", info.LatestAvailableVersion.Version?.ToString()??""
                    });
                } else
                {
                    lines.Add(new List<string> { 
                        info.Name, info.ArtNr?.ToString()??"", info.InstalledVersion.Version?.ToString()??"",   info.InstalledVersion.TypeOfBuild.ToString()??"" ,
                        info.LatestAvailableVersion.Version?.ToString()??""
                    });
                }
            }

            txt.AddRange(getTable(lines));

            Clipboard.SetText(string.Join("\n", txt));
            lblStatus.Visibility = Visibility.Visible;
            // The confirmation label stays visible for 1.5 seconds, and the await keeps the UI
            // responsive meanwhile.
            await Task.Delay(1500);
            lblStatus.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// return table with columns aligned
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private List<string> getTable(List<List<string>> table)
        {
            // table.Max throws on an empty table, but both callers add a header row first. Rows
            // may differ in length, and the column count follows the longest row.
            int colCount = table.Max(row => row.Count());
            List<string> retval = new List<string>();

            // calculate max widths of columns
            int[] colWidth = new int[colCount];
            // Each column's width is its longest cell among the rows long enough to have that
            // column. DefaultIfEmpty gives 0 when no row has it.
            for (int col = 0; col < colCount; col++)
                colWidth[col] =
                  table
                    .Where(row => row.Count() > col)
                    .Select(row => row[col].Length)   // length of each string value
                    .DefaultIfEmpty(0)                // handling an empty list
                    .Max();                           // max length

            // add each row to result string (pad right to maximum width + 2)
            foreach (List<string> row in table)
            {
                string line = "";
                for (int i = 0; i < colCount; i++)
                {
                    string content = (i < row.Count()) ? row[i] : "";
                    // For example, rows {"Name:","Version:"} and {"SDK","3.1"} give widths 5 and
                    // 8, so "SDK" is padded to 7 characters and "3.1" to 10. That leaves two
                    // spaces between columns and trailing spaces at the end of each line.
                    content = content.PadRight(colWidth[i] + 2);
                    line += content;
                }
                // A leading tab indents each table line under its section heading.
                retval.Add("\t" + line);
            }
            return retval;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAppReleaseNote_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the grid row it sits in. A null DataContext
            // makes the handler do nothing.
            ComponentInfoApp row = (ComponentInfoApp)(sender as Button).DataContext;
            if (row != null)
            {
                Utilities.OpenLink(row.info.InstalledVersion.ReleaseNotesUrl);
            }
        }

        private void btnAppNewReleaseNote_Click(object sender, RoutedEventArgs e)
        {
            ComponentInfoApp row = (ComponentInfoApp)(sender as Button).DataContext;
            if (row != null)
            {
                Utilities.OpenLink(row.info.LatestAvailableVersion.ReleaseNotesUrl);
            }
        }

        private void btnFirmwareNewReleaseNote_Click(object sender, RoutedEventArgs e)
        {
            FullComponentInfo row = (FullComponentInfo)(sender as Button).DataContext;
            if (row != null)
            {
                // A firmware release note is a file name inside the repository helper's firmware
                // folder, and the combined path is opened through the shell like a link.
                Utilities.OpenLink(System.IO.Path.Combine(Model.Instance.RepoHelper.FirmwareFolder, row.ReleaseNotesFilename));
            }
        }

        private void btnInstallerDownload_Click(object sender, RoutedEventArgs e)
        {
            ComponentInfoApp row = (ComponentInfoApp)(sender as Button).DataContext;
            if (row != null)
            {
                // Closing the window and copying to the clipboard are disabled while the download
                // runs.
                btnClose.IsEnabled = false;
                btnCopyClipboard.IsEnabled = false;
                lblStatus.Content = belsaLin.Resources.Strings.lblDownload;
                lblStatus.Visibility = Visibility.Visible;
                progress.Visibility = Visibility.Visible;

                Model.Instance.DownloadAndSaveProduct(this, row.info.Application, new Progress<uint>(value =>
                {
                    progress.Value = value;
                    // This Progress is created on the UI thread, so the callback runs there. The
                    // controls are restored only when a report of exactly 100 arrives.
                    if (value == 100)
                    {
                        btnClose.IsEnabled = true;
                        btnCopyClipboard.IsEnabled = true;
                        lblStatus.Visibility = Visibility.Hidden;
                        progress.Visibility = Visibility.Hidden;
                        lblStatus.Content = "";
                    }
                }));

            }
        }
    }
}
