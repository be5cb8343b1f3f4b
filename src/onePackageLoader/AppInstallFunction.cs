/*
 * Drives store app installs through AppInstallManager for one of three products chosen by an enum,
 * mapping that value to a store product ID or to a package family name. Install starts a
 * one-minute System.Timers.Timer watchdog, then starts the store request and subscribes to the
 * returned item's StatusChanged and Completed events. A status mapped to a nonzero code,
 * completion, or the watchdog each end the process with their own exit code. Cancel, restart,
 * pause and launch each make one call and then shut down with code 0. The tick counter, the two
 * limits and the first-bytes flag are shared between the timer thread and the install callbacks.
 */
using System;
using System.Windows;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using System.Timers;
using Windows.System;
using LogsSpace;

namespace onePackageLoader
{
    class AppInstallFunction
    {
        AppInstallManager manager = new AppInstallManager();

        /// <summary>
        /// Its Elapsed handler runs on a thread-pool thread, not on the UI thread.
        /// </summary>
        private Timer aTimer;
        /// <summary>
        /// One tick per minute, so timeoutCount reads as minutes waited.
        /// </summary>
        int timeoutInterval = 60000;
        int timeoutCount = 0;
        /// <summary>
        /// Both defaults are overwritten by DownloadApp's arguments before the timer starts.
        /// </summary>
        int firstMAXCount = 2;
        int finishMAXCount = 15;

        logs mlog = new logs();

        /// <summary>
        /// The launch URI; TranslateProductFamilyNameString replaces it for enum values 0 and 2 and
        /// leaves it unchanged for value 1.
        /// </summary>
        Uri uri = new Uri("asusac:FirstLaunch");

        string TargetPackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
        
        /// <summary>
        /// Written by the status callback and read by the timer callback on another thread, hence
        /// volatile; once set to true it is never reset.
        /// </summary>
        volatile bool isFirstBytesDownloaded = false;
        bool bLoading = false;

        string productID = "9PM9DFQRDH3F";
        string skuid = "0010";
        

        /// <summary>
        /// Sets the limits and starts the watchdog before the store request, so time spent awaiting
        /// the request itself counts toward both limits; then it starts the install and attaches
        /// the handlers.
        /// </summary>
        public async void DownloadApp(installProductNum ipn, int firstTimeout = 2, int finishTimeout = 15)
        {
            firstMAXCount = firstTimeout;
            finishMAXCount = finishTimeout;
            
            log("[DownloadApp] firstTimeout = " + firstMAXCount.ToString() + ", finishTimeout = " + finishMAXCount.ToString());
            
            aTimer = new Timer();

            aTimer.Elapsed += new ElapsedEventHandler(installTimeut);

            aTimer.Interval = timeoutInterval;

            // Setting Enabled and calling Start both start the timer; AutoReset defaults to true,
            // so it keeps firing every minute until the process exits.
            aTimer.Enabled = true;
            
            aTimer.Start();

            log("[DownloadApp] Start Timer, timeout = " + (timeoutInterval * finishMAXCount).ToString() + " millisecond");

            log("[DownloadApp] Start Download");

            productID = TranslateProductIDString(ipn);
            log("[DownloadApp] productID = " + productID);
            // Passes an empty SKU id, repair set to true and no forcing of non-removable storage;
            // the await yields the AppInstallItem that is watched below.
            var install = await manager.StartAppInstallAsync(productID, "", true, false);

            // Both handlers are attached only after the item comes back; from then on the app
            // waits on these events and on the timer.
            install.StatusChanged += (app, obj) => StatusChangedUpdate(app, obj);
            install.Completed += (app, obj) => CompletedUpdate(app, obj);

            log("[DownloadApp] Finsh Download");
        }

