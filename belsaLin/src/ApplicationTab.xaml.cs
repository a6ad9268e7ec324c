/*
 * A user control that shows one product's start button, license state and buttons for release
 * notes, help and videos. The Product dependency property selects which entry of
 * Model.Instance.ApplicationVersions is shown. The display is refreshed only when Model raises
 * OnApplicationVersionUpdated, and each handler marshals its work onto the UI thread. Download and
 * busy events only toggle whether buttons are enabled. The click handlers read the _application
 * stored by the last update, so they rely on at least one update having run.
 */
#region Using Directives.

using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calsaria.WyBus;
using Calsaria.Logging;
using belsaLin.Resources;

#endregion Using Directives.

namespace belsaLin;

/// <summary>Interaction logic for ApplicationTab.xaml.</summary>
public partial class ApplicationTab : UserControl
{
    /// <summary>
    /// Typed as object; on load, only a SpecThumbnails value receives this tab's Product.
    /// </summary>
    public static readonly DependencyProperty ThumbnailControlProperty = DependencyProperty.Register("ThumbnailControl", typeof(object), typeof(ApplicationTab), new PropertyMetadata(null));
    /// <summary>
    /// Holds the enum's default value until markup sets it.
    /// </summary>
    public static readonly DependencyProperty ProductProperty = DependencyProperty.Register("Product", typeof(SoftwareProduct), typeof(ApplicationTab), new PropertyMetadata(default(SoftwareProduct)));

    /// <summary>
    /// Replaced on each version update; null before the first update or when the model has no entry
    /// for the product.
    /// </summary>
    private ComponentInfo? _application;

    #region Construction and Destruction

