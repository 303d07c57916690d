/*
 * Runs UpdateChecker against files on StubServer: a newer version that reaches the update window,
 * an equal version, another product name and an unreachable server. It also checks
 * IsInternetConnected for a present file, a missing file and no server.
 */
using System;
using System.IO;
using jp.seldarix.telledex;
using Xunit;

namespace KabuTalk.Tests
{
    /// <summary>
    /// 更新確認をスタンドインの更新サーバーに対して行う。
    /// Mono には WPF が無いので、更新ありの分岐は UpDateWindow を作る所で PresentationFramework の読込みに失敗する。
    /// </summary>
    public class UpdateCheckerTests : IClassFixture<StubServer>
    {
        private readonly StubServer server;

        public UpdateCheckerTests(StubServer server)
        {
            this.server = server;
        }

        [Fact]
        public void NewerVersionOpensUpdateWindow()
        {
            // An exception message naming PresentationFramework shows that the newer-version
            // branch was taken.
            var ex = Assert.ThrowsAny<Exception>(() => UpdateChecker.Execute(server.Url + "kabutalk/version.xml", "KabuTalk", false));
            Assert.Contains("PresentationFramework", ex.Message);
        }

        [Fact]
        public void SameVersionOtherProductOrNoServerShowNothing()
        {
            // same.xml is written at run time with UpdateChecker's own assembly version, so the
            // two versions compare equal.
            string same = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server", "kabutalk", "same.xml");
            File.WriteAllText(same, "<update><name>KabuTalk</name><version>"
                + typeof(UpdateChecker).Assembly.GetName().Version + "</version></update>");
            // The test passes as long as none of the three calls throws.
            UpdateChecker.Execute(server.Url + "kabutalk/same.xml", "KabuTalk", false);
            UpdateChecker.Execute(server.Url + "kabutalk/version.xml", "OtherProduct", false);
            UpdateChecker.Execute(StubServer.DeadUrl(), "KabuTalk", false);
        }

        [Fact]
        public void IsInternetConnectedNeedsASuccessfulAnswer()
        {
            Assert.True(UpdateChecker.IsInternetConnected(server.Url + "kabutalk/version.xml"));
            Assert.False(UpdateChecker.IsInternetConnected(server.Url + "kabutalk/missing.xml"));
            Assert.False(UpdateChecker.IsInternetConnected(StubServer.DeadUrl()));
        }
    }
}
