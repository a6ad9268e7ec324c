/*
 * A tab header control with a colored square and a title label. Selected picks the square's color
 * from the static color list. When TabView receives an ApplicationTab, the control hands its own
 * Product to that tab and shows that product's name, taken from the model's application versions,
 * as the title.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dalneRel;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for TabContent.xaml
    /// </summary>
    public partial class TabContent : UserControl
    {
        public TabContent()
        {
            InitializeComponent();
            // The title stays blank until the TabView callback fills it. Any TabView that is not
            // an ApplicationTab leaves it blank.
            lblTabTitle.Content = "";
        }

        //###################################################
        // dependency property for Selected 
        //###################################################

        // color for the tab's little square
        static List<string> _indexColors = new List<string>()
            { "#FF007CAF", // calsariaSDK
                "#FFA30000", // wylercoservice
                "#FFA30000", // wylercoactive
                "#FFA30000", // wyleralarm
                "#FF007CAF", // wyleRD4
                "#FF007CAF", // wyleLED
                "#FF007CAF", // wyleReB
                "#FFF78E32", // ReliOS
                "#FFC1D37F"  // FirmwareUpdate       
            };

        /// <summary>
        /// dependency property Selected
        /// </summary>
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register(nameof(Selected), typeof(int), typeof(TabContent),
                new FrameworkPropertyMetadata(0, OnSelectedChanged));

        /// <summary>
        /// Selected is an index into the nine-entry color list, so valid values are 0 to 8. The
        /// default 0 raises no OnSelectedChanged, so the square keeps its XAML fill until Selected
        /// is set to a different value.
        /// </summary>
        public int Selected
        {
            get { return (int)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// change color of little square
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so the control whose value
            // changed is recovered from d.
            TabContent component = d as TabContent;
            if (component != null)
            {
                // BrushConverter turns the stored #AARRGGBB string into a brush. For example,
                // Selected 7 takes the eighth entry, #FFF78E32.
                BrushConverter converter = new BrushConverter();
                component.rctTabColor.Fill = (Brush)converter.ConvertFromString(_indexColors[component.Selected]);
            }
        }

        //###################################################
        // dependency property for Product
        //###################################################

        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.Register(nameof(Product), typeof(SoftwareProduct), typeof(TabContent),
                new PropertyMetadata(default(SoftwareProduct)));

        /// <summary>
        /// Product is the product the tab stands for, and the TabView callback reads it. Its
        /// metadata has no change callback, so changing Product afterwards updates neither the
        /// ApplicationTab nor the title.
        /// </summary>
        public SoftwareProduct Product
        {
            get { return (SoftwareProduct)GetValue(ProductProperty); }
            set { SetValue(ProductProperty, value); }
        }

        //###################################################
        // dependency property for Tab View
        //###################################################

        public static readonly DependencyProperty TabViewProperty =
            DependencyProperty.Register(nameof(TabView), typeof(object), typeof(TabContent), 
                new PropertyMetadata(new PropertyChangedCallback((d, e)=>
                    {
                        TabContent component = d as TabContent;
                        if (component != null)
                        {
                            ApplicationTab tab = component.TabView as ApplicationTab;
                            if (tab != null)
                            {
                                // This callback reads Product, so Product has to be set before
                                // TabView; if TabView is set first, the tab gets the default
                                // product.
                                tab.Product = component.Product;
                                // The entry for the control's Product in the model's
                                // ApplicationVersions supplies the Name shown as the tab title.
                                var product = Model.Instance.ApplicationVersions[component.Product];
                                component.lblTabTitle.Content = product.Name;
                            }
                            
                        }
                    })));

        /// <summary>
        /// TabView is typed as object so any view can be placed here, but only an ApplicationTab
        /// triggers the product hand-off and title update.
        /// </summary>
        public object TabView
        {
            get { return GetValue(TabViewProperty); }
            set { SetValue(TabViewProperty, value); }
        }
    }
}
