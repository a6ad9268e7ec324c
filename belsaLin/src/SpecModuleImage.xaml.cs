/*
 * A user control that shows one image and whose enabled state follows IsLicenseValid. A change of
 * IsLicenseValid runs OnIsLicenseValidChanged, which copies the new value into IsEnabled; the
 * default is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for SpecModuleImage.xaml
    /// </summary>
    public partial class SpecModuleImage : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(SpecModuleImage));

        /// <summary>
        /// The callback runs only on a change of value, so the default does not set IsEnabled;
        /// SpecThumbnails sets IsEnabled directly, which leaves IsLicenseValid untouched.
        /// </summary>
        public static readonly DependencyProperty IsLicenseValidProperty = DependencyProperty.Register(
                "IsLicenseValid", typeof(bool), typeof(SpecModuleImage), new PropertyMetadata(true, OnIsLicenseValidChanged));

        public SpecModuleImage()
        {
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool IsLicenseValid
        {
            get { return (bool)GetValue(IsLicenseValidProperty); }
            set { SetValue(IsLicenseValidProperty, value); }
        }

        private static void OnIsLicenseValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpecModuleImage)d).IsEnabled = (bool)e.NewValue;
        }
    }
}
