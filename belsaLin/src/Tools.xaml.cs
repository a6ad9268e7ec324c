/*
 * Backs the tools tab, which has a calsariaSDK row whose start button and release notes button
 * follow the model's installed version. Other buttons start an install with progress, open manuals
 * and open other programs through the model. The constructor subscribes to the model's
 * version-updated event and refreshes the calsariaSDK row on the UI thread each time it fires. It
 * caches the entry in _application for the release notes click.
 */
using Serilog;
using System;
using System.Windows;
using System.Windows.Controls;
using dalneRel;
using belsaLin.Resources;

namespace belsaLin
{

    /// <summary>
    /// Interaction logic for Tools.xaml
    /// </summary>
    public partial class Tools : UserControl
    {
        /// <summary>
        /// _application holds the calsariaSDK3 entry last read by the update handler. It is null
        /// until that handler first runs.
        /// </summary>
        ComponentInfo _application;

        public Tools()
        {
            InitializeComponent();
            Model.OnApplicationVersionUpdated += (sender, e) => 
            {
                // The handler sets control properties, which only the UI thread may do, so its
                // work goes through RunOnUIThread.
                Utilities.RunOnUIThread(() =>
                {
                    Log.Debug("Update tools tab calsariaSDK");
                    // update calsariaSOFT line
                    _application = Model.Instance.ApplicationVersions[SoftwareProduct.calsariaSDK3];
                    if (_application == null)
                    {
                        // With both flags set, this shows a message box and then throws, which
                        // ends the update before any button is changed.
                        Utilities.ErrorReport("No information for product calsariaSDK available", true, true);
                        return;
                    }
                    // Startable only when installed and while no download is in progress.
                    if (_application.VersionInstalled)
                    {
                        btnStart.IsEnabled = !Model.Instance.DownloadInProgress;
                        btnStart.Text = _application.Name;
                        // SecundaryText shows the installed version formatted together with its
                        // build type.
                        btnStart.SecundaryText = ComponentInfo.getVersionWithBuildType(_application.InstalledVersion);
                    }
                    else
                    {
                        btnStart.IsEnabled = false;
                        btnStart.Text = Strings.btnStartTextNotInstall;
                        btnStart.SecundaryText = "";
                    }
                    // show release notes line
                    if (_application.InstalledVersion.ReleaseNotesUrl != null)
                        btnReleaseNotes.Visibility = System.Windows.Visibility.Visible;
                    else
                        btnReleaseNotes.Visibility = System.Windows.Visibility.Collapsed;
                }

                    );
            };
        }
        
        private void btnSdkStart_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.StartProduct(SoftwareProduct.calsariaSDK3, false);
        }

        private void btnSdkReleaseNotes_Click(object sender, RoutedEventArgs e)
        {
            // This reads the _application set by the update handler. The handler makes this button
            // visible only when the installed version has a release notes URL.
            Utilities.OpenLink(_application.InstalledVersion.ReleaseNotesUrl);
        }

        private void btnLEDCrossConfigInstallation_Click(object sender, RoutedEventArgs e)
        {
            // Progress<uint> is created here on the UI thread, so each report runs there and may
            // set the button's Progress directly. The uint is cast to int for the control.
            Model.Instance.DownloadAndInstallProduct(ApplicationType.LEDCrossConfig, new Progress<uint>((uint value) => { btnLEDCrossConfigInstallation.Progress = (int)value; })); 
        }

        private void btnCalsariaEXPLORERManual_Click(object sender, RoutedEventArgs e)
        {
            GeneralInfo.OpenInfo(GeneralInfo.GeneralInfoType.calsariaExplorerManual);
        }

        private void btnCalsariaLICENSEManual_Click(object sender, RoutedEventArgs e)
        {
            GeneralInfo.OpenInfo(GeneralInfo.GeneralInfoType.calsariaLicenseManual);
        }

        private void cmdCalsariaExplorer_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.openCalsariaExplorer(false);
        }

        /// <summary>
        /// Same action as a single click, but passes true to openCalsariaExplorer.
        /// </summary>
        private void cmdCalsariaExplorer_DblRightClick(object sender, RoutedEventArgs e)
        {
            Model.Instance.openCalsariaExplorer(true);
        }

        private void btnCalsariaLicense_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.openCalsariaLicense();
        }

        
    }
}
