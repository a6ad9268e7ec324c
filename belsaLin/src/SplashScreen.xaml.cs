/*
 * A splash window that shows the executing assembly's version number in lblVersion when it is
 * built.
 */
using System.Reflection;
using System.Windows;

namespace belsaLin
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