        /// <summary>
        /// Maps each status change to an exit code, where 0 means keep waiting: Error with nothing
        /// downloaded gives 404, Error with every byte downloaded 2, Error part way 1,
        /// ReadyToDownload 13 and Canceled 1602. For example, Error at 5 of 10 MB gives 1.
        /// </summary>
        private void StatusChangedUpdate(AppInstallItem app, object status)
        {
            AppInstallStatus curStatus = app.GetCurrentStatus();

            log("PercentComplete = " + curStatus.PercentComplete.ToString());
            log("InstallState = " + curStatus.InstallState.ToString());
            log("ReadyForLaunch = " + curStatus.ReadyForLaunch.ToString());
            log("We are installing " + curStatus.BytesDownloaded + " of " + curStatus.DownloadSizeInBytes);

            int returnCode = 0;
            // The state is compared by its enum name as a string.
            if (curStatus.InstallState.ToString() == "Error")
            {
                log("InstallState = " + curStatus.InstallState.ToString());
                log("ErrorCode.Message = " + curStatus.ErrorCode.Message);

                if (curStatus.BytesDownloaded == 0)
                {
                    returnCode = 404;
                }
                else
                {
                    if (curStatus.BytesDownloaded == curStatus.DownloadSizeInBytes)
                    {
                        returnCode = 2;
                    }
                    else
                    {
                        if (curStatus.BytesDownloaded != curStatus.DownloadSizeInBytes)
                        {
                            returnCode = 1;
                        }
                    }
                }
            }
            else if (curStatus.InstallState.ToString() == "ReadyToDownload")
            {
                log("InstallState = " + curStatus.InstallState.ToString());

                returnCode = 13;
            }
            else if (curStatus.InstallState.ToString() == "Canceled")
            {
                returnCode = 1602;
            }

            // Any progress marks the first bytes as received, so the watchdog stops applying the
            // shorter first-bytes limit; this runs even when returnCode is nonzero.
            if (curStatus.BytesDownloaded > 0)
            {
                isFirstBytesDownloaded = true;
            }
            
            if (returnCode != 0)
            {
                log("Return code = " + returnCode.ToString());

                // Shutdown runs on the UI thread through the dispatcher, and Invoke blocks this
                // callback until the dispatcher has run it.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(returnCode));
            }
        }

        /// <summary>
        /// Every completion ends the app with 0 whatever its final state; that state is only
        /// logged.
        /// </summary>
        private void CompletedUpdate(AppInstallItem app, object status)
        {
            log("[CompletedUpdate] Receive Completed");
            AppInstallStatus curStatus = app.GetCurrentStatus();

            log(curStatus.InstallState.ToString());

            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(0));
        }

