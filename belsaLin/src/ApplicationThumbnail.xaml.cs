/*
 * A user control whose only added state is an ImageSource dependency property, which markup can
 * set or bind to supply the picture it displays.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace belsaLin;

/// <summary>
/// Interaction logic for ApplicationThumbnail.xaml
/// </summary>
public partial class ApplicationThumbnail : UserControl
{
    /// <summary>
    /// Registered without metadata, so the default value is null.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ApplicationThumbnail));

    #region Construction and Destruction

    public ApplicationThumbnail()
    {
        InitializeComponent();
    }
    #endregion
    #region Properties and Member Variables
    public ImageSource ImageSource
    {
        get { return (ImageSource)this.GetValue(ImageSourceProperty); }
        set { this.SetValue(ImageSourceProperty, value); }
    }
    #endregion
}
