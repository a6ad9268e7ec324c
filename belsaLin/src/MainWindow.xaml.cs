/*
 * Keeps the main window in step with the shared Model singleton. The constructor sets the starting
 * labels and visibilities, then subscribes to three static Model events. Each event handler moves
 * to the UI thread, updates the status label and calls updateState to show or hide the new-version
 * panel. The selected tab is restored from settings on Loaded and saved on later changes, while
 * the checkboxes and the button pass user actions to Model.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using belsaLin.Properties;
using belsaLin.Resources;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Becomes true only after Loaded has restored the saved tab, so
        /// TabControl_SelectionChanged does not write that initial selection back to settings.
        /// </summary>
        bool windowLoaded;
        public MainWindow()
        {
            InitializeComponent();
            pnlPushInfo.Visibility = Visibility.Collapsed;
            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblLanguage.Content = Model.GermanCulture ? "DE" : "EN";
            // The tab is restored before windowLoaded is set, and Model.GuiLoaded runs last.
            Loaded += (s, e) =>
            {
                mainTab.SelectedIndex = Settings.Default.lastSelectedTab;
                windowLoaded = true;
                Model.Instance.GuiLoaded();
            };
            pnlNewVersion.Visibility = Visibility.Collapsed;
            // chkNonPublic appears only on the Calsaria domain, while chkAlpha appears on either
            // the Calsaria or the Brametra domain.
            chkNonPublic.Visibility = Model.Instance.RunningOnCalsariaDomain ?  Visibility.Visible : Visibility.Collapsed;
            chkAlpha.Visibility = Model.Instance.RunningOnCalsariaOrBrametraDomain ? Visibility.Visible : Visibility.Collapsed;
            lblDownloadStatus.Content = "";
            Model.OnApplicationVersionUpdated += (object sender, EventArgs e) =>
            {
                // Each handler touches controls, so its body runs through Utilities.RunOnUIThread.
                Utilities.RunOnUIThread(() =>
                {
                    // On failure the label shows the connection error; otherwise it keeps whatever
                    // text the busy or download handler last wrote.
                    if(Model.Instance.HasFailed)
                    {
                        lblDownloadStatus.Content = Strings.lblConnectionError;
                    }
                    pnlPushInfo.Visibility = Model.Instance.HasFailed ? Visibility.Visible : Visibility.Collapsed;
                    updateState();
                });
            };
            Model.OnIsBusyChanged += (object sender, EventArgs e) =>
            {
                Utilities.RunOnUIThread(() =>
                {
                    // The busy and download handlers write the same label, so whichever event is
                    // raised last decides its text.
                    lblDownloadStatus.Content = Model.Instance.IsBusy ? Strings.lblReadingInformations : "";
                    updateState();
                });
            };
            Model.OnDownloadInProgressChanged += (object sender, EventArgs e) =>
            {
                Utilities.RunOnUIThread(() =>
                {
                    lblDownloadStatus.Content = Model.Instance.DownloadInProgress ? Strings.lblDownloadInProgress : "";
                    updateState();
                });
            };
        }

        /// <summary>
        /// The new-version panel is visible only when a belsaLin entry exists and its
        /// newVersionAvailable is true; every other case collapses it.
        /// </summary>
        void updateState()
        {
            // The panel stays hidden until the version list holds an entry for belsaLin.
            if (Model.Instance.ApplicationVersions.ContainsKey(SoftwareProduct.belsaLin))
            {
                ComponentInfo info = Model.Instance.ApplicationVersions[SoftwareProduct.belsaLin];

                if (info.newVersionAvailable)
                {
                    lblNewVersion.Text = Strings.lblInfoNewCalsariaSOFTVersion + ": " + ComponentInfo.getVersionWithBuildType(info.LatestAvailableVersion);
                    pnlNewVersion.Visibility = Visibility.Visible;
                }
                else pnlNewVersion.Visibility = Visibility.Collapsed;
            }
            else pnlNewVersion.Visibility = Visibility.Collapsed;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs, so only events
            // raised by a TabControl itself are handled.
            if (e.Source is TabControl)
            {
                TabControl tab = sender as TabControl;
                if (windowLoaded)
                {
                    // The value is written through the indexer and then saved, so the tab is
                    // restored on the next start.
                    Settings.Default["lastSelectedTab"] = tab.SelectedIndex;
                    Settings.Default.Save();
                }
            }
        }


        /// <summary>
        /// The checkbox meaning is inverted: checking it turns ShowPublicOnly off.
        /// </summary>
        private void chkNonPublic_Checked(object sender, RoutedEventArgs e)
        {
            Model.Instance.ShowPublicOnly = false;
        }

        private void chkNonPublic_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Instance.ShowPublicOnly = true;
        }

        private void chkAlpha_Checked(object sender, RoutedEventArgs e)
        {
            Model.Instance.ShowReleaseOnly = false;
        }
        private void chkAlpha_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Instance.ShowReleaseOnly = true;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Utilities.OpenLink(GeneralInfo.PrivacyStatementUrl);
            // Marking the event handled stops it from bubbling further after the link opens.
            e.Handled = true;
        }

        private void lblVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks this window until the owned VersionInfo dialog closes.
            new VersionInfo { Owner = this }.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The results come back through the Model events subscribed in the constructor.
            Model.Instance.GetVersionsInBackground();
        }
    }
}
