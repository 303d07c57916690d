namespace jp.seldarix.telledex.kabutalk
{
    /// <summary>
    /// 銘柄の設定 (ユーザーデータフォルダの StockSettings.xml に ArrayOfStockSetting として並ぶ)
    /// </summary>
    public class StockSetting
    {
        // 表示する
        public bool Active { get; set; }
        // 銘柄コード
        public string Code { get; set; }
        // 銘柄名
        public string Name { get; set; }
        // 読み上げる
        public bool Speach { get; set; }
        // 読み上げの声 (Text2Speech.GetVoiceList のキー)
        public string Voice { get; set; }
    }
}
