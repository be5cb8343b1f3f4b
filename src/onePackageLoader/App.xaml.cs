/*
 * Parses the command line at WPF startup into a mode, a product and two timeout counts, logs every
 * argument, and hands the chosen action to one AppInstallFunction instance. Only the install
 * action receives the two counts, which it uses as minute limits for its watchdog timer; the other
 * actions take just the product. The exit code of the process is set by whichever path ends the
 * app, not by this handler.
 */
using System;
using Windows.System;
using System.Windows;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using System.Timers;
using LogsSpace;

namespace onePackageLoader
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Held as a field so the object whose timer and install callbacks keep running after
        /// App_Startup returns stays referenced for the app's lifetime.
        /// </summary>
        AppInstallFunction appInstallFunction = new AppInstallFunction();

        logs mlog = new logs();
        
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // An empty mode, kept when no mode flag is given, falls to the default case below.
            string strMode = "";
            // Both limits count one-minute timer ticks in AppInstallFunction, so 2 means two
            // minutes, not seconds.
            int intFirstTimeout = 2;
            int intFinishTimeout = 15;

            AppInstallFunction.installProductNum ipn = AppInstallFunction.installProductNum.ArmouryCrate;

            if (e.Args.Length > 0)
            {
                // Every argument is echoed to the console and the log before parsing, so
                // misspelled or unknown flags still show up in the log.
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    Console.WriteLine("e.Args[" + Convert.ToString(i) + "] = " + e.Args[i]);
                    log("e.Args[" + Convert.ToString(i) + "] = " + e.Args[i]);
                }

                // Flags match exactly and case-sensitively, and unknown tokens are skipped; if
                // several mode flags appear, the last one wins, so '-pause -cancel' runs cancel.
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    if (e.Args[i] == "-install")
                    {
                        strMode = "install";
                    }
                    else if (e.Args[i] == "-cancel")
                    {
                        strMode = "cancel";
                    }
                    else if (e.Args[i] == "-restart")
                    {
                        strMode = "restart";
                    }
                    else if (e.Args[i] == "-pause")
                    {
                        strMode = "pause";
                    }
                    else if (e.Args[i] == "-launch")
                    {
                        strMode = "launch";
                    }
                    else if (e.Args[i] == "-window")
                    {
                        strMode = "window";
                    }
                    else if (e.Args[i] == "-product")
                    {
                        // When the flag is the last argument there is no value to read, and the
                        // default product is kept.
                        if (e.Args.Length > i + 1)
                        {
                            string Product = e.Args[i + 1];
                            if (Product.CompareTo("ArmouryCrate") == 0)
                            {
                                ipn = AppInstallFunction.installProductNum.ArmouryCrate;
                            }
                            else if (Product.CompareTo("AURACreator") == 0)
                            {
                                ipn = AppInstallFunction.installProductNum.AURACreator;
                            }
                            else if (Product.CompareTo("ArmouryCrateSE") == 0)
                            {
                                ipn = AppInstallFunction.installProductNum.ArmouryCrateSE;
                            }

                            // The value is consumed even when it names no known product, which
                            // leaves ipn at its previous value.
                            i++;
                        }
                    }
                    else if (e.Args[i] == "-firstTimeout")
                    {
                        if (e.Args.Length > i + 1)
                        {
                            // A non-numeric value makes Convert.ToInt32 throw inside the startup
                            // handler; '-firstTimeout 3 -finishTimeout 20' gives limits of 3 and
                            // 20 minutes.
                            intFirstTimeout = Convert.ToInt32(e.Args[i + 1]);

                            i++;
                        }
                    }
                    else if (e.Args[i] == "-finishTimeout")
                    {
                        if (e.Args.Length > i + 1)
                        {
                            intFinishTimeout = Convert.ToInt32(e.Args[i + 1]);

                            i++;
                        }
                    }
                }
            }

                log("mode = " + strMode);
            // Every mode except install and window shuts the app down itself; install keeps it alive
            // until a status callback, completion or the timer ends it, and window until it is closed.
            switch (strMode)
            {
                case "install":
                    // DownloadApp is async void, so this call returns at its first await, and any
                    // exception it raises later is not seen here.
                    appInstallFunction.DownloadApp(ipn, intFirstTimeout, intFinishTimeout);
                    break;
                case "cancel":
                    appInstallFunction.CancelDownloadtApp(ipn);
                    break;
                case "restart":
                    appInstallFunction.RestartDownloadtApp(ipn);
                    break;
                case "pause":
                    appInstallFunction.PauseDownloadtApp(ipn);
                    break;
                case "launch":
                    appInstallFunction.LaunchTargetApp(ipn);
                    break;
                case "window":
                    new MainWindow().Show();
                    break;
                default:
                    // Reached when no mode flag was recognised, ending the app with exit code 0.
                    Application.Current.Shutdown(0);
                    break;
            }
        }

        /// <summary>
        /// Forwards to this App's own logs instance, which is separate from the one held by
        /// AppInstallFunction.
        /// </summary>
        public void log(string msg)
        {
            mlog.log(msg);
        }
    }
}
