/*
 * Checks whether a target packaged app can handle a custom URI: if it cannot, it installs the app
 * through the Store install manager; if it can, it offers to launch it. OnActivated runs the
 * check. A missing app sets bLoading and calls downloadApp, which starts the install for productID
 * and hooks StatusChanged and Completed to update the status texts through the Dispatcher. The
 * Start, Pause, Restart and Cancel buttons act on the same manager and productID and switch each
 * other's IsEnabled states. The launch button, enabled on completion, opens the URI in the target
 * package and shuts this window's application down on success.
 */
using LogsSpace;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.System;


namespace onePackageLoader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both the support query and the launch pass this family name, so only apps from that
        /// package are considered for the URI.
        /// </summary>
        private const string TargetPackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
        bool bLoading = false;
        private readonly Uri uri = new Uri("asusac:launch");
        private string productID = "9PM9DFQRDH3F";

        private string skuid = "0010";
        /// <summary>
        /// A single manager serves every install action, and Pause, Restart and Cancel name the
        /// install by productID.
        /// </summary>
        private AppInstallManager manager = new AppInstallManager();
        public MainWindow()
        {
            InitializeComponent();
        }

        public const int WM_USER = 0x400;

        /// <summary>
        /// Runs on each activation until the app is found missing, which starts the install. After
        /// that, bLoading stays true and later activations skip the query. While the app is
        /// available, the query repeats on every activation.
        /// </summary>
        protected override async void OnActivated(EventArgs e)
        {
            if (!this.bLoading)
            {
                var retWinget = await Launcher.QueryUriSupportAsync(this.uri, LaunchQuerySupportType.Uri, TargetPackageFamilyName);
                // Only Available counts as installed; every other status, such as a missing
                // package or no handler, starts the install.
                if (retWinget != LaunchQuerySupportStatus.Available)
                {
                    //install
                    this.bLoading = true;
                    downloadApp();

                    Status.Text = "We need to install :) " + retWinget.ToString();
                }
                else
                {
                    //go do the launch
                    LaunchTargetApp.IsEnabled = true;
                    Status.Text = "App is already Installed :)" + retWinget.ToString();
                }
            }
        }


        private async void LaunchTargetApp_Click(object sender, RoutedEventArgs e)
        {

            var options = new Windows.System.LauncherOptions();
            options.TargetApplicationPackageFamilyName = TargetPackageFamilyName;
            // The launch request is awaited so the process shuts down only after it succeeds.
            if (await Launcher.LaunchUriAsync(this.uri, options))
            {
                Application.Current.Shutdown();
            }
            else
            {
                Status.Text = "Launch failed :(";
            }

        }

        private void StatusChangedUpdate(TextBlock statusText, AppInstallItem app, object status)

        {

            // Dispatcher.Invoke runs the update on the window's thread, which the TextBlocks
            // belong to.
            this.Dispatcher.Invoke(() =>
            {

                AppInstallStatus installStatus = app.GetCurrentStatus();

                CancelStatus.Text = installStatus.InstallState.ToString();

                // Progress is shown as raw byte counts, for example 1048576 of 4194304.
                statusText.Text = "We are installing " + installStatus.BytesDownloaded.ToString() + " of " + installStatus.DownloadSizeInBytes.ToString();

            });



        }



        private void CompletedUpdate(TextBlock statusText, AppInstallItem app, object status)

        {
            this.Dispatcher.Invoke(() =>
            {

                statusText.Text = "Download is good.";
                LaunchTargetApp.IsEnabled = true;
            });
        }




        private void CancelDownloadtApp_Click(object sender, RoutedEventArgs e)

        {
            // After a cancel only Start stays enabled, so a new install has to go through
            // downloadApp again.
            RestartDownloadtApp.IsEnabled = false;

            PauseDownloadtApp.IsEnabled = false;

            CancelDownloadtApp.IsEnabled = false;

            StartDownloadtApp.IsEnabled = true;



            manager.Cancel(productID);


            this.Dispatcher.Invoke(() =>
            {
                CancelStatus.Text = "Cancel";

            });

        }



        private async void downloadApp()

        {

            // Arguments are the product ID, the SKU ID (empty here), repair and force use of
            // non-removable storage. The buttons below change only after this await returns the
            // install item.
            AppInstallItem item = await manager.StartAppInstallAsync(productID, "", true, false);


            StartDownloadtApp.IsEnabled = false;
            RestartDownloadtApp.IsEnabled = true;
            PauseDownloadtApp.IsEnabled = true;
            CancelDownloadtApp.IsEnabled = true;
            // Both handlers pass this.Status as the text to update, so progress and completion
            // share the main status line.
            item.StatusChanged += (AppInstallItem app, object obj) =>

            {

                 StatusChangedUpdate(this.Status, app, obj);

            };

            item.Completed += (AppInstallItem app, object obj) =>
          {

              CompletedUpdate(this.Status, app, obj);

          };

        }


        private void StartDownloadtApp_Click(object sender, RoutedEventArgs e)
        {
            downloadApp();
        }

        private void RestartDownloadtApp_Click(object sender, RoutedEventArgs e)
        {
            PauseDownloadtApp.IsEnabled = true;
            // Restart only re-enables Pause; the other buttons keep the states they had.
            manager.Restart(productID);


            this.Dispatcher.Invoke(() =>
            {
                CancelStatus.Text = "Restart";

            });
        }

        private void PauseDownloadtApp_Click(object sender, RoutedEventArgs e)
        {
            // Pause leaves every button state unchanged, so Restart stays enabled as the way to
            // resume.
            manager.Pause(productID);
            this.Dispatcher.Invoke(() =>
            {
                CancelStatus.Text = "Pause";

            });
        }
    }
}
