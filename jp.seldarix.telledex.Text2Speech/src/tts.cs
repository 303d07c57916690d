/*
 * Keeps two user-edited lists, Before/After pairs of Yomigana and single Yomitobashi words, and
 * plays a sound file through Windows Media Player. Each list is read from an XML file under the
 * local user app data folder when its collection object is built, is bound to a data grid, and is
 * written back after every add or remove and again when the window closes. textplayer makes a new
 * player on each play(), plays SoundFile up to Repeat times, and passes play-state changes to the
 * Status subscribers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Speech.Synthesis;
using System.Xml;
using System.Xml.Serialization;
using WMPLib;

namespace jp.seldarix.telledex.Text2Speech
{
	/// <summary>
	/// SettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SettingWindow : Window
	{
		// 読み替えリスト
		YomiganaCollection yomiganaCollection = new YomiganaCollection();

		// 読み飛ばしリスト
		YomitobashiCollection yomitobashiCollection = new YomitobashiCollection();

		/// <summary>
		/// The field initializers have already loaded both lists from disk, so the grids and the
		/// buttons share the same collection instances. The handlers are attached only afterwards,
		/// so loading does not trigger a save.
		/// </summary>
		public SettingWindow()
		{
			InitializeComponent();
			
			DataGridYomigana.ItemsSource = yomiganaCollection.YomiganaList;
			yomiganaCollection.YomiganaList.CollectionChanged += YomiganaList_CollectionChanged;
			DataGridYomitobashi.ItemsSource = yomitobashiCollection.YomitobashiList;
			yomitobashiCollection.YomitobashiList.CollectionChanged += YomitobasiList_CollectionChanged;
		}

		/// <summary>
		/// Editing a cell of an existing row does not raise CollectionChanged, because Yomigana and
		/// Yomitobashi have no change notification, so closing is what writes such edits to disk.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			saveYomigana();
			saveYomitobashi();
		}

		private void ButtonYomiganaAdd_Click(object sender, RoutedEventArgs e)
		{
			// Both boxes must be non-empty. Adding raises CollectionChanged, which saves the file
			// at once. The same pair can be added more than once.
			if (!TextboxYomiganaBefore.Text.Equals("") && !TextboxYomiganaAfter.Text.Equals(""))
			{
				yomiganaCollection.YomiganaList.Add(new Yomigana
				{
					Before = TextboxYomiganaBefore.Text,
					After = TextboxYomiganaAfter.Text
				});
				TextboxYomiganaBefore.Text = "";
				TextboxYomiganaAfter.Text = "";
			}
		}

		private void ButtonYomitobashiAdd_Click(object sender, RoutedEventArgs e)
		{
			// An empty box is ignored. Adding saves the file through CollectionChanged.
			if (!TextboxYomitobashiBefore.Text.Equals(""))
			{
				yomitobashiCollection.YomitobashiList.Add(new Yomitobashi
				{
					Word = TextboxYomitobashiBefore.Text
				});
				TextboxYomitobashiBefore.Text = "";
			}
		}

		/// <summary>
		/// コレクションに ItemsCollection.Add が呼び出された場合、もしくは、コレクション内の項目がリフレッシュされ たか、削除された場合に実行されます。
		/// </summary>
		void YomiganaList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			saveYomigana();
		}

		/// <summary>
		/// コレクションに ItemsCollection.Add が呼び出された場合、もしくは、コレクション内の項目がリフレッシュされ たか、削除された場合に実行されます。
		/// </summary>
		void YomitobasiList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			saveYomitobashi();
		}

		// 読み替え削除ボタンクリック
		private void DataGridYomiganaDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			// SelectedIndex is -1 when no row is selected. RemoveAt raises CollectionChanged,
			// which rewrites the file.
			if (DataGridYomigana.SelectedIndex >= 0)
			{
				yomiganaCollection.YomiganaList.RemoveAt(DataGridYomigana.SelectedIndex);
			}
		}

		// 読み飛ばし削除ボタンクリック
		private void DataGridYomitobashiDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (DataGridYomitobashi.SelectedIndex >= 0)
			{
				yomitobashiCollection.YomitobashiList.RemoveAt(DataGridYomitobashi.SelectedIndex);
			}
		}

		// 読み替え保存
		private void saveYomigana()
		{
			try
			{
				// Writes the whole list and overwrites the file (append is false), using UTF-8
				// without a BOM to match the reader. The path joins LocalUserAppDataPath with a
				// name that starts with a backslash. On an exception only a console line is
				// written, and the list in memory is kept.
				XmlSerializer serializer = new XmlSerializer(
					typeof(ObservableCollection<Yomigana>));
				StreamWriter writer = new StreamWriter(
					System.Windows.Forms.Application.LocalUserAppDataPath + YomiganaCollection.FileNameYomigana,
					false,
					new UTF8Encoding(false));
				serializer.Serialize(writer, yomiganaCollection.YomiganaList);
				writer.Close();
			}
			catch (Exception exc)
			{
				// エラー発生
				if (exc.Source != null)
				{
					// The message is printed only when Source is non-null.
					System.Console.WriteLine("Exception source: {0}", exc.Source + " > YomiganaList_CollectionChanged : " + exc.Message);
				}
			}			
		}

		// 読み飛ばし保存
		private void saveYomitobashi()
		{
			try
			{
				// Works the same way as saveYomigana, using the Yomitobashi type and file.
				XmlSerializer serializer = new XmlSerializer(
					typeof(ObservableCollection<Yomitobashi>));
				StreamWriter writer = new StreamWriter(
					System.Windows.Forms.Application.LocalUserAppDataPath + YomitobashiCollection.FileNameYomitobashi,
					false,
					new UTF8Encoding(false));
				serializer.Serialize(writer, yomitobashiCollection.YomitobashiList);
				writer.Close();
			}
			catch (Exception exc)
			{
				// エラー発生
				if (exc.Source != null)
				{
					System.Console.WriteLine("Exception source: {0}", exc.Source + " > YomiganaList_CollectionChanged : " + exc.Message);
				}
			}
		}
	}

	// 読み替えデータクラス
	public class Yomigana
	{
		// 読み替え前
		public string Before { get; set; }
		// 読み替え後
		public string After { get; set; }
	}

	// 読み替えリストクラス
	public class YomiganaCollection
	{
		// 読み替えファイル名
		public const string FileNameYomigana = @"\YomiganaList.xml";

		// 読み替えリスト
		public ObservableCollection<Yomigana> YomiganaList { get; set; }

		/// <summary>
		/// Any exception, such as a missing file on first run or malformed XML, leaves YomiganaList
		/// as a new empty collection. DTDs are prohibited and no resolver is set, so a file with a
		/// DOCTYPE throws and ends in that fallback.
		/// </summary>
		public YomiganaCollection()
		{
			// XMLファイルから読込み
			try
			{
				XmlSerializer serializer = new XmlSerializer(
					typeof(ObservableCollection<Yomigana>));
				using (StreamReader reader = new StreamReader(
					System.Windows.Forms.Application.LocalUserAppDataPath + FileNameYomigana, new UTF8Encoding(false)))
				{
					YomiganaList = (ObservableCollection<Yomigana>)serializer.Deserialize(
						XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
				}
			}
			catch (Exception exc)
			{
				// エラー発生
				if (exc.Source != null)
				{
					System.Console.WriteLine("Exception source: {0}", exc.Source + " > YomiganaCollection" + " : " + exc.Message);
				}
				YomiganaList = new ObservableCollection<Yomigana>();
			}
		}
	}

	// 読み飛ばしデータクラス
	public class Yomitobashi
	{
		// ワード
		public string Word { get; set; }
	}

	// 読み飛ばしリストクラス
	public class YomitobashiCollection
	{
		// 読み飛ばしファイル名
		public const string FileNameYomitobashi = @"\YomitobashiList.xml";

		// 読み飛ばしリスト
		public ObservableCollection<Yomitobashi> YomitobashiList { get; set; }

		/// <summary>
		/// Works the same way as the YomiganaCollection constructor: a failed read gives an empty
		/// YomitobashiList.
		/// </summary>
		public YomitobashiCollection()
		{
			// XMLファイルから読込み
			try
			{
				XmlSerializer serializer = new XmlSerializer(
					typeof(ObservableCollection<Yomitobashi>));
				using (StreamReader reader = new StreamReader(
					System.Windows.Forms.Application.LocalUserAppDataPath + FileNameYomitobashi, new UTF8Encoding(false)))
				{
					YomitobashiList = (ObservableCollection<Yomitobashi>)serializer.Deserialize(
						XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
				}
			}
			catch (Exception exc)
			{
				// エラー発生
				if (exc.Source != null)
				{
					System.Console.WriteLine("Exception source: {0}", exc.Source + " > YomiganaCollection" + " : " + exc.Message);
				}
				YomitobashiList = new ObservableCollection<Yomitobashi>();
			}
		}
	}

	class textplayer
	{
		public string SoundFile;

		/// <summary>
		/// volume stays within 0–100. playcnt counts plays in the current run and starts at 1.
		/// </summary>
		private int volume = 100;
		private int repeat = 1;
		private int playcnt = 1;

		/// <summary>
		/// null before the first play() and after close() or the final repetition.
		/// </summary>
		private WindowsMediaPlayer player = null;

		public delegate void StatusEventHandler(PlayerStatusEventArgs e);

		/// <summary>
		/// Backing delegate for Status, which playStateChange invokes directly.
		/// </summary>
		private StatusEventHandler handler;

		public event StatusEventHandler Status
		{
			add { handler += value; }
			remove { handler -= value; }
		}


		/// <summary>
		/// 音量
		/// </summary>
		public int Volume
		{
			get { return this.volume; }
			set 
			{
				// A value outside the range is ignored and the old one is kept; for example,
				// setting 150 leaves 100.
				if (0 <= value && value <= 100)
				{
					this.volume = value; 
				}
			}
		}

		/// <summary>
		/// 繰り返し回数
		/// </summary>
		public int Repeat
		{
			get { return this.repeat; }
			// No range check is made. Any value of 1 or less gives a single play, because playcnt
			// starts at 1 and playcnt < Repeat is then false.
			set { this.repeat = value; }
		}

		private bool Isstoped = false;

		/// <summary>
		/// プレイヤーを作り、SoundFile を最初から再生
		/// </summary>
		public void play()
		{
			// Frees any previous player and resets the count. The handler is attached before URL
			// is set, so state changes caused by loading are seen.
			this.close();
			playcnt = 1;
			this.player = new WindowsMediaPlayer();
			this.player.PlayStateChange += (NewState) => playStateChange();
			this.player.URL = SoundFile;
			this.replay();
		}

		/// <summary>
		/// 再生
		/// </summary>
		public void replay()
		{
			// Clears the stop flag and applies Volume on every start, including each repetition.
			if (this.player != null)
			{
				// 停止ボタンが押されているか
				Isstoped = false;

				// 音量を設定する
				this.player.settings.volume = Volume;

				// 再生
				this.player.controls.play();
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void stop()
		{
			// The flag is set before stopping, so when the Stopped state arrives the repeat branch
			// does not call replay. A stop before the last repetition raises no Status and leaves
			// the player open.
			Isstoped = true;

			if (this.player != null)
			{
				this.player.controls.stop();
			}
		}

		/// <summary>
		/// 再生中に一時停止/再開
		/// </summary>
		public void pause()
		{
			if (this.player != null)
			{
				this.player.controls.pause();
			}
		}

		/// <summary>
		/// マシンリソース削減のため、不要になったデータを破棄
		/// </summary>
		public void close()
		{
			if (this.player != null)
			{
				this.player.close();
				this.player = null;
			}
		}

		/// <summary>
		/// 音量を設定する
		/// </summary>
		public void setVolume(int volume)
		{
			if (this.player != null)
			{
				// Changes only the live player and not Volume. With Volume 80, setVolume(30)
				// followed by a repetition brings the level back to 80.
				this.player.settings.volume = volume;
			}
			
		}

		/// <summary>
		/// Trace for Repeat = 3: the first Stopped raises playcnt from 1 to 2 and replays, the
		/// second raises it to 3 and replays, and the third finds 3 &lt; 3 false, raises Status
		/// with the Stopped value and frees the player. Every state other than Stopped is passed
		/// straight to subscribers.
		/// </summary>
		private void playStateChange()
		{
			if (this.player != null)
			{
				PlayerStatusEventArgs e = new PlayerStatusEventArgs();
				e.Status = (int)this.player.playState;

				if (e.Status == (int)WMPPlayState.wmppsStopped)
				{
					//繰り返し回数に達していない
					if (playcnt < Repeat)
					{
						// 停止ボタンが押されていない
						if (Isstoped == false)
						{
							playcnt++;
							this.replay();
						}
					}
					// 繰り返し回数に達した
					else
					{
						this.handler(e);

						//マシンリソース削減のため再生終了時に、不要になっったデータを破棄
						if (this.player != null)
						{
							// Once the player is null, replay, pause, stop and setVolume do
							// nothing until play() is called again.
							this.player.close();
							this.player = null;
						}
					}
				}
				else if (e != null)
				{
					this.handler(e);
				}
			}
		}

	}

	/// <summary>
	/// 再生ステータスを通知するためのイベントハンドラ
	/// </summary>
	public class PlayerStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the numeric WMPPlayState value taken from player.playState.
		/// </summary>
		public int Status;
	}


}
