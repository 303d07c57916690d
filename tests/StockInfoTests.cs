/*
 * Runs StockInfo.getStockInfo against detail pages served by StubServer. It checks the parsed
 * name, price and change, the fallbacks for a page without a quote, and the Code-only result when
 * no page exists.
 */
using System.Threading.Tasks;
using jp.seldarix.telledex.kabutalk;
using jp.seldarix.telledex.kabutalk.Properties;
using Xunit;

namespace KabuTalk.Tests
{
    /// <summary>
    /// 株価の取得を、MainWindow と同じく Service "yahoo" の StockInfo でスタンドインの詳細ページから行う
    /// </summary>
    public class StockInfoTests : IClassFixture<StubServer>
    {
        private readonly StockInfo stockinfo = new StockInfo { Service = "yahoo" };

        /// <summary>
        /// Each test instance points the shared StockPageUrl at the stub server, so code 7203 is
        /// read from stocks/detail/7203.html.
        /// </summary>
        public StockInfoTests(StubServer server)
        {
            Settings.Default.StockPageUrl = server.Url + "stocks/detail/{0}.html";
        }

        [Fact]
        public async Task ReadsNamePriceAndChangeOfTwoStocks()
        {
            StockInfos nikkei = await stockinfo.getStockInfo("998407");
            Assert.Equal("998407", nikkei.Code);
            Assert.Equal("日経平均株価", nikkei.Name);
            Assert.Equal("28,500.12", nikkei.Price);
            Assert.Equal("+120.50（+0.42%）", nikkei.Change);

            StockInfos toyota = await stockinfo.getStockInfo("7203");
            Assert.Equal("トヨタ自動車(株)", toyota.Name);
            Assert.Equal("2,812", toyota.Price);
            Assert.Equal("-15（-0.53%）", toyota.Change);
        }

        [Fact]
        public async Task APageWithoutQuoteOrNoPageAtAll()
        {
            // This page exists but has no stoksPrice or change element.
            StockInfos noquote = await stockinfo.getStockInfo("9984");
            Assert.Equal("---", noquote.Price);
            Assert.Equal("---（---%）", noquote.Change);

            // There is no page for 0000, so the download fails and only Code is set.
            StockInfos nopage = await stockinfo.getStockInfo("0000");
            Assert.Equal("0000", nopage.Code);
            Assert.Null(nopage.Name);
            Assert.Null(nopage.Price);
        }
    }
}
