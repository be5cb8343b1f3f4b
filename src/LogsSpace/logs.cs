/*
 * Writes timestamped text lines to a per-instance .log file in a fixed subfolder of the
 * machine-wide application data folder. The constructor picks the file name, either given or built
 * from the caller's namespace, type and current time. It then calls init, which gets the folder
 * from GetTempPath (creating it on the way) and deletes any old file of that name. In
 * single-handle mode one StreamWriter is opened in init and kept until leave closes it; otherwise
 * log opens, appends to and closes the file on every call. Any failure clears mDebug, and after
 * that log writes nothing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace LogsSpace
{

    /// <summary>
    /// logs base class for using. create log file to disk and print log messages
    /// Only create already one log file, saving StreamWriter handle
    /// </summary>
    public class logs
    {
        string mPath;

        string mLogPath;

        System.IO.StreamWriter mSW;

        /// <summary>
        /// When true, init opens mSW once and log reuses it; when false, mSW stays null and each
        /// log call opens the file itself.
        /// </summary>
        bool mCreateHandleOne;//only one file create, use whole function

        string mName = "";

        string Project = "BRIVERIA\\ALL\\ACLoader";

        /// <summary>
        /// Gate for all writing: log returns at once while this is false. Failures in init or log
        /// set it false, and readLogConfig only ever sets it true.
        /// </summary>
        bool mDebug = true;

        public logs(string name, bool createOne)
        {

            mName = name;

            mCreateHandleOne = createOne;

            init();

        }

        /// <summary>
        /// GetFrame(1) is the method that called this constructor, so the log is named after that
        /// caller's declaring type plus a 14-digit yyyyMMddHHmmss stamp. mCreateHandleOne stays
        /// false here, so this instance uses per-call opening.
        /// </summary>
        public logs()
        {

            MethodBase methodInfo = new StackTrace().GetFrame(1).GetMethod();

            string strDate = DateTime.Now.ToString("yyyyMMddHHmmss");

            mName = methodInfo.DeclaringType.Namespace + "_" + methodInfo.DeclaringType.Name + "_" + strDate;

            init();

        }

        public void init()
        {

            mPath = GetTempPath();

            mLogPath = mPath + mName + ".log";

            try
            {
                // Deleting the old file makes each instance start a fresh log instead of appending
                // to an earlier one with the same name.
                if (File.Exists(mLogPath))
                {
                    System.IO.File.Delete(mLogPath);
                }
            }
            catch (Exception e)
            {

                log("file create fail=" + e.Message);
                this.mDebug = false;
                // After a failed delete no handle is opened and mDebug is already false, so later
                // log calls write nothing.
                return;

            }

            if (mCreateHandleOne)//create only one log file - saving handle to mSW
            {
                mSW = System.IO.File.AppendText(mLogPath);
                if (mSW == null)
                {
                    this.mDebug = false;
                }
            }

        }

        public bool CreateDirectoryRecursively(string path)
        {
            try
            {
                // Builds each prefix of the path in turn and creates it if missing. A drive part
                // such as C: gets a trailing backslash so Combine treats it as a root. A last part
                // containing a dot is taken as a file name and ends the walk early. For C:\A\B\
                // the split gives C:, A, B and an empty last part, which combines back to C:\A\B.
                // Any exception makes the method return false.
                string[] pathParts = path.Split('\\');
                for (int i = 0; i < pathParts.Length; i++)
                {
                    if ((i == 0) && pathParts[i].Contains(":"))
                    {
                        pathParts[i] = pathParts[i] + "\\";
                    }
                    else if ((i == pathParts.Length - 1) && pathParts[i].Contains("."))
                    {
                        return true;
                    }

                    if (i > 0)
                    {
                        pathParts[i] = Path.Combine(pathParts[i - 1], pathParts[i]);
                    }

                    if (!Directory.Exists(pathParts[i]))
                    {
                        Directory.CreateDirectory(pathParts[i]);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public void readLogConfig()
        {

            // Only the first line is read; the exact text file sets mDebug true. Any other text, a
            // missing file or a read error leaves mDebug as it was.
            string configPath = GetTempPath() + "briveria.cfg";

            if (!File.Exists(configPath))
            {
                return;
            }

            System.IO.StreamReader sr = null;

            try
            {

                sr = new System.IO.StreamReader(configPath);

                string value = sr.ReadLine();

                if (value != null && value.Length > 0)
                {
                    if (value.CompareTo("file") == 0)//only file
                    {
                        mDebug = true;
                    }
                }


            }
            catch (Exception)
            {

            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

        }


        public string GetTempPath()
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\";
            path = path + Project + "\\";
            CreateDirectoryRecursively(path);

            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            return path;
        }

        /// <summary>
        /// In per-call mode mSW is null, so this does nothing. In single-handle mode, a later log
        /// call fails to write to the closed writer, and its catch turns logging off.
        /// </summary>
        public void leave()
        {

            if (mSW != null)
            {
                mSW.Close();
            }

        }


        // Timer and Store events log through one instance from different threads, so calls are
        // serialized: two overlapping opens of the file would fail or overwrite each other.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void log(string msg)
        {

            if (mDebug == false)//debug stop
            {
                return;
            }

            if (mCreateHandleOne == true)//only one handle is crearted
            {

                try
                {

                    // {0:G} formats the time in the current culture's short date and long time
                    // pattern, followed by a colon and the message.
                    string fileLog = string.Format("{0:G}: {1}", DateTime.Now, msg);
                    mSW.WriteLine(fileLog);
                    // Flushing after every line puts the text on disk at once, even though the
                    // writer stays open.
                    mSW.Flush();

                }
                catch (Exception)
                {

                    // A write failure turns off all later logging for this instance; the message
                    // is not retried.
                    this.mDebug = false;

                }

            }
            else
            {

                System.IO.StreamWriter sw = null;

                try
                {

                    // The file is reopened and closed on every message, so it is not held open
                    // between calls.
                    sw = System.IO.File.AppendText(mPath + mName + ".log");

                    string fileLog = string.Format("{0:G}: {1}", DateTime.Now, msg);

                    sw.WriteLine(fileLog);

                }
                catch (Exception)
                {

                    this.mDebug = false;

                }
                finally
                {

                    if (sw != null)
                    {
                        sw.Close();
                    }

                }

            }

        }

    }

}
