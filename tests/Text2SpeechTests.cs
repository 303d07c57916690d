/*
 * Drives Text2Speech end to end through its OpenJTalk path. It applies saved reading and skip
 * lists, checks the text and WAV files written in the temp folder, and records the status events
 * in order. A second test stops speech while the WAV is being made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using jp.seldarix.telledex.Text2Speech;
using Xunit;
using WinFormsApp = System.Windows.Forms.Application;

namespace KabuTalk.Tests
{
    /// <summary>
    /// 読み上げを MainWindow と同じ繋ぎ方で、OpenJTalk のスタンドイン (espeak-ng) を通して行う
    /// </summary>
    public class Text2SpeechTests
    {
        // テストホストには入口のアセンブリが無いので、Application.ProductName は呼んだ側 (読み上げライブラリ) の製品名になる
        private static readonly string TempDir = Path.GetTempPath()
            + typeof(Text2Speech).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

        /// <summary>
        /// Filled by the handler NewSpeech attaches, in the order the events are raised.
        /// </summary>
        private readonly List<Text2SpeechPlayStatus> statuses = new List<Text2SpeechPlayStatus>();

        private Text2Speech NewSpeech(int repeat)
        {
            var tts = new Text2Speech();
            tts.Text2SpeechStatus += e => statuses.Add(e.Status);
            tts.Volume = 80;
            tts.Repeat = repeat;
            tts.Speed = 1.2;
            return tts;
        }

        // 終わらない読み上げでテストが止まらないように
        private static async Task Within(Task speech)
        {
            // WhenAny returns whichever task finishes first. If 30 seconds pass first, Assert.Same
            // fails instead of the test hanging. Exceptions from the speech task are not rethrown
            // here.
            Assert.Same(speech, await Task.WhenAny(speech, Task.Delay(30000)));
        }

        private static void Save<T>(string file, ObservableCollection<T> list)
        {
            // Writes into Application.LocalUserAppDataPath under the file names the collections
            // expose.
            using (var writer = new StreamWriter(WinFormsApp.LocalUserAppDataPath + file))
            {
                new XmlSerializer(typeof(ObservableCollection<T>)).Serialize(writer, list);
            }
        }

        [Fact]
        public async Task SpeaksAVoiceFromTheListWithBothListsApplied()
        {
            Save(YomiganaCollection.FileNameYomigana, new ObservableCollection<Yomigana> { new Yomigana { Before = "日経平均株価", After = "にっけいへいきん" } });
            Save(YomitobashiCollection.FileNameYomitobashi, new ObservableCollection<Yomitobashi> { new Yomitobashi { Word = "前日比。" } });
            // Clearing the temp folder means Assert.Single sees only this run's text file.
            if (Directory.Exists(TempDir)) Directory.Delete(TempDir, true);
            var tts = NewSpeech(2);
            Dictionary<string, Voice> voices = tts.GetVoiceList();

            await Within(tts.SpeechAsync("日経平均株価。28500円。前日比。+120円", voices["openjtalk_mei_normal"]));

            string text = Assert.Single(Directory.GetFiles(TempDir, "*.txt"));
            Assert.Equal("にっけいへいきん。28500円。+120円", File.ReadAllText(text));
            byte[] wave = File.ReadAllBytes(Path.ChangeExtension(text, ".wav"));
            Assert.True(wave.Length > 1000);
            // A WAV file starts with the ASCII bytes RIFF.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wave, 0, 4));
            // Repeat is 2 here, and two Playing statuses are expected before one PlayEnd.
            Assert.Equal(new[]
            {
                Text2SpeechPlayStatus.OpenJTalkWaveCreateStart, Text2SpeechPlayStatus.OpenJTalkWaveCreateEnd,
                Text2SpeechPlayStatus.OpenJTalkPlayStart, Text2SpeechPlayStatus.OpenJTalkPlaying,
                Text2SpeechPlayStatus.OpenJTalkPlaying, Text2SpeechPlayStatus.OpenJTalkPlayEnd
            }, statuses.ToArray());
            // No SAPI voice of that name is expected in the test environment.
            Assert.False(tts.chkSapiVoice("sapi_Microsoft Haruka Desktop"));
        }

        [Fact]
        public async Task StopWhileTheWaveIsMadePlaysNothing()
        {
            var tts = NewSpeech(1);
            Task speech = tts.SpeechAsync("停止", tts.GetVoiceList()["openjtalk_mei_normal"]);
            // SpeechAsync returns its task while it still waits for the WAV, so this stop comes
            // during synthesis.
            tts.StopSpeech();
            await Within(speech);
            Assert.Equal(new[] { Text2SpeechPlayStatus.OpenJTalkWaveCreateStart, Text2SpeechPlayStatus.OpenJTalkWaveCreateEnd }, statuses.ToArray());
        }
    }
}
