/*
 * A window exposing two source strings, one for landscape and one for portrait; once loaded it
 * makes itself its own DataContext, so bindings in its markup resolve against these properties.
 */
using System.Windows;
using System.Windows.Controls;
using SYMETROCustomControls;

namespace ZenneNix
{
    /// <summary>
    /// Interaction logic for ViewYAMLCodeWindow.xaml
    /// </summary>
    public partial class ViewYAMLCodeWindow : System.Windows.Window
    {
        public string LandscapeSource { get; set; }

        public string PortraitSource { get; set; }

        public ViewYAMLCodeWindow()
        {
            InitializeComponent();

            Loaded += ViewYAMLCodeWindow_Loaded;
        }

        void ViewYAMLCodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }
    }
}
