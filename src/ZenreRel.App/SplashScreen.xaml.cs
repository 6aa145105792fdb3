using System.Windows;

namespace ZenreRel.App
{
    /// <summary>
    ///     Splash screen to be used while initializing the application.
    ///     Starting version shows loading status and progress.
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            txtVersion.Text = $"Version {Utilities.GetVersion()}";
        }

        public string Status
        {
            set
            {
                // During startup these setters are called on the UI thread, where Invoke runs
                // inline. The redraw paints the change even though the thread then sleeps.
                Dispatcher.Invoke(() =>
                {
                    lblStatus.Content = value;
                    Utilities.SynchronouslyRedraw(this);
                });
            }
        }

        public double Progress
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    pgbProgress.Value = value;
                    Utilities.SynchronouslyRedraw(this);
                });
            }
        }
    }
}
