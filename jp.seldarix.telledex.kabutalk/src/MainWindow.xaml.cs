/*
 * Runs a small desktop stock ticker that fetches quotes for the configured stock codes, shows them
 * in a text block, and reads them aloud one after another through the Text2Speech wrapper. The
 * constructor loads display settings, stock settings and the speech engine, builds a tray icon,
 * restores the window position and starts the first fetch. A DispatcherTimer then calls refresh
 * every RefreshTime minutes, which stops speech and refetches only inside a configured time
 * window. DispStockInfos fills infoslist and starts speech. TalkStackInfos walks infoslist with
 * the shared cursor listNum, advancing either directly for skipped items or from the engine's
 * end-of-playback status event, while the IsStopTalk flag and the shared tts field let fetching,
 * refresh and the settings dialog halt a reading in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using jp.seldarix.telledex.kabutalk.Properties;
using jp.seldarix.telledex.Text2Speech;

namespace jp.seldarix.telledex.kabutalk
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SetWindowPos flag bits, combined with | in SendToBack, that keep the current size and
        /// position and leave the window inactive.
        /// </summary>
        const UInt32 SWP_NOSIZE = 0x0001;
        const UInt32 SWP_NOMOVE = 0x0002;
        const UInt32 SWP_NOACTIVATE = 0x0010;
        const UInt32 SWP_NOZORDER = 0x0004;

        /// <summary>
        /// Window message identifiers; WndProc handles only WM_SETFOCUS.
        /// </summary>
        const int WM_ACTIVATEAPP = 0x001C;
        const int WM_ACTIVATE = 0x0006;
        const int WM_SETFOCUS = 0x0007;
        const int WM_WINDOWPOSCHANGING = 0x0046;

        /// <summary>
        /// The Win32 special handle value 1 (HWND_BOTTOM) tells SetWindowPos to put the window at
        /// the bottom of the z-order.
        /// </summary>
        readonly static IntPtr HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Current speech engine; iniText2Speech replaces it with a new instance, and every stop
        /// path sets it to null after stopping it, so those paths check for null first.
        /// </summary>
        private Text2Speech.Text2Speech tts = null;
        private string voiceKey;
        /// <summary>
        /// Filled once in ini_kabutalk and stays null if GetVoiceList throws; TalkStackInfos looks
        /// up each stock's Voice key here.
        /// </summary>
        private Dictionary<string, Voice> voices;        //利用可能な音声ライブラリのリスト
        private System.Windows.Threading.DispatcherTimer refreshTimer;
        /// <summary>
        /// Checked only at the top of TalkStackInfos, so setting it ends the chain at the next item
        /// rather than mid-sentence; StartTalkStackInfos clears it.
        /// </summary>
        private bool IsStopTalk = false;        //播放の途中終了
        private bool IsChkUpdate = false;       //アップデートの確認
        private ObservableCollection<StockSetting> stockSettings = new ObservableCollection<StockSetting>();
        /// <summary>
        /// Result of the most recent fetch; getStockInfo reads it as the previous list to fill
        /// PriceOld before DispStockInfos replaces it.
        /// </summary>
        private List<StockInfos> infoslist;     //銘柄情報リスト
        /// <summary>
        /// Index of the next entry in infoslist to read; TalkStackInfos advances it for skipped
        /// items, and Text2SpeechStateChange advances it when playback ends.
        /// </summary>
        private int listNum;    //銘柄番号
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        #region---ini&Workerメソッド---
        //---初期処理---
        private void ini_kabutalk()
        {
            // Stock settings are loaded first so the constructor's first DispStockInfos call sees
            // them; the dictionary files are then copied out if missing.
            LoadStockSettings();
            ini_YomiganaYomitobasiList();

            // An engine must exist before GetVoiceList can be called on it.
            iniText2Speech();

            //読み上げボイス一覧を取得
            try
            {
                voices = tts.GetVoiceList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                //読み上げライブラリがインストールされてない可能性あり
            }

            //自動更新用
            refreshTimer = new System.Windows.Threading.DispatcherTimer();
            // RefreshTime is in minutes; for example 5 gives 5 * 60 * 1000 = 300000 ms between
            // ticks.
            refreshTimer.Interval = TimeSpan.FromMilliseconds(Settings.Default.RefreshTime * 60 * 1000);
            refreshTimer.Tick += new EventHandler(RefreshTimer);
            refreshTimer.Start();
        }

        //Text2Speech読み上げ用の初期値設定
        private void iniText2Speech()
        {
            //特殊ボイス用
            if (tts != null)
            {
                // An existing engine is stopped before it is dropped; each new engine is
                // subscribed to status events, which drive the reading loop.
                tts.StopSpeech();
                tts = null;
            }
            tts = new Text2Speech.Text2Speech();
            tts.Text2SpeechStatus += Text2SpeechStateChange;
            // Chooses the SAPI voice key when chkSapiVoice accepts it, otherwise the OpenJTalk
            // key; the second check, with the bare voice name, can switch the choice back to
            // OpenJTalk.
            if (tts.chkSapiVoice("sapi_Microsoft Haruka Desktop"))
            {
                voiceKey = "sapi_Microsoft Haruka Desktop";
            }
            else
            {
                voiceKey = "openjtalk_mei_normal";
            }

            if (voiceKey == "sapi_Microsoft Haruka Desktop")
            {
                if (!tts.chkSapiVoice("Microsoft Haruka Desktop"))
                {
                    voiceKey = "openjtalk_mei_normal";
                }
            }
            // Volume, repeat and speed are applied from user settings on every new engine; speed
            // is rounded to one decimal with midpoints away from zero, so 1.25 becomes 1.3.
            tts.Volume = (int)Settings.Default.Volume;
            tts.Repeat = Settings.Default.Repeat;
            tts.Speed = Math.Round(Settings.Default.Speed, 1, MidpointRounding.AwayFromZero);  //1.4の場合1.3になっていたを修正
        }

        //よみがな辞書とよみとばし辞書が無い場合、ローカルファイルを作成する
        private void ini_YomiganaYomitobasiList()
        {
            //YomiganaList.xmlファイルが無い場合生成する
            string yomiganaFilePath = "\\YomiganaList.xml";
            // Both paths start with a backslash because they are appended directly to
            // LocalUserAppDataPath.
            string yomitobasiFilePath = "\\YomitobashiList.xml";

            var assm = Assembly.GetExecutingAssembly();

            // The embedded resource is copied only when the local file is missing, so an edited
            // list is never overwritten; the copy is written as UTF-8 without a byte order mark.
            if (!File.Exists(System.Windows.Forms.Application.LocalUserAppDataPath + yomiganaFilePath))
            {
                using (Stream stream = assm.GetManifestResourceStream("jp.seldarix.telledex.kabutalk.xml.YomiganaList.xml"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    StreamWriter sw = new StreamWriter(System.Windows.Forms.Application.LocalUserAppDataPath + yomiganaFilePath, false, new UTF8Encoding(false));
                    sw.Write(reader.ReadToEnd());
                    sw.Close();
                }
            }
            if (!File.Exists(System.Windows.Forms.Application.LocalUserAppDataPath + yomitobasiFilePath))
            {

                using (Stream stream = assm.GetManifestResourceStream("jp.seldarix.telledex.kabutalk.xml.YomitobashiList.xml"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    StreamWriter sw = new StreamWriter(System.Windows.Forms.Application.LocalUserAppDataPath + yomitobasiFilePath, false, new UTF8Encoding(false));
                    sw.Write(reader.ReadToEnd());
                    sw.Close();
                }
            }
        }

        //設定されている株価情報を非同期取得し、変換ビジネスを行った上に、銘柄情報リストに記録する
        private async Task<List<StockInfos>> getStockInfo()
        {
            // Stocks are fetched one at a time in settings order, each awaited before the next, so
            // the result keeps that order.
            List<StockInfos> stockinfoslist = new List<StockInfos>();
            // Captures the list from the last fetch before DispStockInfos replaces it, so PriceOld
            // can hold each stock's previous price.
            List<StockInfos> previousinfoslist = infoslist;
            StockInfo stockinfo = new StockInfo();
            stockinfo.Service = "yahoo";    //yahoo株価データ取得
            if (stockSettings.Count > 0)
            {
                foreach (StockSetting ss in stockSettings)
                {
                    StockInfos info = await stockinfo.getStockInfo(ss.Code);
                    info.Setting = ss;
                    // PriceOld stays null for a code that was not in the previous list, including
                    // on the first fetch; later code treats null as no comparison.
                    if (previousinfoslist != null)
                    {
                        foreach (StockInfos pinfo in previousinfoslist)
                        {
                            // The first previous entry with the same code wins.
                            if (info.Code == pinfo.Code)
                            {
                                info.PriceOld = pinfo.Price;
                                break;
                            }
                        }
                    }
                    stockinfoslist.Add(info);
                }

            }
            else
            {
                //ダミー情報
                StockSetting ss = new StockSetting { Active = true, Code = "998407", Name = "日経平均株価", Speach = true, Voice = "sapi_Microsoft Haruka Desktop" };
                // With no configured stocks, a single built-in entry with a fixed code, name and
                // SAPI voice key is fetched so the display is not empty.
                StockInfos info = await stockinfo.getStockInfo(ss.Code);
                info.Setting = ss;
                stockinfoslist.Add(info);
            }

            return stockinfoslist;
        }

        //銘柄スタック開始
        private void StartTalkStackInfos()
        {
            //読み上げを許可する
            IsStopTalk = false;

            // Resets the cursor so reading always restarts from the first stock.
            listNum = 0;
            TalkStackInfos();
        }

        //銘柄スタック情報を再生させる(再帰的に呼び出して、リストカウントで終了)
        private async void TalkStackInfos()
        {
            if (IsStopTalk) { return; }   //処理を止めて帰る
            // When the cursor passes the end of the list the method just returns; nothing more is
            // read until StartTalkStackInfos runs again.
            if (infoslist.Count > listNum)
            {
                //求めたリスト数を超えない場合
                var stockInfo = infoslist[listNum];
                // Stocks that are inactive or muted, or whose fetch left the name or price empty,
                // are skipped.
                if (stockInfo.Setting.Active && stockInfo.Setting.Speach && !string.IsNullOrEmpty(stockInfo.Name) && !string.IsNullOrEmpty(stockInfo.Price))
                {
                    //「現在値」が同じ値で発表しない
                    if (Settings.Default.SkipSameValue && stockInfo.PriceOld != null && stockInfo.Price == stockInfo.PriceOld)
                    {
                        //同じ値の場合は発表しない
                        listNum++;
                        // Skipped items call this method again directly, so a run of skipped
                        // stocks nests calls until one reaches an await or the list ends.
                        TalkStackInfos();
                        return;
                    }

                    string priceStr = stockInfo.Price.Replace(",", "");
                    // "---" marks a price that could not be fetched.
                    if (priceStr == "---")
                    {
                        //銘柄情報を取得出来ない場合は、次のアイテムに進む
                        listNum++;
                        TalkStackInfos();
                        return;
                    }
                    // For a name X and price "1,234" the text becomes X。1234円。 because the
                    // thousands separators were removed above.
                    string talkText = stockInfo.Name + "。" + priceStr + "円。";

                    // Change is split at the full-width opening parenthesis: for "+12（+1.0%）" part
                    // 0 is "+12" and part 1 is "+1.0%）", which the comparison branch below speaks
                    // as 前日比。+12円（+1.0%）.
                    try
                    {
                        //前場前場高値、前場安値等の時間情報が情報が含まれている為、削除する
                        //株価指標で取得した「前場高値」とかは切り捨てる
                        var strChange = stockInfo.Change.Split('（');

                        //前日比の方向音
                        if (Settings.Default.EffectSound && stockInfo.PriceOld != null)
                        {
                            //XMLで取得した値を数値に変換して比較する
                            if (double.Parse(priceStr) > double.Parse(stockInfo.PriceOld.Replace(",", "")))
                            {
                                // The effect is awaited, so speech starts only after PlayEffects
                                // has slept about 500 ms and started the sound; equal prices play
                                // nothing.
                                await PlayEffectAsync("up");
                            }
                            else if (double.Parse(priceStr) < double.Parse(stockInfo.PriceOld.Replace(",", "")))
                            {
                                await PlayEffectAsync("down");
                            }
                        }

                        //設定された読み上げエンジン設定
                        iniText2Speech();
                        // A fresh engine is created for every stock, which also stops the previous
                        // one; Repeat is set again after construction.
                        tts.Repeat = Settings.Default.Repeat;

                        //特殊ボイスの場合は、１秒遅延時間をつくる
                        if (stockInfo.Setting.Voice == "sapi_Microsoft Haruka Desktop")
                        {
                            // A one-second pause is added for this voice key only.
                            await Task.Delay(1000);
                        }

                        // After a successful SpeechAsync this method does not advance listNum
                        // itself; Text2SpeechStateChange starts the next stock when the engine
                        // reports the end of playback.
                        if (Settings.Default.StockComparison)
                        {
                            //株価比較発表を含んでいる場合
                            if (strChange[0] == "---")
                            {
                                //株価情報が取得出来ない場合（夜/休日）
                                await tts.SpeechAsync(talkText + "前日比。かわらず", voices[stockInfo.Setting.Voice]);
                            }
                            else
                            {
                                //車名＋株価情報＋前日比＋（比較情報
                                await tts.SpeechAsync(talkText + "前日比。" + strChange[0] + "円（" + strChange[1], voices[stockInfo.Setting.Voice]);
                            }
                        }
                        else
                        {
                            //車名＋株価情報
                            await tts.SpeechAsync(talkText, voices[stockInfo.Setting.Voice]);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in the try block, such as a price that will not parse, a
                        // missing voice key, a null voice list or a Change with no second part,
                        // moves on to the next stock from here.
                        if (e.Source != null)
                            Console.WriteLine("Exception source: {0} > TalkStackInfos", e.Source + "\n" + e.ToString());
                        //エラーの場合は、次へ
                        listNum++;
                        TalkStackInfos();
                    }
                }
                else
                {
                    //設定で読み上げ対象外の場合は、次へ
                    listNum++;
                    TalkStackInfos();
                }
            }
            else
            {
                //最後までスタックを読み終えた場合は、何もせず帰る
                return;
            }
        }

        //再生サウンドパス
        public Task PlayEffectAsync(string sw)
        {
            //呼出しスレッド以外は、オーディオ設定された出力先へ再生できないので長時間ブロックされるのを防ぐためにタスクを実行
            return Task.Run(() => PlayEffects(sw));
        }

        //場面に応じて再生するオーディオを決める
        public void PlayEffects(string sw)
        {
            // Sounds are read from Assets\sound under the startup folder; any value other than
            // "up" or "down" plays nothing.
            System.Media.SoundPlayer p = null;

            String path = System.Windows.Forms.Application.StartupPath + "\\Assets\\sound\\";

            switch (sw)
            {
                case "up":
                    p = new System.Media.SoundPlayer(path + "powerup.wav");
                    // The half-second sleep runs on the pool thread started by PlayEffectAsync,
                    // which delays both the sound and the awaiting caller; SoundPlayer.Play then
                    // returns without waiting for the sound to finish.
                    System.Threading.Thread.Sleep(500);
                    p.Play();
                    break;
                case "down":
                    p = new System.Media.SoundPlayer(path + "powerdown.wav");
                    System.Threading.Thread.Sleep(500);
                    p.Play();
                    break;
            }
        }

        /// <summary>
        /// Stops the timer, the reading loop and the engine first, then refetches only inside the
        /// time window; with a 09:00 start and a 15:00 end, a tick at 10:30 reloads settings and
        /// quotes, while a tick at 16:00 leaves the display as it is and speech stays stopped.
        /// </summary>
        public void refresh()
        {
            refreshTimer.Stop();
            IsStopTalk = true;

            if (tts != null)
            {
                tts.StopSpeech();
                tts.TextPlayerClose();
                tts = null;
            }

            DateTime datetime = DateTime.Now;
            // TimeSpan.Compare returns 1 only when its first argument is later, so both bounds are
            // exclusive.
            if (TimeSpan.Compare(datetime.TimeOfDay, Settings.Default.RefreshStartTime) == 1)
            {
                //開始時刻の場合は、

                if (TimeSpan.Compare(Settings.Default.RefreshEndTime, DateTime.Now.TimeOfDay) == 1)
                {
                    //終了時間の場合
                    LoadStockSettings();
                    DispStockInfos();
                }
            }

            // The interval is read again so a changed RefreshTime takes effect from the next tick.
            refreshTimer.Interval = TimeSpan.FromMilliseconds(Settings.Default.RefreshTime * 60 * 1000);
            refreshTimer.Start();
        }

        //株価情報設定情報を取得する
        private void LoadStockSettings()
        {
            //設定ファイルStockSettings.xml読み込み
            //保存用の設定ファイルパスを返します→C:\Users\user_name\AppData\Roaming\KabuTalk\KabuTalk\StockSettings.xml
            String settingPath = System.Windows.Forms.Application.LocalUserAppDataPath + "\\StockSettings.xml";
            //XML対象ファイルがあるか
            try
            {
                // If the file is missing or cannot be read, stockSettings keeps its current
                // contents; on first start that is the empty collection, which sends getStockInfo
                // to its built-in entry.
                if (File.Exists(settingPath))
                {
                    XmlSerializer xmlReader = new XmlSerializer(typeof(ObservableCollection<StockSetting>));
                    using (StreamReader sr = new StreamReader(settingPath, new UTF8Encoding(false)))
                    {
                        // Replaces the collection object rather than updating its items.
                        stockSettings = (ObservableCollection<StockSetting>)xmlReader.Deserialize(sr);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0} > LoadStockSetting", e.Source + "\n" + e.ToString());
            }
        }

        //読み上げ状態変更メソッド
        private void Text2SpeechStateChange(Text2SpeechStatusEventArgs e)
        {
            // Only the OpenJTalk and SAPI end-of-playback statuses move the reading loop on; every
            // other status, including all AquesTalk ones, is ignored.
            switch (e.Status)
            {
                case Text2SpeechPlayStatus.AquesTalkWaveCreateStart:
                    break;
                case Text2SpeechPlayStatus.AquesTalkPlayStart:
                    //AquesTalkの読み上げ開始
                    break;
                case Text2SpeechPlayStatus.AquesTalkPlaying:
                    //AquesTalk発話中
                    break;
                case Text2SpeechPlayStatus.AquesTalkPlayEnd:
                    //AquesTalkの読み上げ終了
                    break;
                case Text2SpeechPlayStatus.AquesTalkWaveCreateEnd:
                    //AquesTalkの波形データ作成終了
                    break;

                case Text2SpeechPlayStatus.OpenJTalkWaveCreateStart:
                    break;
                case Text2SpeechPlayStatus.OpenJTalkPlayStart:
                    //OpenJTalkの読み上げ開始
                    break;
                case Text2SpeechPlayStatus.OpenJTalkPlaying:
                    //OpenJTalk発話中
                    break;
                case Text2SpeechPlayStatus.OpenJTalkPlayEnd:
                    //OpenJTalkの読み上げ終了
                    listNum++;
                    TalkStackInfos();
                    break;
                case Text2SpeechPlayStatus.OpenJTalkWaveCreateEnd:
                    //OpenJTalkの波形データ作成終了
                    break;

                case Text2SpeechPlayStatus.SapiPlayStart:
                    //SAPIの読み上げ開始
                    break;
                case Text2SpeechPlayStatus.SapiPlaying:
                    //SAPI発話中
                    break;
                case Text2SpeechPlayStatus.SapiPlayEnd:
                    //SAPIの読み上げ終了
                    //次の銘柄を再生指示する
                    listNum++;
                    TalkStackInfos();
                    break;
            }
        }

        //自動更新タイマー
        private void RefreshTimer(object sender, EventArgs e)
        {
            //自動起動する場合は、リフレッシュ処理する
            refresh();
        }

        //アップデート確認
        private void ChkUpdate()
        {
            // Runs the update check only while IsChkUpdate is false, passing the product name read
            // from the assembly's AssemblyProductAttribute.
            if (!IsChkUpdate)
            {
                AssemblyProductAttribute asmProduct = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
                UpdateChecker.Execute("http://updates.example/kabutalk/version.xml", asmProduct.Product, false);
            }
        }

        //一時フォルダを削除する
        private void DeleteTempFolder()
        {
            // Deletes the folder named after the product under the user's temp path, with
            // everything in it; a missing folder does nothing, and a failed delete is only logged.
            String DrPath = Path.GetTempPath() + System.Windows.Forms.Application.ProductName;
            try   //保存してるフォルダがあるかあるか見て、なかったら帰る
            {
                if (Directory.Exists(DrPath))
                {
                    Directory.Delete(DrPath, true);
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0} > DeleteTempFolder", e.Source + " : " + e.ToString());
            }
        }

        //設定を保存する
        private void settingSave()
        {
            // Writes the in-memory Settings.Default values to the user's settings store.
            Properties.Settings.Default.Save();
        }
        #endregion

        /// <summary>
        /// Order matters here. Controls must exist before ini_settings styles them, and
        /// ini_kabutalk must create the engine and timer before DispStockInfos runs. DispStockInfos
        /// starts an asynchronous fetch and returns at its first await, so ChkUpdate runs right
        /// after it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //動作開始フォルダに移動
            Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);
            // WPF accepts AllowsTransparency only before the window is shown, so it is set in the
            // constructor.
            this.AllowsTransparency = true;
            ini_settings();         //設定読み込み
            ini_kabutalk();         //カブトーク初期化
            ini_tasktray();         //タスクトレイのイベントを初期化する
            loadWindowLoc();        //ウィンドウ位置を読み込む
            DispStockInfos();       //株価情報取得＆表示
            ChkUpdate();            //アップデートの確認
        }

        #region---ini&Saveメソッド---
        //---初期処理---
        private void ini_settings()
        {
            //表示設定を読み込む
            SolidColorBrush cb = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.Default.BackgroundColor));
            // Opacity on the brush makes only the background translucent; the text stays opaque.
            cb.Opacity = Settings.Default.BackgroundOpacity;
            WindowBackground.Background = cb;
            Display_StockInfos.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.Default.FontColor));

            if (Settings.Default.FontShadow)
            {
                // The effect is always replaced, either by a visible shadow or by a fully
                // transparent one.
                Display_StockInfos.Effect = TextShadow(true);
            }
            else
            {
                Display_StockInfos.Effect = TextShadow(false);
            }

            //常に表示の場合は、最前面にする
            this.Topmost = Settings.Default.Topmost;
        }

        //タスクトレイを初期化する
        private void ini_tasktray()
        {
            // With no taskbar button, the tray icon and its menu are how the user brings the
            // window back.
            this.ShowInTaskbar = false;
            //タスクトレイアイコン表示
            this._notifyIcon = new System.Windows.Forms.NotifyIcon();
            this._notifyIcon.Text = "カブトーク";
            // The icon is read from the application's packed resources by relative URI.
            System.IO.Stream iconStream = System.Windows.Application.GetResourceStream(new System.Uri("/Assets/kabutalk.ico", UriKind.Relative)).Stream;
            this._notifyIcon.Icon = new System.Drawing.Icon(iconStream);
            this._notifyIcon.Visible = true;

            //タスクトレイアイコンを右クリックで出るコンテキストメニューを作る
            System.Windows.Forms.ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
            //表示メニュー
            System.Windows.Forms.ToolStripMenuItem tsmiShow = new System.Windows.Forms.ToolStripMenuItem();
            tsmiShow.Text = "表示";
            cms.Items.Add(tsmiShow);
            tsmiShow.Click += new EventHandler(this.showItem_Click);

            //非表示メニュー
            System.Windows.Forms.ToolStripMenuItem tsmiHide = new System.Windows.Forms.ToolStripMenuItem();
            tsmiHide.Text = "非表示";
            cms.Items.Add(tsmiHide);
            tsmiHide.Click += new EventHandler(this.hideItem_Click);

            //設定メニュー
            System.Windows.Forms.ToolStripMenuItem tsmiSetting = new System.Windows.Forms.ToolStripMenuItem();
            tsmiSetting.Text = "設定";
            cms.Items.Add(tsmiSetting);
            tsmiSetting.Click += new EventHandler(this.settingItem_Click);

            //終了メニュー
            System.Windows.Forms.ToolStripMenuItem tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            tsmiExit.Text = "終了";
            cms.Items.Add(tsmiExit);
            tsmiExit.Click += new EventHandler(this.exitItem_Click);

            //NotifyIconのContextMenuStripプロパティに作成したコンテクストメニューを設定
            this._notifyIcon.ContextMenuStrip = cms;

            //NotifyIconのMouseClickイベントハンドラ
            this._notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(_notifyIcon_MouseClick);
        }

        /// <summary>
        /// Saves left, top and width; Save writes to disk on every call, and Window_LocationChanged
        /// triggers it on each move.
        /// </summary>
        private void saveWindowLoc()
        {
            Properties.Settings.Default.Window_Left = this.Left;
            Properties.Settings.Default.Window_Top = this.Top;
            Properties.Settings.Default.Window_Width = this.Width;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Called from the constructor before the window is shown, so the window opens at the last
        /// saved position and width.
        /// </summary>
        private void loadWindowLoc()
        {
            //ウィンドウを初期位置に指定
            this.Left = Properties.Settings.Default.Window_Left;
            this.Top = Properties.Settings.Default.Window_Top;
            this.Width = Properties.Settings.Default.Window_Width;
        }

        //タスクトレイアイコンのマウスイベント
        private void _notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Only a left click shows the window; a right click opens the ContextMenuStrip.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // Setting Visibility as well as WindowState brings the window back whether it
                    // was hidden or minimized.
                    this.Visibility = Visibility.Visible;        // ウィンドウを表示する
                    this.WindowState = WindowState.Normal;
                }
            }
            catch
            {
            }
        }

        //タスク常駐：終了
        private void exitItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The icon is disposed before Shutdown so it leaves the tray.
                this._notifyIcon.Dispose();                    // this._notifyIconの破棄
                Application.Current.Shutdown();
            }
            catch
            {
            }
        }

        //タスク常駐：「表示」メニューのクリックイベント
        private void showItem_Click(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Normal;        //標準へ戻しているので、元々非表示の場合は見えない
        }

        //タスク常駐：「非表示」メニューのクリックイベント
        private void hideItem_Click(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;     //最小化（非表示）
        }

        //タスク常駐：「設定」メニューのクリックイベント
        private void settingItem_Click(object sender, EventArgs e)
        {
            //読み上げが動いている場合は、プレイヤーを止める
            IsStopTalk = true;      //播放の途中終了
            // Speech, the refresh timer and the engine are all stopped before the modal dialog
            // opens; ShowDialog blocks until the dialog closes, and nothing in this method
            // restarts them.
            refreshTimer.Stop();    //リフレシュタイマー無効

            if (tts != null)
            {
                tts.StopSpeech();
                tts.TextPlayerClose();
                tts = null;
            }

            SettingWindow sw = new SettingWindow();
            sw.Owner = this;
            sw.ShowDialog();
        }
        #endregion

        //スタック株情報情報を表示する
        private async void DispStockInfos()
        {
            // IsStopTalk makes any pending TalkStackInfos call return at once; StartTalkStackInfos
            // clears it again after the new list is shown.
            this.IsStopTalk = true;     //株価取得中に読み上げを行われると衝突するため

            //読み上げが動いている場合は、プレイヤーを止める
            if (tts != null)
            {
                tts.StopSpeech();
                tts.TextPlayerClose();
                tts = null;
            }

            //株価取得
            infoslist = await this.getStockInfo();

            //株価情報を表示
            bool startline = true;
            // The text is rebuilt from scratch; one extra line break goes before every entry
            // except the first.
            Display_StockInfos.Inlines.Clear();

            // Colors, opacity, shadow and font size are applied again from settings on every
            // refresh, so changed values show up without a restart.
            Display_StockInfos.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.Default.FontColor));

            //半透明化
            SolidColorBrush cb = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.Default.BackgroundColor));
            cb.Opacity = Settings.Default.BackgroundOpacity;
            WindowBackground.Background = cb;
            if (Settings.Default.FontShadow)
            {
                Display_StockInfos.Effect = TextShadow(true);
            }
            else
            {
                Display_StockInfos.Effect = TextShadow(false);
            }

            double fontsize;
            // A FontSize setting that does not parse as a number falls back to 12.
            if (Double.TryParse(Settings.Default.FontSize, out fontsize))
            {
                Display_StockInfos.FontSize = fontsize;
            }
            else
            {
                Display_StockInfos.FontSize = 12;
            }

            foreach (StockInfos info in infoslist)
            {
                // An active entry is shown even when its Speach flag is off; only an empty name or
                // price hides it.
                if (info.Setting.Active && !string.IsNullOrEmpty(info.Name) && !string.IsNullOrEmpty(info.Price))
                {   //設定ActiveがTrueの物かつ　銘柄情報がNullもしくは空値ではない場合
                    if (startline)
                    {
                        startline = false;
                    }
                    else
                    {
                        Display_StockInfos.Inlines.Add(Environment.NewLine);
                    }

                    //株価指標で取得した「前場高値」とかは切り捨てる
                    var strChange = info.Change.Split('（');

                    //TextBlockに複数の色を使っての表示
                    //銘柄名は太字表示
                    Run run_StockName = new Run(info.Name + Environment.NewLine)
                    {
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.Default.FontColor))
                    };

                    //リンクを貼り付ける
                    Hyperlink hlink = new Hyperlink(run_StockName)
                    {
                        NavigateUri = new Uri("http://stocks.finance.yahoo.co.jp/stocks/detail/?code=" + info.Code),
                        TextDecorations = null  //アンダーライン不要
                    };

                    // Clicking the name opens that stock's quote page, built from its code, with
                    // the system's default handler.
                    hlink.RequestNavigate += (sender, e) =>
                    {
                        Process.Start(e.Uri.ToString());
                    };

                    Display_StockInfos.Inlines.Add(hlink);

                    // The price is white when unchanged or when there is no previous price;
                    // otherwise it turns green with ↑ if the number rose and pink with ↓ if not.
                    // For example, 1,250 after 1,234 compares 1250 > 1234 and shows ↑1,250.
                    String color = "#ffffffff";
                    String addtext = "";
                    if (info.Price == info.PriceOld)
                    {
                        color = "#ffffffff";            //前回の株価と同じ
                    }
                    else if (info.PriceOld != null)
                    {
                        try
                        {
                            if (double.Parse(info.Price.Replace(",", "")) > double.Parse(info.PriceOld.Replace(",", "")))
                            {
                                color = "#77FFCF";      //上がった
                                addtext = "↑";
                            }
                            else
                            {
                                color = "#FFD2D2";      //下がった
                                addtext = "↓";
                            }
                        }
                        catch (Exception e)
                        {
                            // A price that fails to parse keeps the white color and gets no arrow.
                            if (e.Source != null)
                                Console.WriteLine("Exception source: {0} > TalkStackInfos", e.Source + "\n" + e.ToString());
                        }
                    }

                    //現在値 (※何故か文字列型)
                    Display_StockInfos.Inlines.Add("株価 : ");
                    Run run_Price = new Run(addtext + info.Price)
                    {
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color))
                    };
                    Display_StockInfos.Inlines.Add(run_Price);
                    Display_StockInfos.Inlines.Add(" 円" + Environment.NewLine);

                    //前日終値
                    if (Settings.Default.StockComparison)
                    {
                        // The change color depends only on the text: "---" is white, anything
                        // containing + is green, and everything else is pink.
                        if (strChange[0] == "---")
                        {
                            //供給出来ない場合
                            color = "#FFFFFF";
                        }
                        else if (strChange[0].Contains("+"))
                        {
                            //株価が上がった
                            color = "#77FFCF";
                        }
                        else
                        {
                            //株価が下がった
                            color = "#FFD2D2";
                        }

                        Display_StockInfos.Inlines.Add("前日比 : ");
                        Run run_Comparison = new Run(strChange[0])
                        {
                            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color))
                        };
                        Display_StockInfos.Inlines.Add(run_Comparison);
                        // When Change has no part after the parenthesis, the percentage shows as
                        // ---%）.
                        Display_StockInfos.Inlines.Add(" 円（" + (strChange.Length > 1 ? strChange[1] : "---%）") + Environment.NewLine);
                    }
                }
            }

            // Reading starts from the first entry once the display is rebuilt.
            StartTalkStackInfos();
        }

        #region---WndProc---
        /// <summary>
        /// Whenever the window receives focus it is sent to the bottom of the z-order and the
        /// message is marked handled; other messages pass through untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SETFOCUS:
                    // テキスト送信直後など、一時的にトップレベルに来てしまった時用対策
                    SendToBack();
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        public void SendToBack()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Only the z-order changes; SWP_NOSIZE and SWP_NOMOVE make the zero coordinates
            // ignored, and SWP_NOACTIVATE leaves activation alone.
            SetWindowPos(hwnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }
        #endregion

        #region---Controlクリック系---
        //--ウィンドウ---
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The hook is attached on Loaded because the window handle exists by then.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Only a normal window's bounds are saved, so minimized coordinates never overwrite
            // the stored position.
            if (this.WindowState == WindowState.Normal)
            {
                saveWindowLoc();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                //開いている「通常」の場合はウィンドウ位置を保存
                saveWindowLoc();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // All steps run in order inside one try, so a failure in any step skips the ones
                // after it; the catch logs only the exception source.
                this._notifyIcon.Dispose();     //タスクトレイアイコンの破棄

                //読み上げが動いている場合は、プレイヤーを止める
                if (tts != null)
                {
                    tts.StopSpeech();
                    tts = null;
                }

                settingSave();              //設定を保存
                // The window position is saved here whatever the window state is.
                saveWindowLoc();            //ウィンドウ位置を保存
                DeleteTempFolder();         //一時フォルダを削除する
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0} > Window_Closing", ex.Source);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button is held; the resulting
            // LocationChanged events save the new position.
            DragMove(); /* ドラッグで窓を移動させられる*/
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        #endregion

        //テキストシャドウを作る
        private DropShadowEffect TextShadow(Boolean enable)
        {
            // A shadow with zero depth and a 5-pixel blur draws a black halo around the glyphs;
            // the disabled variant has opacity and blur 0, an invisible effect rather than none.
            DropShadowEffect dse;

            //影あり
            if (enable)
            {
                dse = new DropShadowEffect()
                {
                    Color = Colors.Black,
                    Direction = 0,
                    ShadowDepth = 0,
                    Opacity = 1,
                    BlurRadius = 5,
                };
            }
            else
            {
                dse = new DropShadowEffect()
                {
                    Color = Colors.Black,
                    Direction = 0,
                    ShadowDepth = 0,
                    Opacity = 0,
                    BlurRadius = 0,
                };
            }

            return dse;
        }

        /// <summary>
        /// Takes the same path as a timer tick, including the time-window check.
        /// </summary>
        private void Button_Refresh_Click(object sender, RoutedEventArgs e)
        {
            refresh();
        }

        private void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the tray menu handler, so the button stops speech and the timer in the same
            // way.
            settingItem_Click(this, new EventArgs());
        }

        #region---P/Invoke
        /// <summary>
        /// Win32 imports; SendToBack uses SetWindowPos.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern IntPtr DeferWindowPos(IntPtr hWinPosInfo, IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern IntPtr BeginDeferWindowPos(int nNumWindows);

        [DllImport("user32.dll")]
        static extern bool EndDeferWindowPos(IntPtr hWinPosInfo);
        #endregion
    }
}
