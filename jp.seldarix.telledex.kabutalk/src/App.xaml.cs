/*
 * Runs the base WPF startup first, then creates MainWindow and shows it.
 */
using System.Windows;

namespace jp.seldarix.telledex.kabutalk
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
