/*
 * 読み上げ本体。声は「エンジン_名前」のキーで GetVoiceList が返す (sapi_: インストール済みの SAPI の声、
 * openjtalk_: プログラムの横の OpenJTalk\voice にある .htsvoice)。SpeechAsync は読み替えリストと読み飛ばし
 * リストを当ててから、その声のエンジンで Volume, Speed, Repeat に従って話し、話し終えた時に終わる。
 * System.Speech の呼出しは専用のメンバー (addSapiVoices, speechSapi) に閉じ込めてあり、System.Speech の
 * 無い環境でもこのクラスは読み込め、声の一覧と OpenJTalk は動く。
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Speech.Synthesis;
using System.Text;
using System.Threading.Tasks;
using WMPLib;

namespace jp.seldarix.telledex.Text2Speech
{
	/// <summary>
	/// 読み上げの状態
	/// </summary>
	public enum Text2SpeechPlayStatus
	{
		AquesTalkWaveCreateStart,
		AquesTalkWaveCreateEnd,
		AquesTalkPlayStart,
		AquesTalkPlaying,
		AquesTalkPlayEnd,
		/// <summary>
		/// speechOpenJTalk raises WaveCreateStart, WaveCreateEnd and PlayStart itself. Playing and
		/// PlayEnd come from player_Status when the player reports playing or stopped.
		/// </summary>
		OpenJTalkWaveCreateStart,
		OpenJTalkWaveCreateEnd,
		OpenJTalkPlayStart,
		OpenJTalkPlaying,
		OpenJTalkPlayEnd,
		/// <summary>
		/// SapiPlayStart comes from SpeakStarted and SapiPlaying from every SpeakProgress.
		/// SapiPlayEnd comes once SpeakCompleted has fired and the synthesizer is disposed.
		/// </summary>
		SapiPlayStart,
		SapiPlaying,
		SapiPlayEnd
	}

	/// <summary>
	/// 読み上げ状態を通知するためのイベントハンドラ
	/// </summary>
	public class Text2SpeechStatusEventArgs : EventArgs
	{
		public Text2SpeechPlayStatus Status;
	}

	public delegate void Text2SpeechStatusEventHandler(Text2SpeechStatusEventArgs e);

	/// <summary>
	/// 読み上げに使う声
	/// </summary>
	public class Voice
	{
		// エンジン (sapi, openjtalk)
		public string Engine { get; set; }
		// エンジンでの声の名前
		public string Name { get; set; }
	}

	public class Text2Speech
	{
		/// <summary>
		/// GetVoiceList puts this engine key in front of each voice name, so a SAPI voice and an
		/// OpenJTalk voice with the same name get different keys.
		/// </summary>
		private const string SapiKey = "sapi_";
		private const string OpenJTalkKey = "openjtalk_";

		// OpenJTalk (open_jtalk, dic, voice) の置き場所
		private static readonly string OpenJTalkDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenJTalk");
		private static readonly string OpenJTalkVoiceDir = Path.Combine(OpenJTalkDir, "voice");

		private textplayer player = new textplayer();
		/// <summary>
		/// player_Status completes this when the player reports stopped, and speechOpenJTalk awaits
		/// it. A new one is made before each playback.
		/// </summary>
		private TaskCompletionSource<bool> playEnd;
		/// <summary>
		/// This is set only while speechSapi waits on a prompt, so StopSpeech cancels SAPI speech
		/// only then.
		/// </summary>
		private Action stopSapi;
		/// <summary>
		/// SpeechAsync resets this and StopSpeech sets it. speechOpenJTalk checks it after the WAV
		/// is made, so a stop during synthesis skips playback.
		/// </summary>
		private bool IsStopped = false;

		public event Text2SpeechStatusEventHandler Text2SpeechStatus;

		/// <summary>
		/// 音量 (0～100)
		/// </summary>
		public int Volume { get; set; } = 100;

		/// <summary>
		/// 繰り返し回数
		/// </summary>
		public int Repeat { get; set; } = 1;

		/// <summary>
		/// 話す速さ (1.0 が標準)
		/// </summary>
		public double Speed { get; set; } = 1.0;

		public Text2Speech()
		{
			player.Status += player_Status;
		}

		/// <summary>
		/// 利用可能な声の一覧
		/// </summary>
		public Dictionary<string, Voice> GetVoiceList()
		{
			var voices = new Dictionary<string, Voice>();
			// A failure here is only written to the console and leaves the list without SAPI
			// voices. The OpenJTalk voices are still added below.
			try
			{
				addSapiVoices(voices);
			}
			catch (Exception e)
			{
				// SAPI (System.Speech) が使えない環境
				Console.WriteLine("Exception source: {0} > GetVoiceList", e.Source + " : " + e.Message);
			}
			if (Directory.Exists(OpenJTalkVoiceDir))
			{
				foreach (string file in Directory.GetFiles(OpenJTalkVoiceDir, "*.htsvoice"))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					// Example: OpenJTalk\voice\mei_normal.htsvoice gives the key
					// "openjtalk_mei_normal" with Name "mei_normal". The indexer overwrites a
					// repeated key instead of throwing.
					voices[OpenJTalkKey + name] = new Voice { Engine = "openjtalk", Name = name };
				}
			}
			return voices;
		}

		/// <summary>
		/// SAPI の声がインストールされているか (キー "sapi_名前" でも名前だけでもよい)
		/// </summary>
		public bool chkSapiVoice(string name)
		{
			// Each call builds the full list, SAPI included. "Microsoft Haruka Desktop" is looked
			// up as "sapi_Microsoft Haruka Desktop". An OpenJTalk key becomes "sapi_openjtalk_…"
			// and gives false, and a null name throws.
			return GetVoiceList().ContainsKey(name.StartsWith(SapiKey) ? name : SapiKey + name);
		}

		/// <summary>
		/// 読み替え・読み飛ばしを当てた text を voice で話す。話し終えると終わる
		/// </summary>
		public async Task SpeechAsync(string text, Voice voice)
		{
			IsStopped = false;
			// Readings are replaced in list order, each on the previous result, and before skip
			// words are removed, so a skip word must match the text after reading. Example: with
			// 日経平均株価→にっけいへいきん and the skip word 前日比。, "日経平均株価。28500円。前日比。+120円" becomes
			// "にっけいへいきん。28500円。+120円".
			foreach (Yomigana yomigana in new YomiganaCollection().YomiganaList)
			{
				text = text.Replace(yomigana.Before, yomigana.After);
			}
			foreach (Yomitobashi yomitobashi in new YomitobashiCollection().YomitobashiList)
			{
				// Every occurrence is removed. An empty Word makes string.Replace throw
				// ArgumentException, and the whole call fails.
				text = text.Replace(yomitobashi.Word, "");
			}

			if (voice.Engine == "sapi")
			{
				await speechSapi(text, voice.Name);
			}
			else
			{
				await speechOpenJTalk(text, voice.Name);
			}
		}

		/// <summary>
		/// 話しているもの、再生しているものを止める
		/// </summary>
		public void StopSpeech()
		{
			// This is set first, so a speechOpenJTalk still waiting on open_jtalk returns without
			// playing. The running process is not killed.
			IsStopped = true;
			if (stopSapi != null)
			{
				stopSapi();
			}
			player.stop();
		}

		/// <summary>
		/// プレイヤーを閉じる
		/// </summary>
		public void TextPlayerClose()
		{
			player.close();
		}

		// SAPI の声を一覧に加える
		private static void addSapiVoices(Dictionary<string, Voice> voices)
		{
			using (var synth = new SpeechSynthesizer())
			{
				foreach (InstalledVoice installed in synth.GetInstalledVoices())
				{
					voices[SapiKey + installed.VoiceInfo.Name] = new Voice { Engine = "sapi", Name = installed.VoiceInfo.Name };
				}
			}
		}

		// SAPI で話す
		private async Task speechSapi(string text, string voiceName)
		{
			using (var synth = new SpeechSynthesizer())
			{
				var spoken = new TaskCompletionSource<bool>();
				synth.SelectVoice(voiceName);
				synth.Volume = Volume;
				// Example: Speed 1.0 gives Rate 0, and Speed 1.2 gives round(1.66) = 2.
				synth.Rate = (int)Math.Round(10 * Math.Log(Speed, 3));   // Rate ±10 が速さ 3 倍・1/3
				synth.SetOutputToDefaultAudioDevice();
				synth.SpeakStarted += (s, e) => onStatus(Text2SpeechPlayStatus.SapiPlayStart);
				synth.SpeakProgress += (s, e) => onStatus(Text2SpeechPlayStatus.SapiPlaying);
				synth.SpeakCompleted += (s, e) => spoken.TrySetResult(true);

				var prompt = new PromptBuilder();
				// All repeats go into one prompt, so a single SpeakCompleted ends them all. A
				// Repeat of 0 or less gives an empty prompt.
				for (int i = 0; i < Repeat; i++)
				{
					prompt.AppendText(text);
				}
				stopSapi = synth.SpeakAsyncCancelAll;
				synth.SpeakAsync(prompt);
				await spoken.Task;
				// This is cleared before the synthesizer is disposed, so a later StopSpeech does
				// not call into it.
				stopSapi = null;
			}
			onStatus(Text2SpeechPlayStatus.SapiPlayEnd);
		}

		// OpenJTalk で一時フォルダに WAV を作り、textplayer で再生する
		private async Task speechOpenJTalk(string text, string voiceName)
		{
			string tempDir = Path.GetTempPath() + System.Windows.Forms.Application.ProductName;
			Directory.CreateDirectory(tempDir);
			// Each call gets its own 32-hex-digit base name, shared by the .txt input and the .wav
			// output.
			string file = Path.Combine(tempDir, Guid.NewGuid().ToString("N"));
			File.WriteAllText(file + ".txt", text, new UTF8Encoding(false));

			onStatus(Text2SpeechPlayStatus.OpenJTalkWaveCreateStart);
			// The invariant culture writes Speed 1.2 as "-r 1.2" even where the culture writes
			// "1,2". -x gives the dictionary folder, -m the voice file, -ow the WAV to write, and
			// the last argument the text file.
			var psi = new ProcessStartInfo(Path.Combine(OpenJTalkDir, "open_jtalk"), string.Format(CultureInfo.InvariantCulture,
				"-x \"{0}\" -m \"{1}\" -r {2} -ow \"{3}\" \"{4}\"",
				Path.Combine(OpenJTalkDir, "dic"), Path.Combine(OpenJTalkVoiceDir, voiceName + ".htsvoice"), Speed, file + ".wav", file + ".txt"))
			{
				UseShellExecute = false,
				CreateNoWindow = true
			};
			// WaitForExit blocks, so it runs on the thread pool. The exit code is not checked.
			await Task.Run(() =>
			{
				using (Process process = Process.Start(psi))
				{
					process.WaitForExit();
				}
			});
			onStatus(Text2SpeechPlayStatus.OpenJTalkWaveCreateEnd);
			// After a stop, no play statuses are raised and the WAV is left unplayed.
			if (IsStopped) return;

			// This is created before play, so a stopped state reported during play completes this
			// playback.
			playEnd = new TaskCompletionSource<bool>();
			player.SoundFile = file + ".wav";
			player.Volume = Volume;
			player.Repeat = Repeat;
			onStatus(Text2SpeechPlayStatus.OpenJTalkPlayStart);
			player.play();
			await playEnd.Task;
		}

		// textplayer の再生状態
		private void player_Status(PlayerStatusEventArgs e)
		{
			if (e.Status == (int)WMPPlayState.wmppsPlaying)
			{
				onStatus(Text2SpeechPlayStatus.OpenJTalkPlaying);
			}
			else if (e.Status == (int)WMPPlayState.wmppsStopped)
			{
				onStatus(Text2SpeechPlayStatus.OpenJTalkPlayEnd);
				playEnd.TrySetResult(true);
			}
		}

		private void onStatus(Text2SpeechPlayStatus status)
		{
			Text2SpeechStatus?.Invoke(new Text2SpeechStatusEventArgs { Status = status });
		}
	}
}
