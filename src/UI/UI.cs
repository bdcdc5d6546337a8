/*
 * Connects a page hosted in a browser control to the Windows side of the app. JavaScript gives the
 * page methods for files, the registry, processes, downloads, dialogs, sleep control and window
 * state. Many of these methods hand off to FileSystem, Network or the owning HTMLForm. It sends
 * results and events back to the page through call, which builds a script call from
 * JSON-serialized arguments and runs it in the browser's first frame. IsLoaded is set by setLoaded
 * and cleared in OnClosing, and it decides whether calls made from other threads reach the page at
 * all. Menu matches key combinations against the shortcut keys of its items.
 */
using mshtml;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Threading;
using System.Drawing;
using System.Media;
using System.Security.Cryptography;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;
using System.ComponentModel;
using static VALSANO.Network;
using VALSANO.Utils;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace VALSANO.UI
{
    /// <summary>
    /// ComVisible exposes the public members to COM. The fields below gate calls into the page and
    /// track the cursor state and the sleep state.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class JavaScript:Minion, IDelegate
    {
        /// <summary>
        /// False until setLoaded runs, and false again after OnClosing. While it is false, call
        /// drops any request made from a thread other than the browser's.
        /// </summary>
        public bool IsLoaded = false;
        public bool IsBusy = false;
        private Network network = null;
        /// <summary>
        /// Holds the execution state returned by the first preventSleep call since the last
        /// successful allowSleep. Zero means nothing is saved.
        /// </summary>
        private uint lastThreadExecutionState = 0;
        public JavaScript(HTMLForm creator, string appName = "", string appVersion = "") : base(creator)
        {
            network = new Network(appName, appVersion, this);
            // ServicePointManager settings apply to the whole process, not just this Network
            // instance: TLS 1.2 only, Expect: 100-continue on, and up to 100 connections per
            // endpoint.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 100;
        }
        public void ExportDebugData()
        {
            call("help_exportDebugData", creator.getLog());
        }
        public void log(string str, string type = null)
        {
            call("log", str, type);
        }
        /// <summary>
        /// Cancels bubbling and the default action of wheel events while Ctrl is held, and returns
        /// false for them; any other wheel event passes through with true.
        /// </summary>
        private static bool OnMousewheel(IHTMLEventObj pEvtObj)
        {
            if (pEvtObj.ctrlKey)
            {
                pEvtObj.cancelBubble = true;
                pEvtObj.returnValue = false;
                return false;
            }
            return true;
        }
        public void OnClosing(object sender, FormClosingEventArgs e)
        {
            // The null literal binds to the object[] overload, not the single-object one, so this
            // runs onQuit(); with no arguments.
            call("onQuit", null);
            IsLoaded = false;
            network.CancelAllDownloads();
        }
        public object call(string name, object arg)
        {
            object[] args = { arg };
            return call(name, args);
        }
        public object call(string name, object arg1, object arg2)
        {
            object[] args = { arg1, arg2 };
            return call(name, args);
        }
        /// <summary>
        /// On the browser's thread, builds name(arg1,arg2,...); with each argument run through
        /// toJSON and starts it in the first frame without waiting. For example, call("log", "hi",
        /// null) runs log("hi",null);. From another thread it re-enters itself through BeginInvoke,
        /// but only while IsLoaded is true; otherwise nothing happens. Neither branch waits, so the
        /// value returned is whatever result holds at that moment, normally null. Any exception
        /// during dispatch is swallowed.
        /// </summary>
        public object call(string name, object[] args = null)
        {
            object result = null;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            try
            {
                if (!((HTMLForm)creator).browser.InvokeRequired)
                {
                    var frameIdentifiers = ((HTMLForm)creator).browser.GetBrowser().GetFrameIdentifiers();
                    var frame = ((HTMLForm)creator).browser.GetBrowser().GetFrame(frameIdentifiers[0]);
                    var execScript = name + "(";
                    if (args != null) {
                        for (int i = 0; i < args.Length; i++)
                        {
                            if(i > 0) {
                                execScript += ",";
                            }
                            // JavaScriptSerializer quotes and escapes strings and writes null as
                            // null, so each argument can be pasted straight into script text.
                            execScript += toJSON(args[i]);
                        }
                    }
                    execScript += ");";
                    frame.EvaluateScriptAsync(execScript);
                }
                else if (IsLoaded)
                {
                    ((HTMLForm)creator).browser.BeginInvoke(new Action(() => {
                        result = call(name, args);
                    }));
                }
            }
            catch (Exception e)
            {

            }

            return result;
        }
        public void alert(string str)
        {
            MessageBox.Show(str, "Alert pop-up");
        }
        public bool preventSleep(string reason)
        {
            // Asks Windows to keep the system awake until the state is reset. The call returns the
            // previous state, and the code treats zero as failure.
            uint previousThreadExecutionState = Native.SetThreadExecutionState(
                ExecutionState.ES_CONTINUOUS | ExecutionState.ES_SYSTEM_REQUIRED
                );
            // Only the state from before the first request is kept. A later call would return the
            // awake state set by the earlier call, and that must not overwrite the saved one.
            if (lastThreadExecutionState == 0)
            {
                lastThreadExecutionState = previousThreadExecutionState;
            }

            return previousThreadExecutionState != 0;
        }
        public bool allowSleep()
        {
            // Having nothing saved counts as success. After a successful restore the saved state
            // is cleared, so the next preventSleep saves again; if the restore fails, the state
            // stays saved and a later call can retry.
            bool result = lastThreadExecutionState == 0;

            if (!result)
            {
                result = Native.SetThreadExecutionState(lastThreadExecutionState) != 0;
                if (result)
                {
                    lastThreadExecutionState = 0;
                }
            }

            return result;
        }
        public void appendToLog(string str)
        {
            ((HTMLForm)creator).log(str, "");
        }
        public void makeLoginItem(bool mode)
        {
            LoginLauncher.setLaunchAtLogin(mode);
        }
        public void notify(string title, string text, string data)
        {
            ((HTMLForm)creator).notify(title, text, data);
        }
        public string toBase64(string str)
        {
            return ((HTMLForm)creator).toBase64(str);
        }
        public string fingerprintFile(string path)
        {
            return FingerPrint.GetFileHash(path);
        }
        public void busy(bool mode)
        {
            // The cursor changes only when the mode actually flips: WaitCursor for true, Default
            // for false.
            if (mode != IsBusy)
            {
                Cursor.Current = mode ? Cursors.WaitCursor : Cursors.Default;
                IsBusy = mode;
            }
        }
        public string toJSON(object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }
        public object fromJSON(string str)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // For a JSON object, JavaScriptSerializer returns Dictionary<string, object>, which is
            // the type initialize and OnRunCommand cast the result to.
            return serializer.Deserialize<object>(str);
        }
        public string[] stringsFromJSON(string str)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Deserialize<string[]>(str);
        }
        public string getTheme()
        {
            string theme = ((HTMLForm)creator).GetWindowsThemeName();
            if (FileSystem.Debug)
            {
                Console.WriteLine("[UI] Retrieving theme: " + theme);
            }
            return theme;
        }
        public void setLoaded()
        {
            if (FileSystem.Debug)
            {
                Console.WriteLine("[UI] Loaded");
            }
            // Opens the gate that call checks before dispatching from other threads, then shows
            // the form.
            IsLoaded = true;
            ((HTMLForm)creator).Reveal();
        }
        public void initialize(string json)
        {
            if (FileSystem.Debug)
            {
                Console.WriteLine("[UI] Initialized");
            }

            // Adds settings, identifiers and firstLaunch from the form to the page's JSON object,
            // replacing any keys with the same names. A json that is not an object makes the cast
            // throw.
            Dictionary<string, object> data = (Dictionary<string, object>)fromJSON(json);
            data["settings"] = ((HTMLForm)creator).getSettings();
            data["identifiers"] = ((HTMLForm)creator).getIdentifiers();
            data["firstLaunch"] = ((HTMLForm)creator).isFirstLaunch();

            // The merged object is serialized here and again inside call, so the page function
            // receives a JSON string, not an object: {"a":1} arrives as onInit("{\"a\":1}");.
            object[] args = { toJSON(data) };
            call("onInit", args);

            try
            {
                // A missing "server" key, a value that is not a string, or a failure inside
                // StartServerTracking all lead to tracking being stopped instead.
                this.network.StartServerTracking((string)data["server"]);
            }
            catch (Exception e)
            {
                this.network.StopServerTracking();
            }
        }
        public void onBodyClick()
        {
            // When called from another thread, it re-posts itself to the browser's thread, so
            // CloseMenu runs on the thread that owns the browser.
            if (!((HTMLForm)creator).browser.InvokeRequired)
            {
                ((HTMLForm)creator).CloseMenu();
            }
            else
            {
                ((HTMLForm)creator).browser.BeginInvoke(new Action(() =>
                {
                    onBodyClick();
                }));
            }
        }
        public void storeSettings(string settings)
        {
            ((HTMLForm)creator).setSettings(settings);
        }
        public void OnSettings()
        {
            // Like onQuit, the null literal selects the array overload, so the page receives
            // openPreferences();.
            call("openPreferences", null);
        }
        public string getIPAddress()
        {
            return this.network.getIPAddress();
        }
        public bool download(string url, int id, string userData = "", int quantisation = 1)
        {
            return this.network.Download(url, id, userData, quantisation);
        }
        public bool downloadFile(string url, int id, string path, string name, string userData, int quantisation = 1)
        {
            return this.network.DownloadFile(url, id, path, name, userData, quantisation);
        }
        public bool downloadLargeFile(string drive, string url, int id, string path, string name, string userData)
        {
            return this.network.DownloadLargeFile(drive, url, id, path, name, userData);
        }
        public void cancelDownload(int id, string data)
        {
            this.network.CancelDownload(id, data);
        }
        public void cancelAllDownloads()
        {
            this.network.CancelAllDownloads();
        }
        public void stopServerTracking()
        {
            this.network.StopServerTracking();
        }
        /// <summary>
        /// Forwards the request's exported progress to the page's onDownloadProgress. Off the
        /// browser's thread this is dropped unless IsLoaded is true.
        /// </summary>
        public void OnNetworkDataProgress(AsyncRequestData data)
        {
            call("onDownloadProgress", data.exportProgress());
        }
        public void OnNetworkDataReceived(AsyncRequestData data)
        {
            if (FileSystem.Debug)
            {
                Console.WriteLine("[Downloaded]\n" + data.ToString());
            }
            call("onDownload", data.exportData());
        }
        public void OnServerReachabilityChanged(bool mode)
        {
            if (FileSystem.Debug)
            {
                Console.WriteLine("[Network] Calling " + (mode ? "onServerReachable" : "onServerUnreachable"));
            }
            // The null literal again selects the array overload, so the page gets
            // onServerReachable(); or onServerUnreachable(); with no arguments.
            call(mode ? "onServerReachable" : "onServerUnreachable", null);
        }
        public void showFile(string path)
        {
            if (FileSystem.Has(path))
            {
                // Explorer's /select, switch opens the containing folder with the item
                // highlighted. The path is expanded first, and nothing happens if it does not
                // exist.
                Process.Start("explorer", "/select, " + FileSystem.ExpandPath(path));
            }
        }
        public void openURL(string path)
        {
            // On .NET Framework, Process.Start with a single string uses the shell, so a URL opens
            // in its default handler.
            Process.Start(path);
        }
        public string runOwnCommand(string cmd, string args, bool elevated, float timeout, string data, string id)
        {
            // Resolves the command under the resource bin folder, with forward slashes turned into
            // backslashes: "tools/x.exe" becomes ResPath\bin\tools\x.exe.
            return runCommand(Path.Combine(FileSystem.ResPath, "bin", cmd.Replace("/", "\\")), args, elevated, timeout, data);
        }
        public string runCommand(string cmd, string args, bool elevated, float timeout, string data)
        {
            // Escapes each argument for Windows command-line quoting. Backslashes in front of a
            // quote are doubled and the quote gets a backslash, so a"b becomes a\"b. Trailing
            // backslashes are doubled, so C:\dir\ becomes C:\dir\\ and the closing quote added
            // below is not escaped.
            string[] array = stringsFromJSON(args).Select(arg => Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", @"$1$1")).ToArray();
            // Wraps every argument in quotes and separates them with spaces: ["a b","x"] becomes
            // "a b" "x".
            args = "\"" + string.Join("\" \"", array) + "\"";
            string response = "";

            // Empty data runs the command synchronously and returns its output, with null or empty
            // output becoming "{}". Otherwise the command is queued with data attached, and "" is
            // returned at once.
            if (data.Length == 0)
            {
                response = FileSystem.Run(cmd, args, elevated, timeout);
                if (response == null || response.Length == 0)
                {
                    response = "{}";
                }
            }
            else //Queued command
            {
                // The outcome of a queued command is not part of this method's return value.
                FileSystem.AsyncRun(cmd, args, data);
            }

            return response;
        }
        public string launch(string cmd)
        {
            string args = "";
            bool verbose = false;
            // An .msi file is launched through msiexec: "C:/a/b.msi" becomes msiexec with /i
            // "C:\a\b.msi".
            if (Path.GetExtension(cmd).ToLower() == ".msi")
            {
                args = "/i \"" + cmd.Replace("/", "\\") + "\"";
                cmd = "msiexec";
            }
            return FileSystem.Run(cmd, args, verbose);
        }
        public string isRunning(string name)
        {
            string res = "";
            // GetProcessesByName takes the name without the .exe extension. Only the first match's
            // path is returned; the result is "" when there is no match or reading the path
            // throws.
            Process[] processes = Process.GetProcessesByName(name);
            if (processes.Length > 0)
            {
                try
                {
                    res = Functions.GetProcessPath(processes[0]);
                }
                catch (Exception e)
                {

                }
            }
            // Disposes every Process returned, including the one whose path was read.
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            return res;
        }
        public void OnRunCommand(Message msg)
        {
            // Expects the first answer to be a JSON object with code and text keys. Those two
            // values and the message's UserData become the three arguments of onRunCommand.
            Dictionary<string, object> d = (Dictionary<string, object>)fromJSON(msg.GetAnswer(0));
            object[] args = { d["code"], d["text"], msg.UserData };
            call("onRunCommand", args);
        }
        public void OnFileOperation(Message msg)
        {
            call("onFileOperation", msg.GetJSON());
        }
        private string formatPaths(List<string> files)
        {
            return formatPaths(files.ToArray());
        }
        private string formatPaths(string[] files)
        {
            // Joins with | and turns backslashes into forward slashes: C:\a and C:\b become
            // "C:/a|C:/b".
            return string.Join("|", files).Replace("\\", "/");
        }
        public bool isDirectory(string path)
        {
            return FileSystem.IsDirectory(path);
        }
        public bool hasFile(string path)
        {
            return FileSystem.Has(path);
        }
        public bool preparePath(string path)
        {
            return FileSystem.PrepareFile(path);
        }
        public bool deleteFile(string path)
        {
            return FileSystem.Delete(path);
        }
        public void deleteFilesAsync(string files, string data)
        {
            FileSystem.AsyncDelete(stringsFromJSON(files), data);
        }
        public bool copyFile(string src, string dst)
        {
            return FileSystem.Copy(src, dst);
        }
        public void copyFilesAsync(string paths, string data)
        {
            FileSystem.AsyncCopy(stringsFromJSON(paths), data);
        }
        public bool moveFile(string src, string dst)
        {
            return FileSystem.Move(src, dst);
        }
        public void moveFilesAsync(string paths, string data)
        {
            FileSystem.AsyncMove(stringsFromJSON(paths), data);
        }
        public string readFile(string path)
        {
            return FileSystem.Read(path);
        }
        public bool writeFile(string str, string dst)
        {
            return FileSystem.Write(str, dst);
        }
        public void writeFileAsync(string str, string dst)
        {
            FileSystem.AsyncWrite(str, dst);
        }
        public string zipFile(string src, string dst = null)
        {
            return FileSystem.Zip(src, dst);
        }
        public string unzipFile(string src, string dst = null)
        {
            return FileSystem.Unzip(src, dst);
        }
        public void unzipFileAsync(string paths, string data)
        {
            FileSystem.AsyncUnzip(stringsFromJSON(paths), data);
        }
        public void createShortcut(string src, string dst, string icon)
        {
            FileSystem.CreateShortcut(src, dst, icon);
        }
        public string cacheFile(string path)
        {
            return FileSystem.Cache(path);
        }
        public void cacheFilesAsync(string paths, string data)
        {
            FileSystem.AsyncCache(stringsFromJSON(paths), data);
        }
        public void hideFile(string path)
        {
            FileSystem.Hide(path);
        }
        public string getDrives()
        {
            // Builds the JSON by hand. Each drive keeps only the part before its colon, so "C:\"
            // gives {"path":"C","name":"C:"}.
            DriveInfo[] drives = DriveInfo.GetDrives();
            string[] response = new string[drives.Length];
            string json = "";

            for (int i = 0; i < drives.Length; i++)
            {
                if (i > 0)
                {
                    json += ",";
                }

                string driveName = drives[i].Name;
                driveName = driveName.Substring(0, driveName.IndexOf(":"));
                string displayName = driveName + ":";

                json += "{ \"path\":\"" + driveName + "\", \"name\":\"" + displayName + "\" }";
            }

            return "[" + json + "]";
        }
        public string getApplicationsDrive()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // "C:\Program Files" becomes {"path":"C"}.
            path = path.Substring(0, path.IndexOf(":"));
            return "{ \"path\":\"" + path + "\" }";
        }
        public string pathToCacheFolder(string path)
        {
            if (path == null)
            {
                path = "";
            }
            return FileSystem.PathToApplicationCacheFolder(path);
        }
        public string pathToSupportFolder(string path, bool user = false)
        {
            if (path == null)
            {
                path = "";
            }
            if (user)
            {
                return FileSystem.PathToUserSupportFolder(path);
            }
            return FileSystem.PathToApplicationSupportFolder(path);
        }
        public string pathToTempFolder(string path)
        {
            if (path == null)
            {
                path = "";
            }
            return FileSystem.PathToApplicationTempFolder(path);
        }
        public string pathToResFolder(string path)
        {
            if (path == null)
            {
                path = "";
            }
            return FileSystem.PathToApplicationResFolder(path);
        }
        public void fingerprintPaths(string paths)
        {
            // Hashing runs on a BackgroundWorker thread. Because of that, the final call goes
            // through BeginInvoke and reaches the page only while IsLoaded is true.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs e) {
                string[] pathsArray = (string[])e.Argument;
                string[] allFiles = null;
                for(int i = 0; i < pathsArray.Length; i++)
                {
                    // Lists each root to depth 1 and appends the files in input order. Roots that
                    // yield no files add nothing.
                    string[] files = FileSystem.GetFiles(pathsArray[i], "*", 1);
                    if(files != null && files.Length > 0)
                    {
                        if(allFiles == null)
                        {
                            allFiles = files;
                        }
                        else
                        {
                            allFiles = allFiles.Concat(files).ToArray();
                        }
                    }
                }

                string pathsResp = ""; 
                string hashesResp = "";

                // Both strings list entries in the same order, so the nth path matches the nth
                // hash. With no files, onFingerPrinting receives two empty strings.
                if (allFiles != null && allFiles.Length > 0) {
                    List<string> hashes = new List<string>();
                    pathsResp = formatPaths(allFiles);
                    for (int i = 0; i < allFiles.Length; i++) {
                        hashes.Add(FingerPrint.GetFileHash(allFiles[i])); 
                    }
                    hashesResp = formatPaths(hashes);
                }

                call("onFingerPrinting", pathsResp, hashesResp);
            } );
            
            bw.RunWorkerAsync(stringsFromJSON(paths));
        }
        public string getFiles(string path, string search = "*", int depth = 0, bool fingerprint = false)
        {
            string json = "[]";
            string regExp = "";
            if (search[0] != '*')
            {
                regExp = search
                    .Replace(".", @"\.")
                    .Replace("/", @"\\")
                    .Replace("*", ".*");
                search = "*";
            }

            string[] files = FileSystem.GetFiles(path, 
                FileSystem.ExpandPath(search),
                regExp,
                depth);

            if (files != null && files.Length > 0)
            {
                // Paths are returned with forward slashes. No matches give "[]".
                for(int i = 0; i < files.Length; i++)
                {
                    files[i] = files[i].Replace("\\", "/");
                }
                json = toJSON(files);
            }

            return json;
        }
        public string getDirectories(string path, string search = "*", int depth = 0)
        {
            string json = "[]";
            string[] files = FileSystem.GetFolders(path);

            if (files != null && files.Length > 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string filesPath = files[i].Replace("\\", "/");
                    // Folder paths get forward slashes and a trailing slash: "C:\Users" becomes
                    // "C:/Users/".
                    if(filesPath[filesPath.Length - 1] != '/')
                    {
                        filesPath += "/";
                    }
                    files[i] = filesPath;
                }

                json = toJSON(files);
            }

            return json;
        }
        public bool extractIcon(string src, string dst)
        {
            bool res = false;
            Lib.IconExtractor iconExtractor = new Lib.IconExtractor(src);

            if (iconExtractor.Count > 0)
            {
                // Chooses the widest image under 100 px. From sizes 16, 32, 48 and 256 it picks
                // 48; if none is under 100, index 0 is kept.
                Icon[] icons = Lib.IconUtil.Split(iconExtractor.GetIcon(0));//Looks for most apropiate size which will be scaled down anyway
                int largestIconId = 0;
                int largestIconWidth = 0;
                for (int i = 0; i < icons.Length; i++)
                {
                    if (icons[i].Width > largestIconWidth && icons[i].Width < 100)
                    {
                        largestIconId = i;
                        largestIconWidth = icons[i].Width;
                    }
                }

                FileSystem.PrepareFile(dst);
                string tmp_icon = FileSystem.PathToApplicationTempFolder("icon.ico");

                // Writes the chosen icon to a temp .ico and reads it back with the WPF
                // IconBitmapDecoder, which supplies the BitmapFrame that PngBitmapEncoder needs.
                using (FileStream iconStream = new FileStream(tmp_icon, FileMode.Create))
                {
                    icons[largestIconId].Save(iconStream);
                }

                using (Stream iconStream = new FileStream(tmp_icon, FileMode.Open))
                {
                    IconBitmapDecoder ibd = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    // Every frame writes to the same dst + ".png" with FileMode.Create, so the
                    // file ends up holding the last frame decoded. The method returns true once at
                    // least one frame has been written.
                    foreach (BitmapFrame frame in ibd.Frames)
                    {
                        var height = frame.PixelHeight;
                        var bitDepth = frame.Thumbnail.Format.BitsPerPixel;

                        using (Stream stream = new FileStream(dst + ".png", FileMode.Create))
                        {
                            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                            pngBitmapEncoder.Frames.Add(frame);
                            pngBitmapEncoder.Save(stream);
                        }
                        res = true;
                    }
                }
            }
            return res;
        }
        public long fileSize(string path)
        {
            long result = 0;
            // A file yields its length. A directory yields the sum of the file lengths that
            // GetFiles returns, skipping files whose length throws. A path that does not exist
            // yields 0.
            path = FileSystem.ExpandPath(path);
            if (FileSystem.Has(path))
            {
                if (!FileSystem.IsDirectory(path))
                {
                    FileInfo fi = new FileInfo(path);
                    result = fi.Length;
                }
                else
                {
                    foreach (var file in FileSystem.GetFiles(path, "*"))
                    {
                        FileInfo fi = new FileInfo(file);
                        try
                        {
                            result += fi.Length;
                        }catch(Exception e)
                        {

                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// isAlias, isSymbolicLink and isFileQuarantined return false for every path.
        /// </summary>
        public bool isAlias(string path)
        {
            return false;
        }
        public bool isSymbolicLink(string path)
        {
            return false;
        }
        public bool isFileQuarantined(string path)
        {
            return false;
        }
        public string encrypt(string str, bool global = false)
        {
            return FileSystem.Encrypt(str, global);
        }
        public string decrypt(string str, bool global = false)
        {
            return FileSystem.Decrypt(str, global);
        }
        public string chooseFiles(string filters = "", string text = "Open File ...", bool multi = false)
        {
            // Invoke shows the dialog on the browser's thread and blocks until it closes, so the
            // selection is ready when the loop below runs.
            string[] files = (string[])((HTMLForm)creator).browser.Invoke(new Func<string[]>(() => {
                return FileSystem.Choose(filters, text, multi);
            }));
            
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = files[i].Replace("\\", "/");
            }
            return toJSON(files);
        }
        public string chooseFolders(string text = "Open File ...", bool multi = false)
        {
            string[] files = (string[])((HTMLForm)creator).browser.Invoke(new Func<string[]>(() => {
                return FileSystem.ChooseFolders(text, multi);
            }));
            // Folder paths are returned with forward slashes and a trailing slash, the same as in
            // getDirectories.
            for (int i = 0; i < files.Length; i++)
            {
                string tmp = files[i].Replace("\\", "/");
                if(tmp[tmp.Length - 1] != '/')
                {
                    tmp += "/";
                }
                files[i] = tmp;
            }
            return toJSON(files);
        }
        public string saveFileAs(string contents, string filters = "", string name = "", string text = "Save File ...")
        {
            return ((string)((HTMLForm)creator).browser.Invoke(new Func<string>(() => {
                return FileSystem.SaveAs(contents, filters, name, text);
            }))).Replace("\\", "/");
        }
        public void hideWindow()
        {
            // When called from another thread, it re-posts itself to the browser's thread;
            // showWindow works the same way.
            if (!((HTMLForm)creator).browser.InvokeRequired)
            {
                ((HTMLForm)creator).setVisible(false);
            }
            else
            {
                ((HTMLForm)creator).browser.BeginInvoke(new Action(() =>
                {
                    hideWindow();
                }));
            }
        }
        public void showWindow()
        {
            if (!((HTMLForm)creator).browser.InvokeRequired)
            {
                ((HTMLForm)creator).setVisible(true);
            }
            else
            {
                ((HTMLForm)creator).browser.BeginInvoke(new Action(() =>
                {
                    showWindow();
                }));
            }
        }
        public bool isWindowVisible()
        {
            return ((HTMLForm)creator).isVisible();
        }
        public string readRegistry(string key, string property, bool user = false)
        {
            // user selects HKEY_CURRENT_USER instead of HKEY_LOCAL_MACHINE. A missing key or value
            // gives "", and any other value is returned through ToString, so a DWORD comes back as
            // decimal text.
            RegistryKey baseKey = user ? Registry.CurrentUser : Registry.LocalMachine;
            RegistryKey subKey = baseKey.OpenSubKey(key);

            object tmp = subKey == null ? null : subKey.GetValue(property);
            subKey?.Close();
            if (tmp == null)
            {
                return "";
            }
            return tmp.ToString();
        }
        public void writeRegistry(string key, string property, string value, bool user = false)
        {
            RegistryKey baseKey = user ? Registry.CurrentUser : Registry.LocalMachine;
            // Opens the key writable and creates it if it is missing. Passing a string to SetValue
            // stores a REG_SZ value.
            RegistryKey subKey = baseKey.OpenSubKey(key, true);
            if (subKey == null)
            {
                subKey = baseKey.CreateSubKey(key);
            }
            if (subKey != null)
            {
                subKey.SetValue(property, value);
                subKey.Close();
            }
        }
        public void deleteRegistry(string path, string key, bool user = false)
        {
            RegistryKey baseKey = user ? Registry.CurrentUser : Registry.LocalMachine;
            // Removes the subtree named key below path. A missing path does nothing, but
            // DeleteSubKeyTree throws ArgumentException when key itself does not exist.
            RegistryKey subKey = baseKey.OpenSubKey(path, true);
            if (subKey != null)
            {
                subKey.DeleteSubKeyTree(key);
                subKey.Close();
            }
        }
        public void setURLEventsEnabled(bool mode)
        {
            ((HTMLForm)creator).setURLEventsEnabled(mode);
        }
        public void OnContextMenu(object sender, HtmlElementEventArgs e)
        {
            // Setting ReturnValue to false cancels the browser's default context menu.
            e.ReturnValue = false;
        }
        public void showContextMenu(bool force)
        {

        }
        public void setDockIconVisible(bool mode)
        {

        }
        public void setStatusItemEnabled(bool mode)
        {
            ((HTMLForm)creator).setStatusItemEnabled(mode);
        }
        public void setStatusItemImage(string name)
        {
            ((HTMLForm)creator).setStatusItemImage(name);
        }
        public void setStatusItemVisible(bool mode)
        {
            ((HTMLForm)creator).setStatusItemVisible(mode);
        }
    }
    /// <summary>
    /// Holds a source path, a destination path and a caller data string as public fields.
    /// </summary>
    public class JavaScriptUnzipData
    {
        public string Src;
        public string Dst;
        public string Data;

        public JavaScriptUnzipData(string src, string dst, string data)
        {
            Src = src;
            Dst = dst;
            Data = data;
        }
    }

    public class Menu : MenuStrip
    {
        /// <summary>
        /// Escape or Cancel closes the drop-down of every top-level item and returns false. Ctrl
        /// pressed alone, which arrives as ControlKey with the Control flag, is ignored. Alt
        /// pressed alone, which arrives as Menu with the Alt flag, is reported as handled without
        /// any action. Any other key is matched against the top-level items and their direct
        /// drop-down children, and the first match is clicked.
        /// </summary>
        public bool PerformActionForKeys(Keys key)
        {
            if (key == Keys.Cancel || key == Keys.Escape)
            {
                foreach (ToolStripMenuItem item in this.Items)
                {
                    item.HideDropDown();
                }
            }
            else if (key != (Keys.ControlKey | Keys.Control))
            {
                if (key == (Keys.Menu | Keys.Alt))
                {
                    return true;
                }
                foreach (ToolStripMenuItem item in this.Items)
                {
                    if (PerformItemActionForKeys(item, key))
                    {
                        return true;
                    }
                    foreach (ToolStripItem sub in item.DropDownItems)
                    {
                        if (PerformItemActionForKeys(sub, key))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool PerformItemActionForKeys(ToolStripItem item, Keys key)
        {
            bool res = false;
            // Items with empty text are skipped before the cast to ToolStripMenuItem. A match
            // requires a shortcut to be set and equal to the whole key value, modifiers included.
            if (item.Text.Length > 0)
            {
                var shortcut = ((ToolStripMenuItem)item).ShortcutKeys;
                if (shortcut != Keys.None && key.Equals(shortcut))
                {
                    item.PerformClick();
                    res = true;
                }
            }
            return res;
        }
    }
}
