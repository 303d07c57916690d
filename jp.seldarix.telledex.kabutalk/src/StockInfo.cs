/*
 * 銘柄の株価を取得する。Service "yahoo" の株価データとして、設定 StockPageUrl ({0} に銘柄コード) の
 * 詳細ページを読み、銘柄名 (h1)、現在値 (class="stoksPrice" の要素、"28,500" の形) と前日比
 * (class="change" の要素、"+120（+0.45%）" の形) を取り出す。現在値の無いページは "---"、前日比の無い
 * ページは "---（---%）" になる。ページが取れない・読めない時は Code だけの StockInfos を返す。
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using jp.seldarix.telledex.kabutalk.Properties;

namespace jp.seldarix.telledex.kabutalk
{
    /// <summary>
    /// 株価情報の取得
    /// </summary>
    public class StockInfo
    {
        // 株価データの取得元
        public string Service { get; set; }

        /// <summary>
        /// The result always has Code set. The fallbacks for Price and Change apply only after a
        /// successful download, so on any exception Name, Price and Change stay null.
        /// </summary>
        public async Task<StockInfos> getStockInfo(string code)
        {
            var info = new StockInfos { Code = code };
            try
            {
                string html;
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // Example: with the default setting, code 7203 fetches "…/detail/?code=7203".
                    html = await client.DownloadStringTaskAsync(string.Format(Settings.Default.StockPageUrl, code));
                }
                // Name has no fallback and is null when the page has no h1.
                info.Name = find(html, "<h1[^>]*>(.*?)</h1>");
                // The price and change patterns capture text up to the next '<' after the first
                // matching class attribute.
                info.Price = find(html, "class=\"stoksPrice\"[^>]*>(.*?)<") ?? "---";
                info.Change = find(html, "class=\"change\"[^>]*>(.*?)<") ?? "---（---%）";
            }
            catch (Exception e)
            {
                // Exceptions are swallowed, and only those with a Source are logged.
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0} > getStockInfo", e.Source + "\n" + e.ToString());
            }
            return info;
        }

        // 最初に合った部分の文字列 (無ければ null)
        private static string find(string html, string pattern)
        {
            Match match = Regex.Match(html, pattern, RegexOptions.Singleline);
            // Singleline lets the lazy group span line breaks inside h1. Entities are then decoded
            // and spaces trimmed, so "<h1>\n S&amp;P </h1>" gives "S&P".
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : null;
        }
    }

    /// <summary>
    /// 銘柄の株価情報
    /// </summary>
    public class StockInfos
    {
        // 銘柄コード
        public string Code { get; set; }
        // 銘柄名
        public string Name { get; set; }
        // 現在値
        public string Price { get; set; }
        // 前回取得した現在値
        public string PriceOld { get; set; }
        // 前日比
        public string Change { get; set; }
        // 銘柄の設定
        public StockSetting Setting { get; set; }
    }
}