        /// <summary>
        /// An exception from Cancel is logged and still ends with code 0, so the exit code alone
        /// does not show whether the cancel succeeded.
        /// </summary>
        public void CancelDownloadtApp(installProductNum ipn)
        {
            try
            {
                log("[CancelDownloadtApp] Start");
                productID = TranslateProductIDString(ipn);
                log("[CancelDownloadtApp] productID = " + productID);
                manager.Cancel(productID);
                log("[CancelDownloadtApp] Finish");

                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(0));
            }
            catch (Exception err)
            {
                log("[CancelDownloadtApp] Exception : " + err.Message);
                log("[CancelDownloadtApp] Finish");

                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(0));
            }
        }

        /// <summary>
        /// Unlike cancel, an exception from Restart here, or from Pause below, is not caught before
        /// shutdown.
        /// </summary>
        public void RestartDownloadtApp(installProductNum ipn)
        {
            log("[RestartDownloadtApp] Start");
            productID = TranslateProductIDString(ipn);
            log("[RestartDownloadtApp] productID = " + productID);
            manager.Restart(productID);
            log("[RestartDownloadtApp] Finish");

            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(0));
        }

        public void PauseDownloadtApp(installProductNum ipn)
        {
            log("[PauseDownloadtApp] Start");
            productID = TranslateProductIDString(ipn);
            log("[PauseDownloadtApp] productID = " + productID);
            manager.Pause(productID);
            log("[PauseDownloadtApp] Finish");

            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(0));
        }

        /// <summary>
        /// Resolves the package family name, which also sets uri, then asks Windows to open uri
        /// only within that package; it logs whether the launch was accepted and exits with 0
        /// either way.
        /// </summary>
        public async void LaunchTargetApp(installProductNum ipn)
        {
            log("[LaunchTargetApp] PackageFamilyName = " + TargetPackageFamilyName);

            // Must run before uri is read below, because the translation also updates uri.
            TargetPackageFamilyName = TranslateProductFamilyNameString(ipn);

            LauncherOptions options = new LauncherOptions();

            options.TargetApplicationPackageFamilyName = TargetPackageFamilyName;
                                    
            bool bLaunch = await Windows.System.Launcher.LaunchUriAsync(uri, options);

            log("[LaunchTargetApp] Launch = " + bLaunch.ToString());

            Application.Current.Dispatcher.Invoke(() =>Application.Current.Shutdown(0));   
        }

        /// <summary>
        /// Any value outside the three enum members falls back to the same ID as value 0.
        /// </summary>
        private string TranslateProductIDString(installProductNum ipn)
        {
            string s = "";

            if(ipn == installProductNum.ArmouryCrate)
            {
                s = "9PM9DFQRDH3F";
            }
            else if(ipn == installProductNum.AURACreator)
            {
                s = "9MWZ3VLW5HBW";
            }
            else if(ipn == installProductNum.ArmouryCrateSE)
            {
                s = "9PB8M9T8Q1PK";
            }
            else
            {
                s = "9PM9DFQRDH3F";
            }

            return s;
        }

        /// <summary>
        /// Returns the family name and, as a side effect, replaces the uri field; value 1 leaves
        /// uri at whatever it held before.
        /// </summary>
        private string TranslateProductFamilyNameString(installProductNum ipn)
        {
            string s = "";
            if (ipn == installProductNum.ArmouryCrate)
            {
                s = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                uri = new Uri("asusac:AppXcjvwt98xxhjcy89nsyzg87vk5mx0ycvz:firstlaunch");
            }
            else if (ipn == installProductNum.AURACreator)
            {
                s = "B9ECED6F.AURACreator_qmba6cd70vzyy";
            }
            else if (ipn == installProductNum.ArmouryCrateSE)
            {
                s = "B9ECED6F.ArmouryCrateSE_qmba6cd70vzyy";
                uri = new Uri("asusac:AppXcw9bnpm0jtvhwjtgb8crypmvjsvjwdrr:firstlaunch");
            }
            else
            {
                s = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                uri = new Uri("asusac:AppXcjvwt98xxhjcy89nsyzg87vk5mx0ycvz:firstlaunch");
            }

            return s;
        }

        public void log(string msg)
        {
            mlog.log(msg);
        }
        
        /// <summary>
        /// Runs once per minute, and the finish limit is checked first. With the defaults of 2 and
        /// 15, reaching minute 2 with no bytes downloaded exits with 409; otherwise minute 15 exits
        /// with 408. Environment.Exit ends the process straight from the timer thread, without the
        /// dispatcher.
        /// </summary>
        public void installTimeut(Object source, ElapsedEventArgs e)
        {
            timeoutCount = timeoutCount + 1;

            mlog.log("[installTimeut] Have been waiting for " + timeoutCount.ToString() + " minutes");
            if (timeoutCount >= finishMAXCount)
            {
                mlog.log("[installTimeut] Install Timeout!!! ErrorCode 408");
                Environment.Exit(408);
            }
            // If the first limit is not below the finish limit, the finish check exits first, so
            // 409 is never returned.
            if (timeoutCount >= firstMAXCount)
            {
                if (!isFirstBytesDownloaded)
                {
                    mlog.log("[installTimeut] Download Timeout!!! ErrorCode 409");
                    Environment.Exit(409);
                }
            }
        }

        /// <summary>
        /// Backed by UInt16; the translate methods compare these numeric values.
        /// </summary>
        public enum installProductNum : UInt16
        {
            ArmouryCrate = 0,
            AURACreator = 1,
            ArmouryCrateSE = 2
        }
    }
}
