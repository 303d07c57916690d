/*
 * スタンドイン: Windows Media Player (COM の WMPLib) の代わり。
 * textplayer が呼ぶメンバーだけを持ち、何も鳴らさない。play で Playing、続けて Stopped を
 * PlayStateChange で知らせる (状態が変わった時だけ知らせる)。
 */
namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPlaying = 3
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);

    public class WindowsMediaPlayer
    {
        public WindowsMediaPlayer()
        {
            controls = new IWMPControls(this);
        }

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public string URL { get; set; }

        public WMPPlayState playState { get; private set; }

        public IWMPSettings settings { get; } = new IWMPSettings();

        public IWMPControls controls { get; }

        public void close()
        {
            playState = WMPPlayState.wmppsUndefined;
        }

        private void change(WMPPlayState state)
        {
            if (playState == state) return;
            playState = state;
            PlayStateChange?.Invoke((int)state);
        }

        public class IWMPSettings
        {
            public int volume { get; set; }
        }

        public class IWMPControls
        {
            private readonly WindowsMediaPlayer player;

            internal IWMPControls(WindowsMediaPlayer player)
            {
                this.player = player;
            }

            public void play()
            {
                player.change(WMPPlayState.wmppsPlaying);
                player.change(WMPPlayState.wmppsStopped);
            }

            public void stop()
            {
                player.change(WMPPlayState.wmppsStopped);
            }

            /// <summary>
            /// pause does nothing in this stub, whereas the Windows Media Player control pauses
            /// playback and reports the paused state.
            /// </summary>
            public void pause()
            {
            }
        }
    }
}