    public ApplicationTab()
    {
        InitializeComponent();

        // Markup sets ThumbnailControl and Product after the constructor, so they are read once loaded.
        Loaded += (object? sender, RoutedEventArgs e) =>
        {
            // Any other kind of control assigned to ThumbnailControl is left untouched.
            if (ThumbnailControl is SpecThumbnails thumbnails)
            {
                thumbnails.Product = this.Product;
            }
        };

        // These are static Model events, so every ApplicationTab instance adds its own set of
        // handlers in its constructor.
        Model.OnApplicationVersionUpdated +=
          (object? sender, EventArgs e) =>
            Utilities.RunOnUIThread(() =>
            {
                Serilog.Log.Debug($"Update application tab {this.Product}");
                // Product is read when the event fires, not at construction, so the value set from
                // markup is the one used.
                _application = Model.Instance.ApplicationVersions[this.Product];
                // On a missing entry the error is reported and every control keeps its previous
                // state.
                if (_application == null)
                {
                    Utilities.ErrorReport($"No information for product {this.Product} available", true, true);
                    return;
                }
                // The icon path is built from the enum name: product calsariaSPEC3 gives
                // images/calsariaSPEC3_icon.png.
                this.btnStart.ImageSource = new BitmapImage(new Uri("images/" + this.Product.ToString() + "_icon.png", UriKind.Relative));
                // Startable only when installed and while no download is in progress.
                if (_application.VersionInstalled == true)
                {
                    this.btnStart.IsEnabled = (!Model.Instance.DownloadInProgress);
                    this.btnStart.Text = _application.Name;
                    this.btnStart.SecundaryText = ComponentInfo.getVersionWithBuildType(_application.InstalledVersion);
                }
                else
                {
                    this.btnStart.IsEnabled = false;
                    this.btnStart.Text = Strings.btnStartTextNotInstall;
                    this.btnStart.SecundaryText = "";
                }
                // Hidden whenever the installed version has no notes URL, whether or not the
                // product is installed.
                this.btnReleaseNotes.Visibility = _application.InstalledVersion.ReleaseNotesUrl == null ? Visibility.Collapsed : Visibility.Visible;
                // Shown only when the installed path yields a folder and the product has a help
                // entry; HasHelp returns false for a null folder.
                this.btnHelp.Visibility = GeneralInfo.HasHelp(Path.GetDirectoryName(_application.InstalledVersion.FilePath), Product) == true ? Visibility.Visible : Visibility.Collapsed;

                this.btnVideos.Visibility = GeneralInfo.HasVideo(Product) == true ? Visibility.Visible : Visibility.Collapsed;
                string strDuration = Strings.lblLicenseStateDurationUnlimited;
                // DateTime.MinValue stands for no expiry, in which case the "unlimited" text
                // stays.
                if (_application.LicenseExpiryDate != DateTime.MinValue)
                {
                    // The format follows the GermanCulture flag rather than the thread culture:
                    // day.month.year for German, ISO year-month-day otherwise.
                    strDuration = Model.GermanCulture ? _application.LicenseExpiryDate.ToString("dd.MM.yyyy") : _application.LicenseExpiryDate.ToString("yyyy-MM-dd");
                }
                // Valid and Expired share one image and show the duration; every other state shows
                // another image and clears the duration.
                switch (_application.LicenseState)
                {
                    case WyBusLicenseState.Valid:
                        this.imgLicense.Source = new BitmapImage(new Uri("images/calsariaCONNECT.png", UriKind.Relative));
                        this.lblLicenseState.Content = Strings.lblLicenseStateValid + " ✅";
                        this.lblLicenseDuration.Content = strDuration;

                        break;
                    case WyBusLicenseState.Expired:
                        this.imgLicense.Source = new BitmapImage(new Uri("images/calsariaCONNECT.png", UriKind.Relative));
                        this.lblLicenseState.Content = Strings.lblLicenseExpired;
                        this.lblLicenseDuration.Content = strDuration;
                        break;
                    case WyBusLicenseState.Unkown:
                    case WyBusLicenseState.NotValid:
                    default:
                        this.imgLicense.Source = new BitmapImage(new Uri("images/LicenseNotKnown.png", UriKind.Relative));
                        this.lblLicenseState.Content = Strings.lblLicenseNotValid;
                        this.lblLicenseDuration.Content = "";
                        break;
                }
            });
        // Re-evaluates only the start button's enabled state, from the download flag.
        Model.OnDownloadInProgressChanged +=
          (object? sender, EventArgs e) =>
            Utilities.RunOnUIThread(() =>
            {
                this.btnStart.IsEnabled = (!Model.Instance.DownloadInProgress);
            });
        // While the model is busy, the three link buttons are disabled; the start button is not
        // affected.
        Model.OnIsBusyChanged +=
          (object? sender, EventArgs e) =>
            Utilities.RunOnUIThread(() =>
            {
                this.btnReleaseNotes.IsEnabled = (!Model.Instance.IsBusy);
                this.btnHelp.IsEnabled = (!Model.Instance.IsBusy);
                this.btnVideos.IsEnabled = (!Model.Instance.IsBusy);
            });
    }

    public object ThumbnailControl
    {
        get { return this.GetValue(ThumbnailControlProperty); }
        set { this.SetValue(ThumbnailControlProperty, value); }
    }
    public SoftwareProduct Product
    {
        get { return (SoftwareProduct)this.GetValue(ProductProperty); }
        set { this.SetValue(ProductProperty, value); }
    }
    #endregion
    #region Event Handlers

    /// <summary>
    /// Uses the installed version from the last update; the button is collapsed when that URL is
    /// null.
    /// </summary>
    private void btnReleaseNotes_Click(object sender, RoutedEventArgs e)
    {
        Utilities.OpenLink(_application.InstalledVersion.ReleaseNotesUrl);
    }

    private void btnHelp_Click(object sender, RoutedEventArgs e)
    {
        // The help file is resolved against the folder of the installed program's file.
        GeneralInfo.OpenHelp(Path.GetDirectoryName(_application.InstalledVersion.FilePath), Product);
    }

    private void btnVideos_Click(object sender, RoutedEventArgs e)
    {
        GeneralInfo.OpenVideo(Product);
    }

    private void btnStart_Click(object sender, RoutedEventArgs e)
    {
        // Starting the product is left to Model, with true as the second argument.
        Model.Instance.StartProduct(Product, true);
    }
    #endregion Event Handlers
}
