/*
 * Shows up to twelve module figures for the product in Product: those the product offers are made
 * visible, and those covered by the best valid license are enabled. On each application-version
 * update it checks licenses in the order calsariaSPEC3, calsariaPROFESSIONAL3, calsariaELEMENTS3
 * and applies only the first valid one. _images turns a figure index into its control, and
 * _imageSet lists the figure indices per product.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Calsaria.WyBus;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for SpecThumbnails.xaml
    /// </summary>
    public partial class SpecThumbnails
    {
        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.Register("Product", typeof(SoftwareProduct), typeof(SpecThumbnails), new PropertyMetadata(default(SoftwareProduct)));

        public SpecThumbnails()
        {
            InitializeComponent();

            // The order of this list defines the indices used in _imageSet, so fig7 is index 7.
            _images = new List<SpecModuleImage> { fig0, fig1, fig2, fig3, fig4, fig5, fig6, fig7, fig8, fig9, fig10, fig11 };
            _imageSet = new Dictionary<SoftwareProduct, List<int>>
            {
                    {SoftwareProduct.calsariaELEMENTS3, new List<int> { 0, 3 }},
                    {SoftwareProduct.calsariaPROFESSIONAL3, new List<int> { 0, 1, 2, 3, 7 }},
                    {SoftwareProduct.calsariaSPEC3, new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }},
            };

            Model.OnApplicationVersionUpdated += (sender, e) =>
            {
#pragma warning disable VSTHRD001
                Utilities.RunOnUIThread(() =>
                {
                    // Products without an entry, belsaLin among them, show no figures.
                    if (_imageSet.ContainsKey(Product))
                    {
                        // Example: a calsariaPROFESSIONAL3 control with only a valid
                        // calsariaELEMENTS3 license shows figures 0, 1, 2, 3 and 7 and enables
                        // only 0 and 3. With no valid license the figures keep their previous
                        // state.
                        if (enableProductFigure(SoftwareProduct.calsariaSPEC3) == false)
                        {
                            if (enableProductFigure(SoftwareProduct.calsariaPROFESSIONAL3) == false)
                            {
                                enableProductFigure(SoftwareProduct.calsariaELEMENTS3);
                            }
                        }
                    }
                });
#pragma warning restore VSTHRD001
            };
        }

        private List<SpecModuleImage> _images;
        private Dictionary<SoftwareProduct, List<int>> _imageSet;


        private bool enableProductFigure(SoftwareProduct licenseProduct)
        {
            ComponentInfo info = Model.Instance.ApplicationVersions.GetValueOrDefault(licenseProduct);

            if (info != null && info.LicenseState == WyBusLicenseState.Valid)
            {
                // Visibility comes from the control's own product and enabling from the licensed
                // product, so a calsariaSPEC3 license on a calsariaELEMENTS3 control enables all
                // twelve figures but shows only 0 and 3.
                enableFigure(_imageSet[Product], _imageSet[licenseProduct]);
                return true;
            }

            return false;
        }

        private void enableFigure(List<int> available, List<int> licensed)
        {
            for (int i = 0; i < _images.Count; i++)
            {
                // Each figure gets both its visibility and its enabled state, so figures from an
                // earlier call are reset.
                _images[i].Visibility = available.Contains(i) ? Visibility.Visible : Visibility.Collapsed;
                _images[i].IsEnabled = licensed.Contains(i);
            }
        }

        public SoftwareProduct Product
        {
            get { return (SoftwareProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }
    }
}
