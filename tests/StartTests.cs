/*
 * Checks that the default reading list and skip list are embedded in the StockInfo assembly under
 * the names the start reads, and that XmlSerializer reads each one as an empty
 * ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using jp.seldarix.telledex.kabutalk;
using jp.seldarix.telledex.Text2Speech;
using Xunit;

namespace KabuTalk.Tests
{
    /// <summary>
    /// 起動: MainWindow.ini_YomiganaYomitobasiList が書き出す既定のリストが、その名前で埋め込まれ、
    /// 読み上げライブラリの読める形であること (MainWindow は WPF なので Mono では動かせない)
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// A wrong resource name gives a null stream, so Deserialize fails instead of returning an
        /// empty list.
        /// </summary>
        private static ObservableCollection<T> Embedded<T>(string name)
        {
            using (Stream stream = typeof(StockInfo).Assembly.GetManifestResourceStream(name))
            {
                return (ObservableCollection<T>)new XmlSerializer(typeof(ObservableCollection<T>)).Deserialize(stream);
            }
        }

        [Fact]
        public void DefaultListsAreEmbeddedUnderTheNamesTheStartReads()
        {
            Assert.Empty(Embedded<Yomigana>("jp.seldarix.telledex.kabutalk.xml.YomiganaList.xml"));
            Assert.Empty(Embedded<Yomitobashi>("jp.seldarix.telledex.kabutalk.xml.YomitobashiList.xml"));
        }
    }
}
