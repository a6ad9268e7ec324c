/*
 * A control that shows whether a newer version of the product named by Product is available, with
 * buttons for its release notes and for download. Three Model events each call updateState through
 * Utilities.RunOnUIThread. Only the version-updated event reloads _application from
 * Model.Instance.ApplicationVersions; the download and busy events only re-evaluate the panel and
 * buttons against the current state. A download click passes the component to
 * Model.Instance.DownloadAndInstallProduct and reports progress into the button.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for NewVersionInfo.xaml
    /// </summary>
    public partial class NewVersionInfo
    {
        /// <summary>
        /// Product selects which ApplicationVersions entry this control shows and which icon it
        /// loads.
        /// </summary>
        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.Register("Product", typeof(SoftwareProduct), typeof(NewVersionInfo), new PropertyMetadata(default(SoftwareProduct)));

        /// <summary>
        /// Stays null until the first version-updated event, and updateState then hides the panel
        /// and disables release notes.
        /// </summary>
        private ComponentInfo _application;

        public NewVersionInfo()
        {
            InitializeComponent();

            Model.OnApplicationVersionUpdated += (sender, e) =>
            {
                Utilities.RunOnUIThread(() =>
                {
                    Serilog.Log.Debug($"Update new version info of {Product}");
                    // Product is read when the event fires, not in the constructor, so a value set
                    // from XAML after construction is the one used.
                    _application = Model.Instance.ApplicationVersions[Product];
                    updateState();
                });
            };
            Model.OnDownloadInProgressChanged += (sender, e) => Utilities.RunOnUIThread(() => updateState());
            Model.OnIsBusyChanged += (sender, e) => Utilities.RunOnUIThread(() => updateState());
        }

        private void updateState()
        {
            // The check is against the belsaLin entry regardless of Product, so until that entry
            // exists every instance is hidden and its download disabled.
            if (Model.Instance.ApplicationVersions.ContainsKey(SoftwareProduct.belsaLin) == false)
            {
                btnDownload.IsEnabled = false;
                grdNewVersion.Visibility = Visibility.Hidden;
                return;
            }

            if (_application != null)
            {
                btnReleaseNotesNewVersion.IsEnabled = _application.LatestAvailableVersion.ReleaseNotesUrl != null;
                // newVersionAvailable alone decides whether the panel shows; the label and the
                // button's secondary text get the same version string.
                if (_application.newVersionAvailable)
                {
                    lblNewVersion.Content = ComponentInfo.getVersionWithBuildType(_application.LatestAvailableVersion);
                    grdNewVersion.Visibility = Visibility.Visible;
                    btnDownload.SecundaryText = ComponentInfo.getVersionWithBuildType(_application.LatestAvailableVersion);

                    // A null installed version selects the install wording instead of the update
                    // wording.
                    if (_application.InstalledVersion.Version == null)
                        lblNewVersionAvailableText.Content = belsaLin.Resources.Strings.lblNewVersionAvailableToInstall;
                    else
                        lblNewVersionAvailableText.Content = belsaLin.Resources.Strings.lblNewVersionAvailable;
                }
                else
                {
                    grdNewVersion.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                grdNewVersion.Visibility = Visibility.Hidden;
                btnReleaseNotesNewVersion.IsEnabled = false;
            }

            // Download is enabled whenever the belsaLin entry exists and no download or busy state
            // is active, even when _application is null or no newer version is shown.
            btnDownload.IsEnabled = !Model.Instance.DownloadInProgress && !Model.Instance.IsBusy;
            // Icon file name is built from the enum name, e.g. "images/calsariaSPEC3_icon.png";
            // renaming an enum member needs a matching image.
            btnDownload.ImageSource = new BitmapImage(new Uri($"images/{Product.ToString()}_icon.png", UriKind.Relative));
        }

        public SoftwareProduct Product
        {
            get { return (SoftwareProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }

        private void btnReleaseNotesNewVersion_Click(object sender, RoutedEventArgs e)
        {
            // The button is enabled only when this URL is non-null.
            Utilities.OpenLink(_application.LatestAvailableVersion.ReleaseNotesUrl);
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // Progress<uint> runs its callback on the context it was created on, the UI thread of
            // this click handler, so setting btnDownload.Progress needs no marshalling.
            Model.Instance.DownloadAndInstallProduct(_application.Application, new Progress<uint>(value => btnDownload.Progress = (int)value));
        }
    }
}
