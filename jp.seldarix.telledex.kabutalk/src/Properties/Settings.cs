/*
 * ユーザー設定 (Settings.Default)。値はユーザーごとの user.config に保存され、無い時は既定値になる。
 */
using System;
using System.Configuration;

namespace jp.seldarix.telledex.kabutalk.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The instance is created once when the type is first used and wrapped by Synchronized, so
        /// every caller of Default shares one thread-safe instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // 更新間隔 (分)
        [UserScopedSetting()]
        [DefaultSettingValue("5")]
        public int RefreshTime
        {
            // Each getter casts the stored value. Until a saved value exists, the value is the
            // DefaultSettingValue converted to the property type, here the integer 5. Setters
            // change only the in-memory value until Save is called.
            get { return ((int)(this["RefreshTime"])); }
            set { this["RefreshTime"] = value; }
        }

        // 自動更新の開始時刻
        [UserScopedSetting()]
        [DefaultSettingValue("09:00:00")]
        public TimeSpan RefreshStartTime
        {
            // "09:00:00" converts to a TimeSpan of 9 hours, and the end time below converts the
            // same way.
            get { return ((TimeSpan)(this["RefreshStartTime"])); }
            set { this["RefreshStartTime"] = value; }
        }

        // 自動更新の終了時刻
        [UserScopedSetting()]
        [DefaultSettingValue("15:30:00")]
        public TimeSpan RefreshEndTime
        {
            get { return ((TimeSpan)(this["RefreshEndTime"])); }
            set { this["RefreshEndTime"] = value; }
        }

        // 音量 (0～100)
        [UserScopedSetting()]
        [DefaultSettingValue("100")]
        public double Volume
        {
            // Stored as a double. The 0 to 100 range is not enforced here.
            get { return ((double)(this["Volume"])); }
            set { this["Volume"] = value; }
        }

        // 話す速さ (1 が標準)
        [UserScopedSetting()]
        [DefaultSettingValue("1")]
        public double Speed
        {
            // The default "1" converts to 1.0, and nothing here limits the value.
            get { return ((double)(this["Speed"])); }
            set { this["Speed"] = value; }
        }

        // 読み上げの繰り返し回数
        [UserScopedSetting()]
        [DefaultSettingValue("1")]
        public int Repeat
        {
            // An int with default 1. Nothing here rejects 0 or negative values.
            get { return ((int)(this["Repeat"])); }
            set { this["Repeat"] = value; }
        }

        // 前回と同じ株価は読み上げない
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool SkipSameValue
        {
            // Boolean defaults are the strings "True" and "False", converted when first read.
            get { return ((bool)(this["SkipSameValue"])); }
            set { this["SkipSameValue"] = value; }
        }

        // 上がった・下がったの効果音
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool EffectSound
        {
            get { return ((bool)(this["EffectSound"])); }
            set { this["EffectSound"] = value; }
        }

        // 前日比を表示し読み上げる
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool StockComparison
        {
            get { return ((bool)(this["StockComparison"])); }
            set { this["StockComparison"] = value; }
        }

        // 文字の影
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool FontShadow
        {
            get { return ((bool)(this["FontShadow"])); }
            set { this["FontShadow"] = value; }
        }

        // 常に最前面
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool Topmost
        {
            get { return ((bool)(this["Topmost"])); }
            set { this["Topmost"] = value; }
        }

        // 背景色
        [UserScopedSetting()]
        [DefaultSettingValue("#000000")]
        public string BackgroundColor
        {
            // Colors are kept as strings such as "#000000", not as Color values. Parsing them is
            // left to whoever reads the setting.
            get { return ((string)(this["BackgroundColor"])); }
            set { this["BackgroundColor"] = value; }
        }

        // 背景の不透明度
        [UserScopedSetting()]
        [DefaultSettingValue("0.5")]
        public double BackgroundOpacity
        {
            get { return ((double)(this["BackgroundOpacity"])); }
            set { this["BackgroundOpacity"] = value; }
        }

        // 文字色
        [UserScopedSetting()]
        [DefaultSettingValue("#FFFFFF")]
        public string FontColor
        {
            get { return ((string)(this["FontColor"])); }
            set { this["FontColor"] = value; }
        }

        // 文字の大きさ
        [UserScopedSetting()]
        [DefaultSettingValue("12")]
        public string FontSize
        {
            // FontSize is a string, "12", unlike the numeric settings.
            get { return ((string)(this["FontSize"])); }
            set { this["FontSize"] = value; }
        }

        // ウィンドウの位置と幅
        [UserScopedSetting()]
        [DefaultSettingValue("100")]
        public double Window_Left
        {
            // Left and Top default to 100 and Width to 200. No height is stored.
            get { return ((double)(this["Window_Left"])); }
            set { this["Window_Left"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("100")]
        public double Window_Top
        {
            get { return ((double)(this["Window_Top"])); }
            set { this["Window_Top"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("200")]
        public double Window_Width
        {
            get { return ((double)(this["Window_Width"])); }
            set { this["Window_Width"] = value; }
        }

        // 株価詳細ページ ({0} に銘柄コード)
        [UserScopedSetting()]
        [DefaultSettingValue("http://stocks.finance.yahoo.co.jp/stocks/detail/?code={0}")]
        public string StockPageUrl
        {
            // string.Format fills {0} with the stock code: with the default, code 7203 gives a URL
            // ending in "?code=7203". A stray brace or an index other than 0 makes string.Format
            // throw FormatException. The tests overwrite this value on the shared Default
            // instance.
            get { return ((string)(this["StockPageUrl"])); }
            set { this["StockPageUrl"] = value; }
        }
    }
}
