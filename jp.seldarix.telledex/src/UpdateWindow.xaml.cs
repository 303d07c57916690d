/*
 * Displays a fetched VersionInfo next to the running assembly's version, together with its release
 * notes, and opens the release's address in a browser when the button is clicked. The VersionInfo
 * passed to the constructor is kept for the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Reflection;
using System.Diagnostics;


namespace jp.seldarix.telledex
{
    /// <summary>
    /// UpDateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpDateWindow : Window
    {

        VersionInfo vi;

        public UpDateWindow(VersionInfo vi)
        {
            InitializeComponent();
            this.vi = vi;
            // setInfos must come after InitializeComponent, because the named controls are created
            // there.
            setInfos();
        }

        private void setInfos()
        {
            newVersion.Content = vi.Version;
            nowVersion.Content = getMyVersion();
            info.Text = vi.Info;
        }

        /// <summary>
        /// get my app version
        /// </summary>
        /// <returns></returns>
        private static string getMyVersion()
        {
            var ass = Assembly.GetExecutingAssembly();
            var version = ass.GetName().Version;
            return version.ToString();
        }

        /// <summary>
        /// goto this app site
        /// </summary>
        private void go2site_Click(object sender, RoutedEventArgs e)
        {
            Uri siteUri;
            // Only an absolute http or https address is opened; a null, relative or other-scheme
            // Url makes the button do nothing.
            if (!Uri.TryCreate(vi.Url, UriKind.Absolute, out siteUri)
                || (siteUri.Scheme != Uri.UriSchemeHttp && siteUri.Scheme != Uri.UriSchemeHttps))
                return;
            // Process.Start with a URL hands it to the shell, which opens the default browser.
            Process.Start(siteUri.AbsoluteUri);
        }



    }
}
