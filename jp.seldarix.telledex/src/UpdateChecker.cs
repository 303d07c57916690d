/*
 * Checks for a newer release in three steps: a HEAD request tests whether the version URL is
 * reachable, the same URL is then read as XML into a VersionInfo, and that result's name and
 * version are compared with the running assembly's. When the names match and the versions differ,
 * a non-modal UpDateWindow opens with the fetched data. In every other case, including any
 * failure, a message box appears only when ShowMsg is true. Calls share no state, and each check
 * fetches the URL afresh.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Controls;



namespace jp.seldarix.telledex
{
    public static class UpdateChecker
    {

        /// <summary>
        /// With ShowMsg false the check stays silent unless an update is found; with true, failures
        /// and the up-to-date case are also reported in a message box.
        /// </summary>
        public static void Execute(string VersionURL,string ProductName, bool ShowMsg = false)
        {
            checkUpdate(VersionURL, ProductName, ShowMsg);
        }

        /// <summary>
        /// get new version info from server and
        /// compare with me
        /// and show MessageBox
        /// </summary>
        private static void checkUpdate(string VersionURL, string ProductName, bool ShowMsg = false)
        {

            // The HEAD probe is sent to VersionURL itself, so a server that is up but rejects that
            // URL is treated the same as having no connection, and the URL is then downloaded a
            // second time below.
            if (IsInternetConnected(VersionURL) == false)
            {//can not connect
                if (ShowMsg == true)
                {
                    MessageBox.Show("最新情報が取得できませんでした", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            VersionInfo GetedVer = getNewVersion(VersionURL);

            if (GetedVer == null)
            {//can not read version info
                if (ShowMsg == true)
                {
                    MessageBox.Show("最新情報が取得できませんでした", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            if (ProductName == GetedVer.Name && getMyVersion() != GetedVer.Version)
            {//not same new version exist
                showUpdateMessage(GetedVer);
            }
            else
            {//same latest version
                if (ShowMsg == false) return;
                MessageBox.Show("現在ご利用のバージョンが最新バージョンです。", "\u901A\u77E5", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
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
        /// get my app product name
        /// </summary>
        /// <returns></returns>
        private static string getMyProductName()
        {
            var proper = (AssemblyProductAttribute)
                Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                typeof(AssemblyProductAttribute));
            return proper.Product;
        }

        /// <summary>
        /// get last version number from VersionURL
        /// </summary>
        /// <returns></returns>
        private static VersionInfo getNewVersion(string VersionURL)
        {
            var vi = new VersionInfo();
            try
            {
                // XmlReader.Create downloads the document from the URL. Elements are matched by
                // local name at any depth, a repeated element overwrites the earlier value, and a
                // missing element leaves its property null.
                using (XmlReader reader = XmlReader.Create(VersionURL))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "name":
                                    vi.Name = reader.ReadString();
                                    break;
                                case "version":
                                    vi.Version = reader.ReadString();
                                    break;
                                case "url":
                                    vi.Url = reader.ReadString();
                                    break;
                                case "info":
                                    vi.Info = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                    Console.WriteLine("Exception source: {0} > getNewVersion", ex.Source + "\n" + ex.ToString());
                }
                // Any download or parse failure yields null, which checkUpdate reports as
                // unreadable version info.
                return null;
            }
            return vi;
        }

        /// <summary>
        /// show updata message
        /// </summary>
        private static void showUpdateMessage(VersionInfo vi)
        {
            var winUpDate = new UpDateWindow(vi);
            // Show is non-modal, so checkUpdate returns while the window stays open.
            winUpDate.Show();
        }

        /// <summary>
        /// check internet connection
        /// we can use check my site or google.com...
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool IsInternetConnected(string host = "http://www.google.com")
        {
            HttpWebRequest req = null;
            HttpWebResponse rsp = null;
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    //don't use Ping
                    req = (HttpWebRequest)WebRequest.Create(host);
                    req.Method = "HEAD";
                    // GetResponse throws WebException for error status codes, so only a successful
                    // answer reaches return true; the catch turns every exception into false.
                    rsp = (HttpWebResponse)req.GetResponse();
                    Console.WriteLine(rsp.StatusCode);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Closing the response in finally releases the connection on every path, including
                // the successful return.
                if (rsp != null)
                    rsp.Close();
            }
        }

    }

    /// <summary>
    /// get xml parse to this class
    /// </summary>
    public class VersionInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string Info { get; set; }
    }

}
