/*
 * Keeps the sim's custom paint files in step with a paint server while the sim runs. The
 * constructor loads settings and remote endpoints, then starts four threads: a roster sync, a sync
 * of the user's own paints, an SDK poller and a local HTTP listener. The SDK poller sleeps five
 * seconds between passes. On joining a session it reads session info, and updateDrivers posts the
 * newly seen drivers to the fetch endpoint and queues the returned paints as PaintScheme entries,
 * which DownloadFiles starts in parallel; each completion moves or unpacks its file into the paint
 * folder and asks the sim to reload that car's textures. The drivers and schemes lists and the
 * flags updating, downloading and downloadingUserFiles are shared by all threads and keep a new
 * update from starting while one runs, and deleteFiles empties both lists when a session ends.
 * Settings persist in config.xml in the app data folder, and ConfigCat supplies endpoints and
 * switches.
 */
using Ionic.Zlib;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.ComponentModel;
using iRSDKSharp;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using ConfigCat.Client;
using System.Net.Http;
using TGASharpLib;
using System.Security.Permissions;

namespace BrideNix
{
    /// <summary>
    /// Window and engine in one class. Closing the window only hides it to the tray unless exiting
    /// is set, so the worker threads keep running; the process ends through the Exit menu item or
    /// through the Environment.Exit calls in the maintenance and version checks.
    /// </summary>
    public class Downloader : Form
    {
        /// <summary>
        /// One listener per process, since the field is static. The constructor starts it on the
        /// localhost prefix built from lport and hands it to clientListener; the Exit menu item and
        /// the version-check failure path close it.
        /// </summary>
        private static HttpListener listener = new HttpListener();
        /// <summary>
        /// Build number of this copy. checkUpdate compares it with each allownum in the version
        /// file and forces the update dialog only when allownum is larger and manual is yes.
        /// </summary>
        private int version_num = 2150;
        /// <summary>
        /// Display version shown on both version labels, sent in the version analytics ping and
        /// written into the saved logs.
        /// </summary>
        private string version = "B15";
        /// <summary>
        /// Window size to restore when the connection comes back. checkConnection stores the
        /// current size here before shrinking to the loading panel, and only while that panel is
        /// still hidden, so repeated failed checks keep the last working size.
        /// </summary>
        private int lastWidth = 400;
        /// <summary>
        /// Paired with lastWidth; the starting values match the collapsed 400x330 layout.
        /// </summary>
        private int lastHeight = 330;
        /// <summary>
        /// Set only by a "debug" command-line argument. It shows the driver and scheme grids and
        /// the log box, makes adjustHeight do nothing so the large layout stays, and is the only
        /// case in which the grids are refreshed.
        /// </summary>
        private bool debug_mode = false;
        private iRacingSDK sdk = new iRacingSDK();
        /// <summary>
        /// Session values read once on joining a session and sent with every fetch request in
        /// updateDrivers, together with night_mode, team_mode, the numbers flag and the user ID.
        /// </summary>
        private int league_id;
        private int league_season;
        private int series_id;
        /// <summary>
        /// TimeOfDay text from the session's weekend options, passed through unparsed as the night
        /// field of the fetch request.
        /// </summary>
        private string night_mode = "0";
        /// <summary>
        /// 1 means team racing. Then car, number, decal, spec and suit files are named
        /// _team_&lt;teamid&gt; instead of _&lt;userid&gt;, and fetched paints other than helmets
        /// are matched to drivers by team ID.
        /// </summary>
        private int team_mode = 0;
        /// <summary>
        /// SessionInfoUpdate counter last handed to updateDrivers. The SDK loop runs an update only
        /// when the counter differs from this, so -1 forces one after the SDK reconnects and
        /// btnRefresh resets it to force a fresh fetch.
        /// </summary>
        private int lastUpdate = -1;
        /// <summary>
        /// Website base for the help, dashboard and home links opened from the menu and labels.
        /// </summary>
        private string tpurl = "https://www.bridenix.com";
        private string tpurl2 = "http://paintbuilder.bridenix.com";
        /// <summary>
        /// AI roster name from the session, with quotes stripped; it also names the roster's folder
        /// under the rosters path. Empty means no AI roster, which keeps the collection step in
        /// updateDrivers from running.
        /// </summary>
        private string rosterName = "";
        /// <summary>
        /// Roster ID cut from rosterName, used as the id query for the hosted collection and
        /// collection-cars requests.
        /// </summary>
        private string rosterID = "";
        /// <summary>
        /// Reload a human driver's textures when the last of their pending files lands. AI files
        /// reload regardless of this flag.
        /// </summary>
        private bool autoRefresh = true;
        /// <summary>
        /// Delete downloaded files when a session ends (deleteFiles) and sweep the whole paint
        /// folder at startup and exit (deleteAllFiles).
        /// </summary>
        private bool autoDelete = true;
        /// <summary>
        /// Delete a driver's existing files before fetching, both in the pre-pass of updateDrivers
        /// and when a returned paint's destination already exists.
        /// </summary>
        private bool preDelete = true;
        /// <summary>
        /// Include the user's own car in the fetch list and in the pre-delete; when off, the user's
        /// local files are left as they are.
        /// </summary>
        private bool updateMine = true;
        /// <summary>
        /// NumStarters from the session, sent as maxcars when fetching the AI collection's cars.
        /// </summary>
        private int maxCars = 0;
        /// <summary>
        /// Count of AI entries found by updateDrivers in this session. The collection step runs
        /// only when it is above zero; leaving a session and the refresh button reset it.
        /// </summary>
        private int numAI = 0;
        /// <summary>
        /// LoadNumTextures from telemetry. A change during a session runs deleteFiles, emptying
        /// both lists so the next update fetches every driver again with the new numbers flag.
        /// </summary>
        private bool loadNumbers = false;
        /// <summary>
        /// Set once an AI roster's downloads have all finished, so later updates skip fetching the
        /// collection again. A newly seen AI driver clears it so the collection is fetched for that
        /// car.
        /// </summary>
        private bool rosterLoaded = false;
        /// <summary>
        /// True once getUserFiles has run, whether or not its request worked; it ends the
        /// processUserFiles loop. saveConfig clears it when sync is switched on.
        /// </summary>
        private bool userFiles_loaded = false;
        /// <summary>
        /// Marks a sync of the user's own paints in progress. While set, the SDK loop starts no
        /// driver update, completed downloads do not mark drivers, and the final completion empties
        /// the scheme list.
        /// </summary>
        private bool downloadingUserFiles = false;
        /// <summary>
        /// Whether config.xml had the sync option. When it is missing, saveConfig appends the
        /// option with false and sets this.
        /// </summary>
        private bool option_syncuser_found = false;
        /// <summary>
        /// Public IP fetched from ipUrl at startup and sent in the X-Forwarded-For header of each
        /// analytics request; empty if that fetch failed.
        /// </summary>
        private String userIP = "";
        /// <summary>
        /// In-memory copy of config.xml. loadConfig reads it, and saveConfig rewrites its values
        /// from the checkboxes and saves it.
        /// </summary>
        private XDocument config;
        /// <summary>
        /// False until loadConfig finishes. The checkbox handlers check it so that setting boxes
        /// from the file neither copies values back nor shows the Save button.
        /// </summary>
        private bool configLoaded = false;
        /// <summary>
        /// Sync-my-paints option from config. processUserFiles does work only while this is true
        /// and userFiles_loaded is false.
        /// </summary>
        private bool downloadUserFiles = false;
        /// <summary>
        /// While true, changes to .tga files whose names contain the user ID reload the user's car,
        /// and updateDrivers skips its pre-delete and its fetch. Leaving a session clears it.
        /// </summary>
        private bool paintingMode = false;
        private bool previousPMode = false;
        public string downloaderurl = "http://dl.bridenix.com/";
        public string downloaderCDN = "dl.bridenix.gg";
        /// <summary>
        /// HKCU Run key, opened writable in the constructor. The value saveConfig writes there
        /// holds the program path plus " min", which startup reads as a request to hide to the
        /// tray.
        /// </summary>
        private RegistryKey autoStart;
        /// <summary>
        /// Show Activity option; when on, the window is widened to show the log box.
        /// </summary>
        private bool showActivity;
        /// <summary>
        /// Grid data sources, bound only in debug mode. List&lt;T&gt; raises no change events, so
        /// the grids show list changes only after ResetBindings.
        /// </summary>
        private BindingSource bindingS = new BindingSource();
        private BindingSource bindingD = new BindingSource();
        /// <summary>
        /// Port of the local HTTP listener; the web builder sends its requests to localhost on this
        /// port.
        /// </summary>
        private int lport = 34034;
        /// <summary>
        /// Worker threads started by the constructor; both exit paths abort all four. A non-null
        /// sdk_thread is the sign that they were started.
        /// </summary>
        private Thread sdk_thread;
        private Thread rosters_thread;
        private Thread userfiles_thread;
        /// <summary>
        /// Sim customer ID of the user, loaded from config and updated from the session. It is 0
        /// until known, and it goes into file names, request queries and the ConfigCat user.
        /// </summary>
        public int userID = 0;
        /// <summary>
        /// Car index of the user's own car in the current session, used for texture reloads of the
        /// user's files.
        /// </summary>
        public int userCarIdx = 0;
        /// <summary>
        /// Car folder of the user's car; processRequest overwrites it with the folder returned for
        /// a builder upload.
        /// </summary>
        private string userCarDir = "";
        private Thread listener_thread;
        /// <summary>
        /// Remote switch read from ConfigCat; when true, loadConfigCat shows a maintenance message
        /// and ends the process.
        /// </summary>
        private bool downloaderDisabled = false;
        /// <summary>
        /// Watches the paint folder for .tga changes; set up by handlePaintingMode.
        /// </summary>
        private FileSystemWatcher watcher;
        /// <summary>
        /// Watches the .ini files of the data folder; set up by handleINIChanges.
        /// </summary>
        private FileSystemWatcher iracing_watcher;
        /// <summary>
        /// Endpoint defaults. loadConfigCat replaces each one with the remote value, which falls
        /// back to its own default, before any worker thread starts.
        /// </summary>
        private string fetchUrl = "https://fetch.bridenix.gg/fetch.php";
        private string ipUrl = "https://fetch.bridenix.gg/downloader-fetch/ip.php";
        private string collectionsUrl = "https://fetch.bridenix.gg/collections.php";
        private string collectionUrl = "https://fetch.bridenix.gg/collection.php";
        private string connectionUrl = "https://fetch.bridenix.gg/connectionCheck.php";
        private string versionUrl = "https://update.bridenix.gg/version.xml";
        private string pbCarDirectoryUrl = "https://bridenix.com/downloader/builderGetDir.php";
        private string fetchUserUrl = "https://fetch.bridenix.gg/fetch_user.php";
        private string fetchCollectionUrl = "https://fetch.bridenix.gg/fetch_collection.php";
        /// <summary>
        /// Help page opened when the version check fails.
        /// </summary>
        private string linkVersionError = "https://help.bridenix.com/kb/guide/en/what-do-these-bridenix-downloader-error-messages-mean-9WZ6bBdgQn/Steps/2461638,2461646";
        /// <summary>
        /// True while getCollections runs. The constructor sets it before starting the roster
        /// thread, so an .ini change during startup does not start a second sync.
        /// </summary>
        private bool gettingCollections;
        /// <summary>
        /// MaxDegreeOfParallelism for DownloadFiles, read from ConfigCat. ParallelOptions rejects 0
        /// and treats -1 as no limit.
        /// </summary>
        private int parallelDownloadsNum = 1;
        /// <summary>
        /// Page opened from the maintenance message box.
        /// </summary>
        private string downloaderDisabledUrl = "";
        private string collectionXML = "";
        /// <summary>
        /// Origins that may use the local listener. processRequest needs an exact string match with
        /// the request's Origin header, so an origin with a port number or a trailing slash does
        /// not match, and a request without the header is refused.
        /// </summary>
        public string[] originsAllowed = {"https://www.bridenix.com", "http://beta.bridenix.com","http://paintbuilder.bridenix.com", "https://paintbuilder.bridenix.com","https://www.paintbuilder.bridenix.com","https://paintbuilder-dev.bridenix.com","https://paintbuilder-prod.bridenix.com","http://localhost","http://127.0.0.1"};
        /// <summary>
        /// True while no session is joined. The SDK loop runs its join steps only when this is true
        /// and then clears it; the leave steps set it again.
        /// </summary>
        private bool notrunning;
        /// <summary>
        /// Set while updateDrivers builds and queues a batch. The SDK loop starts no new update
        /// while this, downloading or downloadingUserFiles is set.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Set by DownloadFiles when it starts transfers; cleared when the last pending scheme
        /// completes, or by deleteFiles.
        /// </summary>
        private bool downloading;
        /// <summary>
        /// Set before a deliberate shutdown, so Downloader_FormClosing lets the form close instead
        /// of hiding it.
        /// </summary>
        private bool exiting;
        /// <summary>
        /// True while in a session, set by the SDK loop or by a session parameter on a builder
        /// upload. Version checks, connection checks and .ini-triggered syncs are skipped while it
        /// is set, and version pings are sent only then.
        /// </summary>
        private bool iRacingRunning;
        /// <summary>
        /// Result of the last watchForUI call made by processRequest; reported in its JSON reply.
        /// </summary>
        private bool iRacingUIRunning;
        /// <summary>
        /// Drivers known in this session. updateDrivers adds only IDs that are not present yet, so
        /// each ID appears once. Unlike schemes, it is used without a lock.
        /// </summary>
        private List<Driver> drivers;
        /// <summary>
        /// Every file queued or written in this session. Entries with Downloaded false are pending
        /// downloads; entries with Downloaded true are files on disk that deleteFiles removes at
        /// session end. Additions and the completion handler lock on this list.
        /// </summary>
        private List<PaintScheme> schemes;
        private string currentID;
        /// <summary>
        /// Sum of CompressedSize over the pending batch, set by calculateTotalSize; the denominator
        /// of the progress percentage.
        /// </summary>
        private int totalSize;
        /// <summary>
        /// CompressedSize of the schemes completed since the batch began; calculateTotalSize resets
        /// it.
        /// </summary>
        private int totalDownloaded;
        /// <summary>
        /// Temp folder under app data. Downloads land here under the scheme ID before being
        /// unpacked or moved into the paint folder.
        /// </summary>
        private string temp_path;
        /// <summary>
        /// Starts as the Documents folder. The constructor appends the data folder and paint plus a
        /// trailing backslash, so every path below is built by plain concatenation.
        /// </summary>
        private string iracingPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
        /// <summary>
        /// Same start; the constructor turns it into Documents\&lt;datadir&gt;\airosters\. Each AI
        /// collection gets its own subfolder here.
        /// </summary>
        private string rostersPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
        /// <summary>
        /// Per-user app data folder holding config.xml, error.txt, output.txt and the temp folder.
        /// </summary>
        private string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\BrideNix Downloader\\";
        /// <summary>
        /// Name of the sim's folder under Documents. datadir.txt can name another one, which is
        /// used only if it exists.
        /// </summary>
        private string datadir = "iRacing";

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Log box. showOutput appends to it from any thread; its text is saved to output.txt on
        /// leaving a session and to the desktop by the save-output button.
        /// </summary>
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.DataGridView schemesGrid;
        private System.Windows.Forms.DataGridView driversGrid;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btn_save_output;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem statusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem launchBrideNixWebsiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Panel panelOptions;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cbPreDelete;
        private System.Windows.Forms.CheckBox cbAutoDelete;
        private System.Windows.Forms.CheckBox cbAutoStart;
        private System.Windows.Forms.GroupBox gbAdvanced;
        private System.Windows.Forms.CheckBox cbMyPaints;
        private System.Windows.Forms.CheckBox cbAutoRefresh;
        private System.Windows.Forms.Label lblAdvanced;
        private System.Windows.Forms.Label lblStatusWords;
        private System.Windows.Forms.Label lblMyPaints;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblDown;
        private System.Windows.Forms.CheckBox cbOutput;
        /// <summary>
        /// Connection re-check at a six-hour interval, outside sessions only; stopped on joining a
        /// session and restarted on leaving.
        /// </summary>
        private System.Windows.Forms.Timer updateTimer;
        /// <summary>
        /// Hides the window shortly after startup when the "min" argument is given.
        /// </summary>
        private System.Windows.Forms.Timer minimizeTimer;
        private System.Windows.Forms.Panel panelLoading;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Retries checkConnection every five seconds while offline.
        /// </summary>
        private System.Windows.Forms.Timer connectionTimer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblVersion2;
        private System.Windows.Forms.CheckBox cbSyncUser;
        /// <summary>
        /// Sends a version ping every four minutes while in a session.
        /// </summary>
        private System.Windows.Forms.Timer analyticsTimer;
        /// <summary>
        /// Re-Download Paints button, shown only while in a session.
        /// </summary>
        private System.Windows.Forms.Button btnRefresh;

        /// <summary>
        /// Startup order matters. The paths must be final before the folders, watchers and threads
        /// use them; loadConfig comes before loadConfigCat so the stored user ID keys the ConfigCat
        /// user; loadConfigCat comes before checkUpdate and the threads so they use the remote
        /// endpoints. loadConfigCat has no await, so Wait returns after it has finished.
        /// checkUpdate is async void and returns at its first await, so the threads start while the
        /// version check is still running.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        public Downloader()
        {
            // Registered first, so unhandled exceptions from the rest of startup and from the
            // worker threads reach MyHandler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
            InitializeComponent();
            // Kills any other process whose name contains the app's name, so only this copy
            // watches the paint folder and owns the listener port.
            checkRunning();

            try
            {
                // Opened writable because saveConfig adds or deletes the auto start value under
                // this key.
                autoStart = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            }
            catch (Exception e)
            {
                showOutput("Error reading Auto Start. " + e.ToString());
            }
            // Shown before the slow steps below so the window appears at once; the "min" argument
            // hides it again later through minimizeTimer.
            Show();

            // The timer itself sends pings only during a session.
            analyticsTimer.Enabled = true;
            // Collapsed layout: log, grids and save-output button hidden and the window sized to
            // 400x330; debug mode below enlarges it again.
            tbOutput.Visible = false;
            driversGrid.Visible = false;
            schemesGrid.Visible = false;
            btn_save_output.Visible = false;
            Width = 400;
            Height = 330;
            try
            {
                RegistryKey localKey;
                // The 64-bit registry view is opened on a 64-bit system, so the product name is
                // read from the native hive even in a 32-bit process.
                if (Environment.Is64BitOperatingSystem)
                {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                }
                // A missing key or value throws here, and the catch logs it.
                String value = localKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").GetValue("ProductName").ToString();
                showOutput("Operating System: "+value);
            }
            catch (Exception e) {
                showOutput("Unable to get Operating System. "+e.ToString());
            }
            lblVersion.Text = "Version: " + version;
            lblVersion2.Text = "Version: " + version;
            // First network check. On failure it shows the loading panel and starts
            // connectionTimer, which retries every five seconds until it succeeds; on success it
            // enables updateTimer.
            checkConnection();

            // datadir.txt is looked up relative to the working directory. Its first line, trimmed,
            // replaces datadir only when a folder of that name exists under Documents; for example
            // "iRacing Test" with a matching folder gives Documents\iRacing Test\paint\.
            if (File.Exists("datadir.txt"))
            {
                showOutput("Datadir exists");
                string text = File.ReadLines("datadir.txt").FirstOrDefault();
                text = text.Trim();
                if (Directory.Exists(iracingPath + text))
                {
                    datadir = text;
                    showOutput("datadir=" + datadir);
                }
            }

            // From here on both paths are final and end in a backslash, e.g.
            // Documents\iRacing\paint\ and Documents\iRacing\airosters\.
            iracingPath = iracingPath + datadir + "\\paint\\";
            rostersPath = rostersPath + datadir + "\\airosters\\";

            try
            {
                // The paint folder has to exist before deleteAllFiles lists it and the watcher is
                // pointed at it.
                if (!Directory.Exists(iracingPath))
                {
                    Directory.CreateDirectory(iracingPath);
                }
            }
            catch
            {
                 MessageBox.Show("Unable to create paint directories", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Application.Exit();
            }
            try
            {
                // The roster folder has to exist for getCollections to list and fill it.
                if (!Directory.Exists(rostersPath))
                {
                    Directory.CreateDirectory(rostersPath);
                }
            }
            catch
            {
                MessageBox.Show("Unable to create roster directory", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Application.Exit();
            }


            showOutput(iracingPath + Environment.NewLine);
            try
            {
                // config.xml, the logs and downloads in progress live under this folder.
                if (!Directory.Exists(appdata))

                {
                    Directory.CreateDirectory(appdata);
                }
                if (!Directory.Exists(appdata + "temp"))

                {
                    Directory.CreateDirectory(appdata + "temp");
                }
            }
            catch
            {
                MessageBox.Show("Unable create temp directory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                exiting = true;
                Application.Exit();
            }
            
            temp_path = appdata + "temp\\";
            schemes = new List<PaintScheme>();
            drivers = new List<Driver>();

            // GetCommandLineArgs includes the program path as its first element. Matching is exact
            // and case-sensitive, so only "debug" and "min" have an effect.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.Equals("debug"))
                {
                    showOutput("Debug Mode");
                    // Debug mode uses a large layout; adjustHeight does nothing from now on, so
                    // the later collapse steps leave it alone.
                    this.Width = 1195;
                    this.Height = 595;
                    debug_mode = true;
                    schemesGrid.Visible = true;
                    driversGrid.Visible = true;
                    tbOutput.Visible = true;
                    // Grids are bound to the live lists only in debug mode.
                    bindingS.DataSource = schemes;
                    schemesGrid.DataSource = bindingS;
                    bindingD.DataSource = drivers;
                    driversGrid.DataSource = bindingD;
                    lblDown.Text = "↑";
                    gbAdvanced.Visible = true;
                    btn_save_output.Visible = true;
                } else if (arg.Equals("min")) {
                    // "min" is the argument saveConfig writes into the auto start value; the timer
                    // hides the window on its first tick, after startup has finished.
                    minimizeTimer.Start();
                } 

            }
            // Shrinks the options panel and window by 135 pixels when connected; while offline the
            // loading panel layout is kept.
            if (!debug_mode && !panelLoading.Visible) {
                adjustHeight(-135);
            }
            // loadConfig may set userID, the Show Activity layout and the sync flag that decides
            // whether processUserFiles does anything.
            loadConfig();
            loadConfigCat().Wait();
            // A failure in the check ends the process; a newer required build also ends it after a
            // dialog.
            checkUpdate();

            showOutput("Last User ID: " + userID.ToString());
            try
            {
                // The IP is used only for analytics; a failure leaves userIP empty.
                WebClient webClient = new WebClient();
                userIP = webClient.DownloadString(ipUrl);
                showOutput("User IP: " + userIP);
            } catch (Exception e) {
                showOutput("Error getting IP: " + e.ToString());
            }
            sendAnalytics("app://localhost/version/" + version);
            // Removes paints left from an earlier run when auto delete is on, before any thread
            // starts writing new ones.
            deleteAllFiles();
            this.Refresh();


            
            gettingCollections = true;
            // Runs the roster sync once, off the UI thread.
            rosters_thread = new Thread(new ThreadStart(processRosters));
            rosters_thread.Start();

            // Pulls the user's own synced paints if that option is on; otherwise the thread ends
            // at once.
            userfiles_thread = new Thread(new ThreadStart(processUserFiles));
            userfiles_thread.Start();

            // Polls the sim and drives all session downloads.
            sdk_thread = new Thread(new ThreadStart(processSDK));
            sdk_thread.Start();

            // The listener thread blocks in GetContext and hands each request to the thread pool.
            listener.Start();
            listener.Prefixes.Add("http://localhost:" + lport.ToString() + "/");
            listener_thread = new Thread(new ThreadStart(clientListener));
            listener_thread.Start();
            // Watchers are set up last, once iracingPath and datadir are final.
            handlePaintingMode();
            handleINIChanges();
        }

        /// <summary>
        /// Sweeps every file under the paint folder and its subfolders when auto delete is on. With
        /// sync on, any path that contains the user ID as text is kept, a substring test: for user
        /// 123 both car_123.tga and car_41230.tga stay. Deletion errors are logged and the sweep
        /// goes on.
        /// </summary>
        public void deleteAllFiles()
        {
            bool del = true;
            if (autoDelete) {
                foreach (string f in Directory.GetFiles(iracingPath, "*.*", SearchOption.AllDirectories))
                {
                    del = true;
                    if (f.Contains(userID.ToString() ) && downloadUserFiles)
                    {
                        del = false;
                    }
                    if (del)
                    {
                        try {
                            File.Delete(f);
                        }
                        catch (Exception e) {
                            showOutput(e.ToString());
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the endpoint fields with remote ConfigCat values, each with its own default,
        /// for a user keyed by the current userID. It contains no await, so it finishes
        /// synchronously. parallelDownloadsCount has to be an integer string for Convert.ToInt32.
        /// If the kill switch is on, a maintenance box is shown, OK opens the maintenance page, and
        /// the process ends either way through Environment.Exit, which skips the form's closing
        /// handlers.
        /// </summary>
        private async Task loadConfigCat() {
           
            User configCatUser = new User(userID.ToString());
            IConfigCatClient client = ConfigCatClient.Get("YOUR-CONFIGCAT-SDK-KEY");
            client.SetDefaultUser(configCatUser);
            client.LogLevel = LogLevel.Info;
            fetchUrl = client.GetValue("fetchUrl", "https://fetch.bridenix.gg/fetch.php");
            ipUrl = client.GetValue("ipUrl", "https://fetch.bridenix.gg/ip.php");
            collectionsUrl = client.GetValue("collectionsUrl", "https://fetch.bridenix.gg/collections.php");
            collectionUrl = client.GetValue("collectionUrl", "https://fetch.bridenix.gg/collection.php");
            connectionUrl = client.GetValue("connectionUrl", "https://fetch.bridenix.gg/connectionCheck.php");
            versionUrl = client.GetValue("versionUrl", "https://update.bridenix.gg/version.xml");
            pbCarDirectoryUrl = client.GetValue("pbCarDirectoryUrl", "https://bridenix.com/downloader/builderGetDir.php");
            fetchUserUrl = client.GetValue("fetchUserUrl", "https://fetch.bridenix.gg/fetch_user.php");
            fetchCollectionUrl = client.GetValue("fetchCollectionUrl", "https://fetch.bridenix.gg/fetch_collection.php");
            linkVersionError = client.GetValue("linkVersionError", "https://blog.bridenix.com/bridenix-downloader-error-message-there-was-an-error-trying-to-verify-the-version-of-this-software/");
            parallelDownloadsNum = Convert.ToInt32(client.GetValue("parallelDownloadsCount", "1"));
            downloaderDisabled = Convert.ToBoolean(client.GetValue("downloaderDisabled",false));
            downloaderDisabledUrl = client.GetValue("downloaderDisabledUrl", "https://blog.bridenix.com/when-bridenix-downloader-is-down-for-maintenance/");
            if (downloaderDisabled) {
                if (DialogResult.OK == MessageBox.Show(this, "BrideNix Downloader is down for maintenance", "Maintenance", MessageBoxButtons.OK, MessageBoxIcon.Error))
                {
                    Process.Start(downloaderDisabledUrl);
                }
                    Environment.Exit(0);
            }

        }

        /// <summary>
        /// Thread body for the first roster sync. Later syncs come from .ini changes outside a
        /// session and from the updatecollections request.
        /// </summary>
        public void processRosters() {
            getCollections();
        }

        /// <summary>
        /// Thread body for syncing the user's own paints; it ends at once when sync is off at
        /// startup. getUserFiles sets userFiles_loaded even when its request fails, so the loop
        /// normally makes a single call.
        /// </summary>
        public void processUserFiles()
        {
            
            while (downloadUserFiles && !userFiles_loaded)
            {
                if (downloadUserFiles && !userFiles_loaded && !downloadingUserFiles)
                {
                    getUserFiles();
                }
            }

        }

        /// <summary>
        /// Logs an unhandled exception to the window and overwrites error.txt in the app data
        /// folder with a header and the exception text. Any failure while writing is swallowed, so
        /// the handler itself does not throw.
        /// </summary>
        public void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            
            try {
                Exception e = (Exception)args.ExceptionObject;                
                showOutput(e.ToString());
                // OpenOrCreate only makes sure the file exists, because FileMode.Truncate throws
                // on a missing file; the second stream then empties and rewrites it, so error.txt
                // holds only the latest exception.
                FileStream fs = new FileStream(appdata + "error.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                StreamWriter m_WriterStream = new StreamWriter(fs);
                m_WriterStream.Close();
                fs.Close();
                FileStream fs2 = new FileStream(appdata + "error.txt", FileMode.Truncate, FileAccess.Write);
                StreamWriter debug_log = new StreamWriter(fs2);
                debug_log.Write("BrideNix Output" + Environment.NewLine);
                debug_log.Write("Date/Time: " + DateTime.Now.ToString() + Environment.NewLine);
                debug_log.Write("============================================" + Environment.NewLine + Environment.NewLine);
                debug_log.Write(e.ToString());
                debug_log.Close();
                fs2.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True when any running process name contains iRacingUI as a substring; false when none
        /// does or when listing processes fails. processRequest calls it on every command, so the
        /// reply reflects the UI state at that moment.
        /// </summary>
        public bool watchForUI()
        {
            try
            {
                foreach (Process prog in Process.GetProcesses())
                {
                    if (prog.ProcessName.Contains("iRacingUI"))
                    {
                        return true;
                    }
                }
            }catch(Exception e) {
                showOutput("Error checking if UI running. "+e.ToString());
            }
                return false;
        }

        /// <summary>
        /// Runs on a watcher thread for each .ini change. It resyncs the collections only outside a
        /// session and when no sync is running; events that arrive while getCollections runs find
        /// gettingCollections set and are dropped.
        /// </summary>
        private void iRacingINIChanged(System.Object source, FileSystemEventArgs e)
        {
            if (!iRacingRunning && !gettingCollections)
            {
                showOutput("File: " + e.Name + " " + e.ChangeType.ToString());
                getCollections();
            }
        }

        /// <summary>
        /// Syncs the AI roster collections assigned to the user. It fetches the collection list,
        /// writes roster.json and a marker file holding the collection ID into a folder named after
        /// each collection, then removes marked folders the list no longer names. Folders without
        /// the marker are never touched. gettingCollections is set for the whole run and cleared at
        /// the end.
        /// </summary>
        public void getCollections()
        {
            gettingCollections = true;
            string response = "";
            bool passed = false;
            string[] directories = null;
            string[] loaded;
            try
            {
                // ServicePointManager settings are process-wide, so they apply to every later
                // WebClient and HttpWebRequest; assigning Tls12 alone limits connections to TLS
                // 1.2.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (WebClient webClient = new WebClient())
                {
     
                    // The user query is 0 until a user ID is known from config or from a session.
                    response = webClient.DownloadString(collectionsUrl + "?user="+userID.ToString());
                    // A reply that is not XML counts as a failed fetch.
                    XDocument.Parse(response);
                    passed = true;
                }
            }
            catch (Exception e)
            {
                showOutput("Unable to get list of Collections. "+e.ToString());
            }
            try
            {
                // Listed even when the fetch failed; the list is used only by the cleanup below.
                directories = Directory.GetDirectories(rostersPath, "*", SearchOption.TopDirectoryOnly);
            }
            catch (Exception)
            {
                    showOutput("Unable to get roster directories.");
            }
            if (passed)
            {
                // Only Collection elements count; each needs Name, RosterFile and ID children.
                IEnumerable<XElement> rosterCollections = XDocument.Parse(response).Descendants("Collection");
                if (rosterCollections.Count() > 0)
                {
                    showOutput(response);
                    // One slot per collection in list order. A skipped name leaves its slot null,
                    // and a failed download still records its path, so that folder is not removed.
                    loaded = new string[rosterCollections.Count()];
                    int i = 0;
                    foreach (XElement rosterCollection in rosterCollections)
                    {
                        // The name becomes a folder, so it has to resolve inside the roster
                        // folder: a name like ..\other resolves outside and is skipped.
                        if (!isInsideFolder(rostersPath + rosterCollection.Element("Name").Value, rostersPath))
                        {
                            showOutput("Skipping collection with invalid name " + rosterCollection.Element("Name").Value);
                            i++;
                            continue;
                        }
                        showOutput("Downloading collection "+rosterCollection.Element("Name").Value);
                        if (!Directory.Exists(rostersPath + rosterCollection.Element("Name").Value + "\\"))
                        {
                            Directory.CreateDirectory(rostersPath + rosterCollection.Element("Name").Value + "\\");
                        }
                        try
                        {
                            loaded[i] = rostersPath + rosterCollection.Element("Name").Value;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            using (WebClient webClient = new WebClient())
                            {                               
                                // RosterFile is a full URL taken from the reply; the JSON text is
                                // saved as is, overwriting any earlier roster.json.
                                response = webClient.DownloadString(rosterCollection.Element("RosterFile").Value);
                                File.WriteAllText(rostersPath + rosterCollection.Element("Name").Value + "\\roster.json", response);
                                // The marker file is what lets the cleanup below tell these
                                // folders apart from rosters the user made.
                                File.WriteAllText(rostersPath + rosterCollection.Element("Name").Value + "\\bridenix.txt", rosterCollection.Element("ID").Value);
                            }
                        }
                        catch (Exception e)
                        {
                                showOutput("Unable to get Collection " + rosterCollection.Element("ID").Value +". "+e.ToString());
                        }
                        i++;
                    }
                    // Folders are removed only when the server returned at least one collection,
                    // so an empty or failed list leaves local rosters alone. Both sides are matched
                    // as full paths, since Directory.GetDirectories may give another form.
                    foreach (string d in directories)
                    {
                        // Only folders that hold the marker file are candidates for removal.
                        if (File.Exists(d + "\\bridenix.txt"))
                        {
                            if (!loaded.Any(l => l != null && Path.GetFullPath(l) == Path.GetFullPath(d)))
                            {                             
                                    try
                                    {
                                        Directory.Delete(d, true);
                                        showOutput("Deleting Roster " + d);
                                    }catch (Exception e) {
                                        showOutput("UNABLE TO DELETE ROSTER.." + e.ToString());
                                    }
                            }
                        }
                    }
                }
            }
            gettingCollections = false;

        }

        /// <summary>
        /// Downloads the session's own AI roster into a folder named after rosterName, using
        /// rosterID as the collection id; does nothing when no roster name is set. The SDK loop
        /// calls it on joining a session with an AI roster. A failed download is logged, and any
        /// earlier roster.json stays.
        /// </summary>
        public void getHostedCollection()
        {
            if (rosterName != "")
            {
                string response = "";
                if (!Directory.Exists(rostersPath + rosterName + "\\"))
                {
                    Directory.CreateDirectory(rostersPath + rosterName + "\\");
                }
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (WebClient webClient = new WebClient())
                    {
                        response = webClient.DownloadString(collectionUrl + "?id=" + rosterID);
                        File.WriteAllText(rostersPath + rosterName + "\\roster.json", response);
                    }
                }
                catch (Exception e)
                {
                    showOutput("Unable to get Collection " + rosterName +". "+e.ToString());
                }
            }
        }

        /// <summary>
        /// Sets up a watcher over the paint folder and its subfolders for .tga names, writes and
        /// folder changes. The handlers act only while paintingMode is true, and the events arrive
        /// on thread-pool threads.
        /// </summary>
        public void handlePaintingMode() {
            watcher = new FileSystemWatcher();
            watcher.Path = iracingPath;
            watcher.IncludeSubdirectories = true;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

            // Only .tga events pass, so changes to spec .mip files do not trigger a reload.
            watcher.Filter = "*.tga";

            // Add event handlers.
            watcher.Changed += new FileSystemEventHandler(paintingModeChanged);
            watcher.Created += new FileSystemEventHandler(paintingModeChanged);
            watcher.Deleted += new FileSystemEventHandler(paintingModeChanged);
            watcher.Renamed += new RenamedEventHandler(paintingModeChangedR);
            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Watches the sim's .ini files in Documents\<datadir>\, so a changed setting outside a
        /// session syncs the collections again through iRacingINIChanged.
        /// </summary>
        public void handleINIChanges() {
            iracing_watcher = new FileSystemWatcher();
            iracing_watcher.Path = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + datadir + "\\");
            // No IncludeSubdirectories, so only .ini files directly in the data folder count;
            // FileName plus LastWrite covers saves that replace a file or rewrite it.
            iracing_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            iracing_watcher.Filter = "*.ini";
            iracing_watcher.Changed += new FileSystemEventHandler(iRacingINIChanged);
            iracing_watcher.Created += new FileSystemEventHandler(iRacingINIChanged);
            iracing_watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Rename handler. RenamedEventArgs derives from FileSystemEventArgs, so it runs the same
        /// logic as paintingModeChanged. e.Name is the path relative to the paint folder, and the
        /// user-ID test is a substring match on it.
        /// </summary>
        private void paintingModeChangedR(System.Object source, FileSystemEventArgs e)
        {
            if (paintingMode)
            {
                showOutput("File: " + e.Name + " " + e.ChangeType.ToString());
                if (e.Name.Contains(userID.ToString()))
                {
                    // The 1 asks the sim to reload textures for the single car index passed next,
                    // here the user's own car.
                    sdk.BroadcastMessage(BroadcastMessageTypes.ReloadTextures, 1, userCarIdx);
                    showOutput("Painting Mode Refresh");
                }
            }
        }

        /// <summary>
        /// Changed, Created and Deleted handler: in painting mode, any .tga event whose relative
        /// name contains the user ID reloads the user's car so edits show in the sim.
        /// </summary>
        private void paintingModeChanged(System.Object source, FileSystemEventArgs e)
        {
            if (paintingMode)
            {
                showOutput("File: " + e.Name + " " + e.ChangeType.ToString());
                if (e.Name.Contains(userID.ToString()))
                {
                    sdk.BroadcastMessage(BroadcastMessageTypes.ReloadTextures, 1, userCarIdx);
                    showOutput("Painting Mode Refresh");
                }
            }
        }

        /// <summary>
        /// Switches the window between the loading panel and the options panel by opening a stream
        /// to connectionUrl; a successful response counts as connected and any exception as
        /// offline. It touches controls directly, so it has to run on the UI thread, as it does
        /// from the constructor and the two Forms timers.
        /// </summary>
        public  void checkConnection()
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (WebClient webClient = new WebClient())
                using (webClient.OpenRead(connectionUrl))
                {
                    showOutput("Connected.");
                    // The saved size is restored only when coming back from the loading panel, and
                    // not in debug mode, which keeps its own layout.
                    if (panelLoading.Visible && !debug_mode) {
                        this.Width = lastWidth;
                        this.Height = lastHeight;
                    }
                    panelLoading.Visible = false;
                    panelOptions.Visible = true;
                    connectionTimer.Stop();
                    // Once connected, updateTimer takes over with its long-interval recheck
                    // outside sessions.
                    updateTimer.Enabled = true;

                }
            }
            catch (Exception e)
            {
                showOutput(e.ToString());
                showOutput("No Connection.");
                // connectionTimer keeps retrying, and updateTimer is stopped, so only one timer
                // drives checks while offline.
                connectionTimer.Start();
                updateTimer.Enabled = false;
            if (!debug_mode) {
                    // The working size is remembered only on the first failure; later failures
                    // find the loading panel visible and keep it.
                    if (!panelLoading.Visible)
                    {
                        lastWidth = this.Width;
                        lastHeight = this.Height;
                    }
                    this.Height = 330;
                    this.Width = 400;
                }
                panelLoading.Visible = true;
                panelOptions.Visible = false;

            }
        }

        /// <summary>
        /// Downloads the version file and ends the process when an update is required, when a
        /// listed file's version differs, or when the check itself fails. It is async void, so the
        /// caller does not wait for it and only its own catch handles its exceptions. It runs
        /// outside a session only; its one caller, the constructor, runs before the SDK thread can
        /// set iRacingRunning.
        /// </summary>
        private async void checkUpdate()
        {
            if (!iRacingRunning)
            {
                try
                {
                    showOutput("Checking for new version");
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    HttpClient httpClient = new HttpClient();
                    var xml = await httpClient.GetStringAsync(versionUrl);
                    XDocument doc = XDocument.Parse(xml);
                    IEnumerable<XElement> elements = doc.Descendants("TPDownloader");
                    foreach (var element in elements)
                    {
                        // allownum is parsed as a 16-bit integer, so a value above 32767 throws
                        // and ends in the failure path. Example: allownum 2200 with manual yes
                        // against build 2150 shows the dialog and exits.
                        if (Convert.ToInt16(element.Element("allownum").Value) > version_num && element.Element("manual").Value == "yes")
                        {
                            if (DialogResult.OK == MessageBox.Show(this, "There is a new version", "Update Required", MessageBoxButtons.OK, MessageBoxIcon.Error))
                            {
                                Process.Start(element.Element("url").Value);
                            }
                            // Exits whatever the dialog returns; the result only decides whether
                            // the download page opens first.
                            Environment.Exit(0);
                        }

                    }
                    // Each File element names a dest path relative to the program folder and the
                    // version that file should have.
                    elements = doc.Descendants("File");
                    bool cont = false;
                    if (elements.Count() > 0) {                        
                        foreach (var element in elements) {
                            // Files that do not exist are not compared, so a missing file does not
                            // start the updater.
                            if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) +"\\"+ element.Element("dest").Value))
                            {
                                FileVersionInfo filever = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + element.Element("dest").Value);
                                showOutput(element.Element("dest").Value + " " + filever.FileVersion);
                                // Versions are compared as text, so any difference, higher or
                                // lower, counts.
                                if (filever.FileVersion != element.Element("version").Value) {
                                    cont = true;
                                    showOutput("Need: "+ element.Element("dest").Value + ", have " + filever.FileVersion);
                                }
                            }
                        }
                        
                    }
                    // The external updater replaces the files, so this process exits right after
                    // starting it.
                    if (cont)
                    {
                        Process.Start(Path.GetDirectoryName(Application.ExecutablePath) + "\\TP Updater.exe");
                        Environment.Exit(0);
                    }

                }
                catch (Exception e)
                {
                    // Any exception in the check, such as a network error, bad XML or a missing
                    // element, takes this path.
                    if (DialogResult.OK == MessageBox.Show(this, "There was an error trying to verify the version of this software." + e.ToString(), "Unable to verify version!", MessageBoxButtons.OK, MessageBoxIcon.Error))
                    {
                        exiting = true;
                    }
                    
                    // sdk_thread is set only once the constructor has started the threads, so this
                    // guard tells whether there is anything to stop.
                    if (sdk_thread != null)
                    {
                        deleteFiles();
                        sdk_thread.Abort();
                        listener_thread.Abort();
                        rosters_thread.Abort();
                        userfiles_thread.Abort();
                        listener.Close();
                    }
                    // Opens the help page for this error, then ends the process.
                    Process.Start(linkVersionError);
                    Environment.Exit(0);
                    showOutput(e.ToString());
                }
            }
            else
            {
                showOutput("dont check");
            }
        }

        /// <summary>
        /// Reads config.xml into the option fields and checkboxes, matching each Option by its
        /// exact configname; unknown names are ignored. It saves back when the User ID or the sync
        /// option is missing, so older files gain them. Any failure, such as a missing file, bad
        /// XML, a missing child element or a value Convert cannot parse, falls through to
        /// defaultConfig, which writes a new file and calls this again.
        /// </summary>
        public void loadConfig()
        {
            try
            {
                // Auto start is read from the registry, not the file: the box is checked when the
                // Run value exists.
                if (autoStart.GetValue("BrideNix") == null)
                {
                    cbAutoStart.Checked = false;
                }
                else
                {
                    cbAutoStart.Checked = true;
                }
                config = XDocument.Load(appdata + "config.xml");
                IEnumerable<XElement> options = config.Descendants("Option");
                bool found = false;
                if (options.Count() > 0)
                {
                    foreach (var option in options)
                    {
                        if (option.Element("configname").Value == "Auto refresh textures")
                        {
                            // Convert.ToBoolean accepts True or False in any letter case; other
                            // text throws into the catch.
                            autoRefresh = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbAutoRefresh.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Auto Refresh: " + cbAutoRefresh.Checked.ToString());
                        }
                        else if (option.Element("configname").Value == "Delete schemes once session ends")
                        {
                            autoDelete = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbAutoDelete.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Auto Delete: " + cbAutoDelete.Checked.ToString());
                        }
                        else if (option.Element("configname").Value == "Delete schemes before downloading")
                        {
                            preDelete = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbPreDelete.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Pre Delete: " + cbPreDelete.Checked.ToString());
                        }
                        else if (option.Element("configname").Value == "Download my schemes")
                        {
                            updateMine = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbMyPaints.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Update My Paint: " + cbMyPaints.Checked.ToString());
                        }
                        else if (option.Element("configname").Value == "Keep my paints synced from website")
                        {
                            downloadUserFiles = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbSyncUser.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Sync My Paints: " + cbSyncUser.Checked.ToString());
                            option_syncuser_found = true;
                        }
                        else if (option.Element("configname").Value == "Show Activity")
                        {
                            showActivity = Convert.ToBoolean(option.Element("configvalue").Value);
                            cbOutput.Checked = Convert.ToBoolean(option.Element("configvalue").Value);
                            showOutput("Show Activity: " + cbOutput.Checked.ToString());
                            // Expands to the wide layout with the log box and advanced options
                            // when Show Activity is on, unless offline or in debug mode. Setting
                            // cbOutput.Checked above has already run its handler, which toggles
                            // the log box before any configLoaded check.
                            if (cbOutput.Checked && !debug_mode && !panelLoading.Visible) {
                                this.Width = 1193;
                                tbOutput.Visible = true;
                                adjustHeight(95);
                                lblDown.Text = "↑";
                                gbAdvanced.Visible = true;
                            }
                            
                        }
                        else if (option.Element("configname").Value == "User ID")
                        {
                            found = true;
                            // The stored ID later keys ConfigCat and every server request.
                            userID = Convert.ToInt32(option.Element("configvalue").Value);
                        }
                    }
                    // Saving here adds whichever of the two options is missing.
                    if (!found || !option_syncuser_found)
                    {
                        saveConfig();
                    }
                }
                // From here on, the checkbox handlers record changes and show Save.
                configLoaded = true;

            }
            catch (Exception)
            {
                showOutput("Unable to load config");
                defaultConfig();
            }
        }

        /// <summary>
        /// Builds a default document with six options, then saves and reloads it. saveConfig
        /// replaces every value with the current checkbox state and userID before writing and adds
        /// the sync option, so the texts here mainly set the option names; the designer's initial
        /// checks give the same values.
        /// </summary>
        private void defaultConfig()
        {

            config = XDocument.Parse("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                                                + Environment.NewLine +
                                         "<!--This is the main configuration of the downloader-->" + Environment.NewLine

                                     + "<Settings>"
                                     + Environment.NewLine +
                                        "<Option>"
                                        + Environment.NewLine +
                                        "<configname>Delete schemes once session ends</configname>" + Environment.NewLine +
                                        "<configvalue>True</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                        "<Option>" + Environment.NewLine +
                                        "<configname>Auto refresh textures</configname>" + Environment.NewLine +
                                        "<configvalue>True</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                        "<Option>" + Environment.NewLine +
                                        "<configname>Download my schemes</configname>" + Environment.NewLine +
                                        "<configvalue>True</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                        "<Option>" + Environment.NewLine +
                                        "<configname>Delete schemes before downloading</configname>" + Environment.NewLine +
                                        "<configvalue>True</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                        "<Option>" + Environment.NewLine +
                                        "<configname>Show Activity</configname>" + Environment.NewLine +
                                        "<configvalue>False</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                        "<Option>" + Environment.NewLine +
                                        "<configname>User ID</configname>" + Environment.NewLine +
                                        "<configvalue>0</configvalue>" + Environment.NewLine +
                                        "</Option>" + Environment.NewLine +
                                "</Settings>");
            showOutput("Creating new config");
            saveConfig();
            // loadConfig then reads the new file, setting the fields and configLoaded.
            loadConfig();
        }

        /// <summary>
        /// Writes the auto start registry value, copies each checkbox into its Option, saves
        /// config.xml and hides the Save button. Turning sync on here also arms a new user-files
        /// run by clearing userFiles_loaded, unless a sync is already running. The User ID option
        /// is written from userID, which the SDK loop relies on when it calls this after seeing a
        /// new user.
        /// </summary>
        private void saveConfig() {
            try
            {
                if (cbAutoStart.Checked)
                {
                    // The " min" argument makes the program hide its window through minimizeTimer
                    // when started at login.
                    autoStart.SetValue("BrideNix", Application.ExecutablePath + " min");
                }
                else
                {
                    // false means no exception when the value is already absent.
                    autoStart.DeleteValue("BrideNix", false);
                }
            }
            catch (Exception e)
            {
                showOutput("Error setting Auto Start."+e.ToString());
            }
            showOutput("Auto Start: " + cbAutoStart.Checked.ToString());
            bool found = false;
            IEnumerable<XElement> options = config.Descendants("Option");
            // First throws when the document has no Settings element; the text built by
            // defaultConfig always has one.
            XElement settings = config.Descendants("Settings").First();
            if (options.Count() > 0)
            {
                foreach (var option in options)
                {

                    if (option.Element("configname").Value == "Auto refresh textures")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbAutoRefresh.Checked);
                        showOutput("Auto Refresh: " + cbAutoRefresh.Checked.ToString());
                    }
                    else if (option.Element("configname").Value == "Delete schemes once session ends")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbAutoDelete.Checked);
                        showOutput("Auto Delete: " + cbAutoDelete.Checked.ToString());
                    }
                    else if (option.Element("configname").Value == "Delete schemes before downloading")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbPreDelete.Checked);
                        showOutput("Pre Delete: " + cbPreDelete.Checked.ToString());
                    }
                    else if (option.Element("configname").Value == "Download my schemes")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbMyPaints.Checked);
                        showOutput("Update My Paint: " + cbMyPaints.Checked.ToString());
                    }
                    else if (option.Element("configname").Value == "Keep my paints synced from website")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbSyncUser.Checked);
                        showOutput("Sync My Paints: " + cbSyncUser.Checked.ToString());
                        // Only switching sync on has an effect here, and not during a running
                        // sync, so a download in progress is not restarted.
                        if (cbSyncUser.Checked && !downloadingUserFiles) {
                            downloadUserFiles = cbSyncUser.Checked;
                            userFiles_loaded = false;
                        }
                    }
                    else if (option.Element("configname").Value == "Show Activity")
                    {
                        option.Element("configvalue").Value = Convert.ToString(cbOutput.Checked);
                        showOutput("Show Activity: " + cbOutput.Checked.ToString());
                    }
                    else if (option.Element("configname").Value == "User ID")
                    {
                        option.Element("configvalue").Value = Convert.ToString(userID);
                        found = true;
                    }

                }
            }
            // An added User ID starts at 0; the next save writes the real userID into it through
            // the loop above.
            if (!found)
            {
                XElement userIdName = new XElement("configname");
                XText userIdText = new XText("User ID");
                userIdName.Add(userIdText);
                XElement userIdValue = new XElement("configvalue");
                XText userIdValueText = new XText("0");
                userIdValue.Add(userIdValueText);
                XElement userIdOption = new XElement("Option");
                userIdOption.Add(userIdName);
                userIdOption.Add(userIdValue);
                settings.Add(userIdOption);
            }
            // Added once per run; the flag keeps later saves from adding a second copy.
            if (!option_syncuser_found)
            {
                XElement syncName = new XElement("configname");
                XText syncText = new XText("Keep my paints synced from website");
                syncName.Add(syncText);
                XElement syncValue = new XElement("configvalue");
                XText syncValueText = new XText("false");
                syncValue.Add(syncValueText);
                XElement syncOption = new XElement("Option");
                syncOption.Add(syncName);
                syncOption.Add(syncValue);
                settings.Add(syncOption);
                option_syncuser_found = true;
            }
            // Saved to the app data folder, overwriting the old file.
            config.Save(appdata + "config.xml");
            // Hiding Save reverses the 40 pixels that showSave added.
            if (btnSave.Visible)
            {
                btnSave.Visible = false;
                adjustHeight(-40);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            saveConfig();
        }

        /// <summary>
        /// Kills every other process whose name contains the app's name, matched as a substring and
        /// skipping this process by ID. One try wraps the loop, so the first failure, such as
        /// access being denied, ends the scan quietly.
        /// </summary>
        public void checkRunning()
        {
            try
            {
                Process thisProc = Process.GetCurrentProcess();
                foreach (Process prog in Process.GetProcesses())
                {
                    if (prog.ProcessName.Contains("BrideNix") && prog.Id != thisProc.Id)
                    {
                        prog.Kill();
                    }
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// GetContext blocks until a request arrives. Each request is handled on the thread pool,
        /// so a long upload does not hold up the next call. A request that throws is logged and
        /// its connection dropped there.
        /// </summary>
        public void clientListener() {
            while (true)
            {
                try {
                    // ctx is declared inside the loop, so each queued lambda captures its own
                    // request; a variable shared across iterations would let the next GetContext
                    // replace it.
                    HttpListenerContext ctx = listener.GetContext();
                    ThreadPool.QueueUserWorkItem((_) => { try { processRequest(ctx); } catch (Exception e) { showOutput(e.ToString()); ctx.Response.Abort(); } });
                    
                } catch(Exception e) {
                    showOutput(e.ToString());
                }
                
            }
        }

        public string GetBoundary(string ctype)
        {
            return "--" + ctype.Split(';')[1].Split('=')[1];
        }

        public void SaveFile(Encoding enc, string boundary, Stream input, string fname)
        {
            Byte[] boundaryBytes = enc.GetBytes(boundary);
            Int32 boundaryLen = boundaryBytes.Length;

            using (FileStream output = new FileStream(fname, FileMode.Create, FileAccess.Write))
            {
                Byte[] buffer = new Byte[1024];
                Int32 len = input.Read(buffer, 0, 1024);
                Int32 startPos = -1;

                // Find start boundary
                while (true)
                {
                    if (len == 0)
                    {
                        throw new Exception("Start Boundaray Not Found");
                    }

                    startPos = IndexOf(buffer, len, boundaryBytes);
                    if (startPos >= 0)
                    {
                        break;
                    }
                    else
                    {
                        Array.Copy(buffer, len - boundaryLen, buffer, 0, boundaryLen);
                        len = input.Read(buffer, boundaryLen, 1024 - boundaryLen);
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    while (true)
                    {
                        if (len == 0)
                        {
                            throw new Exception("Preamble not Found.");
                        }

                        startPos = Array.IndexOf(buffer, enc.GetBytes("\n")[0], startPos);
                        if (startPos >= 0)
                        {
                            startPos++;
                            break;
                        }
                        else
                        {
                            len = input.Read(buffer, 0, 1024);
                        }
                    }
                }

                Array.Copy(buffer, startPos, buffer, 0, len - startPos);
                len = len - startPos;
                while (true)
                {
                    int endPos = IndexOf(buffer, len, boundaryBytes);
                    if (endPos >= 0)
                    {
                        if (endPos > 0)
                        {
                            output.Write(buffer, 0, endPos-2);
                        }
                            break;
                    }
                    else if (len <= boundaryLen)
                    {
                        throw new Exception("End Boundaray Not Found");
                    }
                    else
                    {
                        output.Write(buffer, 0, len - boundaryLen);
                        Array.Copy(buffer, len - boundaryLen, buffer, 0, boundaryLen);
                        len = input.Read(buffer, boundaryLen, 1024 - boundaryLen) + boundaryLen;
                    }
                }
            }
        }

        public int IndexOf(byte[] buffer, int len, byte[] boundaryBytes)
        {
            for (int i = 0; i <= len - boundaryBytes.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < boundaryBytes.Length && match; j++)
                {
                    match = buffer[i + j] == boundaryBytes[j];
                }

                if (match)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Serves one request from the web builder: it checks the Origin, runs the command in the
        /// query and answers with a small JSON object, with Access-Control-Allow-Origin set to the
        /// request's Origin. Commands are found with Contains on the query text, so updatescheme is
        /// tried first. Example: RawUrl /?cmd=updatescheme&amp;cid=42&amp;session=1 gives
        /// ?cmd=updatescheme&amp;cid=42&amp;session=1 from Path.GetFileName, and removing the
        /// question mark leaves cmd=updatescheme&amp;cid=42&amp;session=1.
        /// </summary>
        public void processRequest(HttpListenerContext context)
        {
            String filename = Path.GetFileName(context.Request.RawUrl);
            string responseString;
            string status = "1";
            string statmsg = "";
            string origin = context.Request.Headers["Origin"];
            string cid="";
            string path = "";
            bool num = false;
            
            // Snapshot of the session flag for the reply; it also becomes true when the sim UI is
            // running.
            bool iRacingActive = iRacingRunning;
            if (originsAllowed.Contains(origin))
            {
                // Without a query nothing runs, and the reply reports status 1 with an empty or
                // path-only cmd.
                if (filename.Contains("?"))
                {
                    // Removes only the first question mark, leaving the query text.
                    filename = filename.Remove(filename.IndexOf('?'), 1);
                    // Checked on every command, so the reply and the upload gate see the current
                    // UI state.
                    iRacingUIRunning = watchForUI();
                    if (iRacingUIRunning)
                    {
                        iRacingActive = true;
                    }
                    if (filename.Contains("cmd=updatescheme"))
                    {
                        // Uploads are accepted only while a session or the sim UI is running.
                        if (iRacingRunning || iRacingUIRunning)
                        {
                            showOutput(filename);
                            // A Content-Type header is required; the body is read as multipart
                            // text further down.
                            if (context.Request.ContentType != null)
                            {
                                // Query pairs are split on &, and values are taken after the first
                                // = exactly as they appear in the raw URL, without URL decoding.
                                string[] fn_params = filename.Split('&');
                                for (int i = 0; i < fn_params.Length; i++)
                                {
                                    showOutput(fn_params[i]);
                                    if (fn_params[i].Contains("cid="))
                                    {
                                        cid = fn_params[i].Substring(fn_params[i].IndexOf("=") + 1);
                                    }
                                    else if (fn_params[i].Contains("fs="))
                                    {
                                        Convert.ToInt32(fn_params[i].Substring(fn_params[i].IndexOf("=") + 1));
                                    }
                                    else if (fn_params[i].Contains("num=true"))
                                    {
                                        // num=true makes the upload the number layer,
                                        // car_num_<id>.tga.
                                        num = true;
                                    }
                                    else if (fn_params[i].Contains("session="))
                                    {
                                        // session=1 marks a session as running and any other value
                                        // clears it; this writes the same flag the SDK loop sets.
                                        if (fn_params[i].Substring(fn_params[i].IndexOf("=")+1)=="1") {
                                            iRacingRunning = true;
                                        } else {iRacingRunning = false;}
                                    }
                                    
                                    
                                }

                                if (cid == "")
                                {
                                    statmsg = "Builder ID not specified.";
                                    status = "0";
                                }
                                else if (iRacingRunning || iRacingUIRunning)
                                {
                                    string car_num = "";
                                    try {
                                        WebClient webClient = new WebClient();
                                        // The reply has the form folder=extension: "mycar=custom"
                                        // gives folder mycar and, for user 123,
                                        // car_123_custom.tga, while "mycar=" gives car_123.tga. A
                                        // reply without = has no second part and fails into the
                                        // catch, which reports status 0.
                                        userCarDir = webClient.DownloadString(pbCarDirectoryUrl + "?id=" + cid);
                                        string[] vars = userCarDir.Split('=');
                                        userCarDir = vars[0];
                                        // The folder has to resolve inside the paint folder, so a
                                        // reply like ..\x is rejected.
                                        if (!isInsideFolder(iracingPath + userCarDir, iracingPath))
                                        {
                                            userCarDir = "";
                                            throw new InvalidDataException("Invalid builder scheme directory.");
                                        }
                                        // Helmets and suits live in the paint folder root, named
                                        // helmet_<id>.tga and suit_<id>.tga; car_num is still
                                        // empty here, so these never carry an extension.
                                        if (userCarDir == "helmets")
                                        {
                                            userCarDir = "";
                                            path = "helmet_" + userID.ToString() + car_num + ".tga";
                                            if (File.Exists(iracingPath + userCarDir + "\\" + path))
                                            {
                                                File.Delete(iracingPath + userCarDir + "\\" + path);
                                            }
                                        }
                                        else if (userCarDir == "suits")
                                        {
                                            userCarDir = "";
                                            path = "suit_" + userID.ToString() + car_num + ".tga";
                                            if (File.Exists(iracingPath + userCarDir + "\\" + path))
                                            {
                                                File.Delete(iracingPath + userCarDir + "\\" + path);
                                            }
                                        }
                                        else
                                        {
                                            if (vars[1] != "")
                                            {
                                                // The extension becomes part of a file name, so
                                                // characters invalid in file names are refused.
                                                if (vars[1].IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                                                {
                                                    throw new InvalidDataException("Invalid builder scheme extension.");
                                                }
                                                car_num = "_" + vars[1];
                                            }
                                            path = "car_" + userID.ToString() + car_num + ".tga";
                                            if (num)
                                            {
                                                path = "car_num_" + userID.ToString() + car_num + ".tga";
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        showOutput("Error getting builder scheme directory. "+e.ToString());
                                        status = "0";
                                        statmsg = "Error getting builder scheme directory.";
                                    }
                                    showOutput("Updating Builder Scheme! " + cid);
                                    // Clears every existing car file variant for this user and
                                    // extension before writing, since File.Move below fails when
                                    // the destination exists.
                                    if (File.Exists(iracingPath + userCarDir + "\\car_num_" + userID.ToString() + car_num + ".tga"))
                                    {
                                        File.Delete(iracingPath + userCarDir + "\\car_num_" + userID.ToString() + car_num + ".tga");
                                    }
                                    if (File.Exists(iracingPath + userCarDir + "\\car_" + userID.ToString() + car_num + ".tga"))
                                    {
                                        File.Delete(iracingPath + userCarDir + "\\car_" + userID.ToString() + car_num + ".tga");
                                    }
                                    if (File.Exists(iracingPath + userCarDir + "\\car_decal_" + userID.ToString() + car_num + ".tga"))
                                    {
                                        File.Delete(iracingPath + userCarDir + "\\car_decal_" + userID.ToString() + car_num + ".tga");
                                    }
                                    if (File.Exists(iracingPath + userCarDir + "\\car_spec_" + userID.ToString() + car_num + ".mip"))
                                    {
                                        File.Delete(iracingPath + userCarDir + "\\car_spec_" + userID.ToString() + car_num + ".mip");
                                    }
                                    if (File.Exists(iracingPath + userCarDir + "\\car_spec_" + userID.ToString() + car_num + ".tga"))
                                    {
                                        File.Delete(iracingPath + userCarDir + "\\car_spec_" + userID.ToString() + car_num + ".tga");
                                    }
                                    // The whole body is read as text. The parsing expects the
                                    // first part's value to be a one-line data URL and the part to
                                    // have only a Content-Disposition header.
                                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                                    var boundaryLine = body.Substring(0, body.IndexOf("\n") - 1);
                                    body = body.Substring(body.IndexOf("\n") + 1);
                                    body = body.Substring(body.IndexOf("name=\"") + 6);
                                    var fieldName = body.Substring(0, body.IndexOf("\""));
                                    // Skips the newline ending the header line plus the CR LF of
                                    // the blank line, landing on the first character of the value.
                                    body = body.Substring(body.IndexOf("\n")+3);
                                    // End of the value line, minus one for the CR before the LF.
                                    int li = body.IndexOf("\n") - 1;
                                    PaintScheme _car = new PaintScheme();
                                    try
                                    {          
                                        // The regex takes everything after the first comma of the
                                        // data URL: for data:image/png;base64,iVBOR... the data
                                        // group is iVBOR..., which is then decoded from base64.
                                        var png = Convert.FromBase64String(Regex.Match(body.Substring(0, li), @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
                                        File.WriteAllBytes(temp_path + "pb.png", png);

                                        TGA tga;
                                        // GDI+ keeps the source file open for the life of a Bitmap
                                        // loaded from it; copying into new Bitmaps and disposing
                                        // them all lets pb.png be deleted below. The clone forces
                                        // 32-bit ARGB before the explicit conversion to TGA.
                                        using (Bitmap originalImage = new Bitmap(Path.GetFullPath(temp_path + "pb.png")))
                                        {
                                            using (Bitmap originalBmp = new Bitmap(originalImage))
                                            {
                                                using (Bitmap temp = originalBmp.Clone(new Rectangle(0, 0, originalBmp.Width, originalBmp.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                                                {
                                                    tga = (TGA)temp;
                                                }
                                            }
                                        }
                                        // Saved to temp first and moved into the car folder only
                                        // if the file was written.
                                        tga.Save(temp_path + path);
                                        if (File.Exists(temp_path + path))
                                        {
                                            File.Move(temp_path + path, iracingPath + userCarDir + "\\" + path);
                                        }

                                        File.Delete(temp_path + "pb.png");

                                        // Recorded as already downloaded, so DownloadFiles skips
                                        // it and deleteFiles removes the file when the session
                                        // ends, if auto delete is on.
                                        _car.Downloaded = true;
                                        _car.FileLocation = iracingPath + userCarDir + "\\" + path;
                                        _car.CarDirectory = userCarDir;
                                        _car.Id = cid;
                                        _car.iRacingID = userID.ToString();
                                        _car.caridx = userCarIdx;
                                        _car.Builder = true;
                                        _car.FileType = "car";
                                        if (num)
                                        {
                                            _car.FileType = "car_num";
                                        }
                                        _car.Downloaded = true;
                                        // Added under the lock, as are the other additions to
                                        // schemes from request and worker threads.
                                        lock (schemes) schemes.Add(_car);
                                    }
                                    catch (Exception e)
                                    {
                                        showOutput("ERROR SAVING BUILDER FILE. " + e.ToString());
                                    }
                                    body = body.Substring(li);
                                    // An optional second field named spec_file carries the spec
                                    // map.
                                    li = body.IndexOf("spec_file");
                                    
                                    if (li >= 0) {
                                        // Skips the 9 characters of spec_file, the closing quote
                                        // and two CR LF pairs, 14 in all, to reach the value.
                                        body = body.Substring(li+14);
                                        li = body.IndexOf("\n") - 1;
                                        body = body.Substring(0,li);
                                        // The spec map is written as car_spec_<id><ext>.tga.
                                        path = "car_spec_" + userID.ToString() + car_num + ".tga";
                                        try
                                        {
                                            var specPng = Convert.FromBase64String(Regex.Match(body.Substring(0, li), @"data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value);
                                            File.WriteAllBytes(temp_path + "spec.png", specPng);

                                            TGA tga;
                                            using (Bitmap originalImage = new Bitmap(Path.GetFullPath(temp_path + "spec.png")))
                                            {
                                                using (Bitmap originalBmp = new Bitmap(originalImage))
                                                {
                                                    using (Bitmap temp = originalBmp.Clone(new Rectangle(0, 0, originalBmp.Width, originalBmp.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                                                    {
                                                        tga = (TGA)temp;
                                                    }
                                                }
                                            }
                                            tga.Save(temp_path + path);
                                            if (File.Exists(temp_path + path))
                                            {
                                                File.Move(temp_path + path, iracingPath + userCarDir + "\\" + path);
                                            }

                                            File.Delete(temp_path + "spec.png");

                                            PaintScheme _spec = new PaintScheme();
                                            _spec.Downloaded = true;
                                            _spec.FileLocation = iracingPath + userCarDir + "\\" + path;
                                            _spec.CarDirectory = userCarDir;
                                            _spec.Id = cid;
                                            _spec.iRacingID = userID.ToString();
                                            _spec.caridx = userCarIdx;
                                            _spec.Builder = true;
                                            _spec.FileType = "car_spec";
                                            _spec.Downloaded = true;
                                            lock (schemes) schemes.Add(_spec);
                                            // A second entry for a .mip of the same name lets
                                            // session cleanup remove a spec file of either type.
                                            PaintScheme _specMip = new PaintScheme();
                                            _specMip.Downloaded = true;
                                            _specMip.FileLocation = iracingPath + userCarDir + "\\car_spec_" + userID.ToString() + car_num + ".mip";
                                            _specMip.CarDirectory = userCarDir;
                                            _specMip.Id = cid;
                                            _specMip.iRacingID = userID.ToString();
                                            _specMip.caridx = userCarIdx;
                                            _specMip.Builder = true;
                                            _specMip.FileType = "car_spec";
                                            _specMip.Downloaded = true;
                                            lock (schemes) schemes.Add(_specMip);
                                        }
                                        catch (Exception e)
                                        {
                                            showOutput("ERROR SAVING SPEC FILE. " + e.ToString());
                                        }



                                    }
                                    refreshSchemeGrid();
                                    Thread.Sleep(500);
                                    // Reloads the car recorded in _car, the user's car index at
                                    // upload time.
                                    sdk.BroadcastMessage(BroadcastMessageTypes.ReloadTextures, 1, _car.caridx);
                                    showOutput("Refreshed: " + _car.iRacingID + "'s (" + _car.caridx + ") files");
                                }
                            }
                        }
                    }
                    else if (filename.Contains("cmd=updatecollections")) {
                        // Runs synchronously on this pool thread, so the reply is sent after the
                        // sync ends.
                        getCollections();
                    } else if (filename.Contains("cmd=updateuserfiles"))
                    {
                        if (!downloadingUserFiles)
                        {
                            // Set before the call, so a second request arriving meanwhile skips
                            // the sync.
                            downloadingUserFiles = true;
                            getUserFiles();
                        }
                    }
                }
                
                // Built by concatenation with no escaping; the booleans print as True or False.
                responseString = "{\"status\":\"" + status + "\",\"msg\":\"" + statmsg + "\",\"cmd\":\"" + filename + "\",\"iracing\":\"" + iRacingActive + "\",\"ui\":\"" + iRacingUIRunning + "\"}";
               
            }
            else
            {
                // Refused origins still get a JSON reply, with status 0.
                responseString = "{\"status\":\"0\",\"msg\":\"Orgin: " + origin + " not allowed.\"}";
            }
            // ASCII encoding. ContentLength is set from the byte count before writing, and
            // disposing the output stream ends the response.
            var buffer = System.Text.Encoding.ASCII.GetBytes(responseString);

            context.Response.ContentLength64 = buffer.Length;
            context.Response.AddHeader("Access-Control-Allow-Origin", origin);
            context.Response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
            using (var output = context.Response.OutputStream)
            {
                output.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Polling loop of the SDK thread, one pass every five seconds. While connected, it runs
        /// the join steps once per session and then hands each new session-info version to
        /// updateDrivers when nothing else is running. While disconnected, it shuts the SDK down if
        /// initialized and otherwise starts it up, and the first start-up after a session runs the
        /// leave steps. The loop ends only when the thread is aborted.
        /// </summary>
        public void processSDK()
        {
            notrunning = true;
            iRacingRunning = false;
            while (true)
            {
                try
                {
                    if (sdk.IsConnected())
                    {
                        string sessionInfo = sdk.GetSessionInfo();
                        // The join steps run once, since notrunning is cleared at their end, and
                        // they wait until no update, download or user sync is running.
                        if (notrunning && !updating && !downloading && !downloadingUserFiles)
                        {
                            try
                            {
                                // Replaces the whole log text with the raw session info, so a
                                // session's log starts with it.
                                BeginInvoke((MethodInvoker)(() => tbOutput.Text = (sessionInfo == null ? "" : sessionInfo)));
                            }
                            catch (Exception) { }

                            showOutput("Joined session");
                            showOutput(iracingPath + Environment.NewLine);
                            showOutput("Auto Refresh: " + autoRefresh.ToString());
                            showOutput("Auto Delete: " + autoDelete.ToString());
                            showOutput("Pre Delete: " + preDelete.ToString());
                            showOutput("Update My Paint: " + updateMine.ToString());
                            showOutput("Sync My Paints: " + downloadUserFiles.ToString());
                            showOutput("Show Activity: " + showActivity.ToString());
                            iRacingRunning = true;

                            // Convert.ToInt32 of null is 0, so a field that YamlParser.Parse
                            // returns as null reads as 0.
                            series_id = Convert.ToInt32((YamlParser.Parse(sessionInfo, "WeekendInfo:SeriesID:")));
                            league_id = Convert.ToInt32((YamlParser.Parse(sessionInfo, "WeekendInfo:LeagueID:")));
                            league_season = Convert.ToInt32((YamlParser.Parse(sessionInfo, "WeekendInfo:LeagueSeasonID:")));
                            night_mode = YamlParser.Parse(sessionInfo, "WeekendInfo:WeekendOptions:TimeOfDay:");
                            team_mode = Convert.ToInt32((YamlParser.Parse(sessionInfo, "WeekendInfo:TeamRacing:")));
                            
                            if (YamlParser.Parse(sessionInfo, "WeekendInfo:AIRosterName:") != null)
                            {   
                                    rosterName = YamlParser.Parse(sessionInfo, "WeekendInfo:AIRosterName:").Replace("\"", "");
                                    // The roster ID is whatever follows the last "- " in the
                                    // roster name, and empty without one. Example: "Club
                                    // Roster - 1234" gives "1234".
                                    int idx = rosterName.LastIndexOf("- ");
                                    rosterID = idx < 0 ? "" : rosterName.Substring(idx + 2);
                                    // Fetches the session's roster into its own folder right away.
                                    getHostedCollection();

                            } else
                            {
                                rosterName = "";
                            }
                            // Numbers flag at join time; a later change is handled on each
                            // session-info update below.
                            loadNumbers = Convert.ToBoolean(sdk.GetData("LoadNumTextures"));
                            // Takes the session's driver ID as the user when it differs from the
                            // stored one and is neither 0 nor 1, and saves it to config.
                            if (Convert.ToInt32((YamlParser.Parse(sessionInfo, "DriverInfo:DriverUserID:"))) != userID && Convert.ToInt32((YamlParser.Parse(sessionInfo, "DriverInfo:DriverUserID:"))) != 0 && Convert.ToInt32((YamlParser.Parse(sessionInfo, "DriverInfo:DriverUserID:"))) != 1)
                            {
                                userID = Convert.ToInt32((YamlParser.Parse(sessionInfo, "DriverInfo:DriverUserID:")));
                                saveConfig();
                            }
                            maxCars = Convert.ToInt32((YamlParser.Parse(sessionInfo, "WeekendOptions:NumStarters:")));
                            showOutput("Max Cars: " + maxCars.ToString());
                            showOutput("User ID: " + userID.ToString());
                            showOutput("Load Numbers: " + loadNumbers.ToString());

                            try
                            {
                                // Controls are changed only through BeginInvoke, since this code
                                // runs on the SDK thread.
                                BeginInvoke((MethodInvoker)(() => notifyIcon1.Text = "iRacing running"));
                                BeginInvoke((MethodInvoker)(() => statusToolStripMenuItem.Text = "iRacing running"));
                                BeginInvoke((MethodInvoker)(() => lblStatus.Text = "iRacing running"));
                                BeginInvoke((MethodInvoker)(() => btnRefresh.Visible = true));
                                BeginInvoke((MethodInvoker)(() => adjustHeight(40)));
                                BeginInvoke((MethodInvoker)(() => showOutput(fetchUrl)));
                                BeginInvoke((MethodInvoker)(() => showOutput("Series ID: " + series_id.ToString() + " League ID: " + league_id.ToString() + " League Season ID: " + league_season.ToString() + " Time of Day:" + night_mode + " Team Mode:" + team_mode.ToString() + " Roster Name:" + rosterName + Environment.NewLine)));
                                // No periodic connection checks during a session.
                                BeginInvoke((MethodInvoker)(() => updateTimer.Stop()));
                            }
                            catch (Exception) { }
                            notrunning = false;
                        }
   
                        // The counter changes whenever the sim rewrites session info, for example
                        // when drivers join.
                        int update = sdk.Header.SessionInfoUpdate;
                        if (update != lastUpdate)
                        {                            
                            // A changed numbers setting empties both lists through deleteFiles, so
                            // the update below fetches every driver again with the new flag.
                            if (loadNumbers != Convert.ToBoolean(sdk.GetData("LoadNumTextures")))
                            {
                                loadNumbers = Convert.ToBoolean(sdk.GetData("LoadNumTextures"));
                                showOutput("Load Numbers: " + loadNumbers.ToString());
                                deleteFiles();
                            }
                            // While busy, lastUpdate is left as it was, so the same change is
                            // picked up on a later pass.
                            if (!updating && !downloading && !downloadingUserFiles)
                            {
                                lastUpdate = update;
                                updateDrivers(sessionInfo);
                            }
                        }
                    }
                    else
                    {
                        if (sdk.IsInitialized)
                        {
                            sdk.Shutdown();
                            // Forces the next connected pass to treat session info as new.
                            lastUpdate = -1;
                        }
                        else
                        {
                            sdk.Startup();
                            // The leave steps run once, the first time the SDK is started again
                            // after a session.
                            if (!notrunning)
                            {
                                showOutput("Left session.");
                                rosterLoaded = false;
                                numAI = 0;
                                rosterName = "";
                                rosterID = "";
                                updating = false;
                                notrunning = true;
                                // Deletes the downloaded files (if auto delete is on) and empties
                                // both lists before the next session.
                                deleteFiles();
                                iRacingRunning = false;
                                paintingMode = false;

                                try
                                {
                                    BeginInvoke((MethodInvoker)(() => notifyIcon1.Text = "Searching for cars on track"));
                                    BeginInvoke((MethodInvoker)(() => statusToolStripMenuItem.Text = "Searching for cars on track"));
                                    BeginInvoke((MethodInvoker)(() => lblStatus.Text = "Searching for cars on track"));
                                    BeginInvoke((MethodInvoker)(() => btnRefresh.Visible = false));
                                    BeginInvoke((MethodInvoker)(() => adjustHeight(-40)));
                                    BeginInvoke((MethodInvoker)(() => updateTimer.Start()));
                                }
                                catch (Exception) { }
                                // Keeps the session's log as output.txt in app data, replaced each
                                // time a session ends, using the same create-then-truncate steps
                                // as MyHandler.
                                FileStream fs = new FileStream(appdata + "output.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                                StreamWriter m_WriterStream = new StreamWriter(fs);
                                m_WriterStream.Close();
                                fs.Close();
                                FileStream fs2 = new FileStream(appdata + "output.txt", FileMode.Truncate, FileAccess.Write);
                                StreamWriter debug_log = new StreamWriter(fs2);
                                debug_log.Write("BrideNix Output" + Environment.NewLine);
                                debug_log.Write("Version: " + version);
                                debug_log.Write("Date/Time: " + DateTime.Now.ToString() + Environment.NewLine);
                                debug_log.Write("============================================" + Environment.NewLine + Environment.NewLine);
                                debug_log.Write(tbOutput.Text);
                                debug_log.Close();
                                fs2.Close();
                            }
                        }
                    }
                    Thread.Sleep(5000);
                }
                catch (Exception e)
                {
                    // ThreadAbortException is raised again by the runtime at the end of this
                    // catch, so aborting ends the loop without logging. Any other exception skips
                    // the sleep, so the next pass starts at once.
                    if (!(e is ThreadAbortException))
                    {
                        showOutput("An error occurred in the proccess thread. " + e.ToString());

                    }
                }
            }
        }

        /// <summary>
        /// Fetches the list of the user's own paints, queues the ones that differ from what is on
        /// disk and starts the downloads as a user-files run. carid 0 in a Car element means the
        /// server has no paint for it, and the local car .tga and spec .mip in that folder are
        /// deleted. A failed request clears the busy flags and queues nothing.
        /// </summary>
        public void getUserFiles()
        {
            bool passed = true;
            string response = "";
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(fetchUserUrl + "?user=" + userID.ToString());
                // HTTP 1.0 without keep-alive; both timeouts are 1,000,000,000 ms, about 11.6
                // days.
                req.ProtocolVersion = HttpVersion.Version10;
                req.Timeout = 1000000000;
                req.ReadWriteTimeout = 1000000000;
                req.Method = "GET";
                req.KeepAlive = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (WebResponse serverResponse = req.GetResponse())
                using (Stream stream = serverResponse.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    response = reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                }
            }
            catch (Exception)
            {
                showOutput("Server timeout...");
                passed = false;
                updating = false;
                downloadingUserFiles = false;
            }
            // Set even on failure, which ends the processUserFiles loop.
            userFiles_loaded = true;
            if (passed)
            {
                IEnumerable<XElement> elements = XDocument.Parse(response).Descendants("Car");
                string dest = "";
                string ext = "";
                bool add = true;
                if (elements.Count() > 0)
                {
                    showOutput(response);
                    foreach (var element in elements)
                    {
                        // isPaintElement checks every path part from the server before any use.
                        if (!isPaintElement(element))
                        {
                            showOutput("Skipping paint with invalid location.");
                            continue;
                        }
                        add = true;
                        dest = "";
                        ext = "";
                        // A non-empty ext becomes a suffix: ext b gives car_123_b.tga.
                        if (element.Element("ext").Value != "") {
                            ext = "_" + element.Element("ext").Value;
                        }
                        // Car, number and decal layers go in the car folder; in team mode they are
                        // named by team, e.g. car_team_77.tga.
                        if (element.Element("type").Value == "car" || element.Element("type").Value == "car_num" || element.Element("type").Value == "car_decal")
                        {
                            dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".tga";
                            if (team_mode == 1)
                            {
                                dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ext + ".tga";
                            }
                            try
                            {
                                if (!Directory.Exists(iracingPath + element.Element("directory").Value))
                                {
                                    Directory.CreateDirectory(iracingPath + element.Element("directory").Value);
                                }
                            }
                            catch (Exception e)
                            {
                                showOutput(Environment.NewLine + "ERROR: UNABLE TO CREATE DIRECTORY " + iracingPath + element.Element("directory").Value);
                                showOutput(e.ToString());
                            }
                        }
                        else if (element.Element("type").Value == "suit" || element.Element("type").Value == "helmet")
                        {
                            // Suits and helmets go in the paint folder root; in team mode only
                            // suits switch to team names.
                            dest = iracingPath + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".tga";
                            if (team_mode == 1 && element.Element("type").Value == "suit")
                            {
                                dest = iracingPath + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ext + ".tga";
                            }
                        }
                        else if (element.Element("type").Value == "car_spec")
                        {
                            // Spec maps are .mip files in the car folder.
                            if (team_mode == 1)
                            {
                                dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ext + ".mip";
                            }
                            else
                            {
                                dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".mip";
                            }
                        }

                        // Deletion uses the stored userID, not the element's userid. Example: type
                        // car, directory x, empty ext and user 123 remove x\car_123.tga and
                        // x\car_spec_123.mip.
                        if (element.Element("carid").Value == "0")
                        {
                            if (File.Exists(iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + userID + ext + ".tga"))
                            {
                                try {
                                    File.Delete(iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + userID + ext + ".tga");
                                } catch (Exception e) 
                                {
                                    showOutput(e.ToString());
                                }
                            }
                            if (File.Exists(iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_spec_" + userID + ext + ".mip"))
                            {
                                try
                                {
                                    File.Delete(iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_spec_" + userID + ext + ".mip"); 
                                }
                                catch (Exception e)
                                {
                                    showOutput(e.ToString());
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(dest))
                            {
                                // A file with the same byte length as filesize counts as up to
                                // date and is not queued; a file of any other length is deleted
                                // and fetched again.
                                if (new System.IO.FileInfo(dest).Length == Convert.ToInt32(element.Element("filesize").Value))
                                {
                                    add = false;
                                }
                                else
                                {
                                    try
                                    {
                                        File.Delete(dest);
                                    }
                                    catch (Exception e)
                                    {
                                        showOutput(Environment.NewLine + "UNABLE TO DELETE FILE " + dest);
                                        showOutput(e.ToString());
                                    }
                                }
                            }
                            if (add)
                            {
                                PaintScheme scheme = new PaintScheme();
                                scheme.Downloaded = false;
                                scheme.Size = Convert.ToInt32(element.Element("filesize").Value);
                                scheme.CompressedSize = Convert.ToInt32(element.Element("filesize").Value);
                                scheme.Id = element.Element("carid").Value;
                                scheme.Url = element.Element("file").Value;
                                scheme.iRacingID = element.Element("userid").Value;
                                scheme.FileType = element.Element("type").Value;
                                scheme.CarDirectory = element.Element("directory").Value;
                                // All these entries point at the user's car for texture reloads.
                                scheme.caridx = userCarIdx;
                                scheme.teamid = Convert.ToInt32(element.Element("teamid").Value);
                                scheme.FileLocation = dest;
                                scheme.numAttempts = 0;
                                lock (schemes) schemes.Add(scheme);
                            }
                        }
                    }
                }
                refreshSchemeGrid();
                calculateTotalSize();
                // Marks a user-files run: completions then skip driver flags and empty the scheme
                // list at the end, and the SDK loop waits.
                downloadingUserFiles = true;
                DownloadFiles();
                updating = false;
            }
        }

        /// <summary>
        /// Reads drivers from session info, fetches paints for newly seen human drivers, adds the
        /// AI collection's paints when the session has an AI roster, and starts the downloads.
        /// Drivers already in the list are skipped, so each session-info change fetches only
        /// newcomers. updating is set on entry and cleared once the downloads are queued and
        /// started, or on the early exits.
        /// </summary>
        public void updateDrivers(string sessionInfo)
        {
            updating = true;
            Driver _driver;
            int totaldrivers = 0;
            List<Driver> loaded_drivers = new List<Driver>();
            // Car indexes 0 to 199 are scanned; for index 3 the lookup key is
            // DriverInfo:Drivers:CarIdx:{3}UserID:. A missing index reads as 0 and is skipped, and
            // a bad entry is logged without stopping the scan.
            for (int idx = 0; idx < 200; idx++)
            {
                try
                {
                    _driver = null;
                    int iRacingId = Convert.ToInt32((YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "UserID"))));
                    if (iRacingId != 0)
                    {
                        // A driver already known by ID keeps its old entry and is not fetched
                        // again.
                        _driver = drivers.FirstOrDefault(d => d.iRacingID == iRacingId);
                        if (_driver == null)
                        {
                            _driver = new Driver();
                            _driver.Id = idx;
                            _driver.Name = YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "UserName"));
                            _driver.Name = _driver.Name.Replace("\"", "");
                            _driver.iRacingID = iRacingId;
                            // Keeps only digits and dots, so a number 07 given in quotes becomes
                            // 07.
                            _driver.Number = Regex.Replace(YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "CarNumber")), "[^0-9.]", "");
                            _driver.Number = _driver.Number.Replace("\"", "");
                            _driver.TeamID = Convert.ToInt32((YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "TeamID"))));
                            _driver.isAI = Convert.ToInt32((YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "CarIsAI"))));
                            _driver.CarDirectory = YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "CarPath"));
                            _driver.CarDirectory = _driver.CarDirectory.Replace("\"", "");
                            _driver.CustomExt = YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "CarCfgCustomPaintExt"));
                            _driver.CustomExt = _driver.CustomExt.Replace("\"", "");
                            _driver.Downloaded = false;
                            // AI entries are counted so the collection step knows to run.
                            if (YamlParser.Parse(sessionInfo, string.Format("DriverInfo:Drivers:CarIdx:{{{0}}}{1}:", idx, "CarIsAI")) == "1")
                            {
                                numAI++;

                            }
                            totaldrivers++;
                            loaded_drivers.Add(_driver);                            
                            // Remembers the user's own car folder and index for uploads and synced
                            // paints.
                            if (userID == _driver.iRacingID)
                            {
                                userCarDir = _driver.CarDirectory;
                                userCarIdx = _driver.Id;                                
                            }
                            // Pre-delete applies to human drivers only, to the user only when
                            // updating own paints is on, and never in painting mode.
                            if (preDelete && !paintingMode && _driver.isAI == 0 && ((userID == _driver.iRacingID && updateMine) || userID!= _driver.iRacingID))
                            {
                                //Delete file if already there
                                try
                                {
                                    if (File.Exists(iracingPath + _driver.CarDirectory + "\\car_" + _driver.iRacingID + ".tga"))
                                    {
                                        File.Delete(iracingPath + _driver.CarDirectory + "\\car_" + _driver.iRacingID + ".tga");
                                    }
                                    if (File.Exists(iracingPath + _driver.CarDirectory + "\\car_num_" + _driver.iRacingID + ".tga"))
                                    {
                                        File.Delete(iracingPath + _driver.CarDirectory + "\\car_num_" + _driver.iRacingID + ".tga");
                                    }
                                    if (File.Exists(iracingPath + _driver.CarDirectory + "\\car_decal_" + _driver.iRacingID + ".tga"))
                                    {
                                        File.Delete(iracingPath + _driver.CarDirectory + "\\car_decal_" + _driver.iRacingID + ".tga");
                                    }
                                    if (File.Exists(iracingPath + _driver.CarDirectory + "\\car_spec_" + _driver.iRacingID + ".mip"))
                                    {
                                        File.Delete(iracingPath + _driver.CarDirectory + "\\car_spec_" + _driver.iRacingID + ".mip");
                                    }
                                    if (File.Exists(iracingPath + "\\helmet_" + _driver.iRacingID + ".tga"))
                                    {
                                        File.Delete(iracingPath + "\\helmet_" + _driver.iRacingID + ".tga");
                                    }
                                    if (File.Exists(iracingPath + "\\suit_" + _driver.iRacingID + ".tga"))
                                    {
                                        File.Delete(iracingPath + "\\suit_" + _driver.iRacingID + ".tga");
                                    }
                                }
                                catch (Exception e)
                                {
                                    showOutput("ERROR Deleting User's Files: " + e.ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    showOutput("ERROR: "+e.ToString());
                }
            }
            // Only newcomers are added; if the fetch fails they are removed again below.
            drivers.AddRange(loaded_drivers);
            refreshDriverGrid();
            string dest;
            string ext;
            bool passed = true;
            string response = "";
            // In painting mode nothing is fetched.
            if (paintingMode) {
                updating = false;
                return;
            }
            string list = "";
            foreach (Driver _item in loaded_drivers)
            {
                // A newly seen AI driver clears rosterLoaded, so the collection step below runs
                // again.
                if (_item.isAI == 1) {
                    showOutput("Missing: " + _item.Name);
                    if (rosterLoaded)
                    {
                        rosterLoaded = false;
                    }
                }
                if ((_item.iRacingID == userID && updateMine) || _item.iRacingID != userID ) {

                    if (_item.isAI == 0)
                    {
                        // Entry format id=folder=team=number=ext, each ending in a comma; e.g.
                        // 123=mycar=0=7=,
                        list = list + _item.iRacingID + "=" + _item.CarDirectory + "=" + _item.TeamID + "=" + _item.Number + "=" + _item.CustomExt + ",";
                    }
                }
            }
            // With no human driver to fetch, only the collection step below may still run.
            if (list == "")
            {
                updating = false;
            }
            else
            {
                showOutput(list);
                // Form-encoded by hand; the values are not URL-escaped.
                string postData = "list=" + list + "&series=" + series_id.ToString() + "&league=" + league_id.ToString() + "&league_season=" + league_season.ToString() + "&night=" + night_mode + "&team=" + team_mode.ToString() + "&numbers=" + loadNumbers.ToString() + "&user=" + userID.ToString();
                byte[] data = Encoding.ASCII.GetBytes(postData);
                showOutput(postData);
                try
                {

                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(fetchUrl);
                    req.ProtocolVersion = HttpVersion.Version10;
                    req.Timeout = 1000000000;
                    req.ReadWriteTimeout = 1000000000;
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = data.Length;
                    req.Method = "POST";
                    req.KeepAlive = false;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (Stream stream = req.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    using (WebResponse serverResponse = req.GetResponse())
                    using (Stream stream = serverResponse.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        response = reader.ReadToEnd();
                        reader.Close();
                        stream.Close();
                    }

                }
                catch (Exception e)
                {
                    showOutput("Server timeout...");
                    showOutput(e.ToString());
                    // Removing the newcomers lets a later session-info change treat them as new
                    // and fetch again; lastUpdate already matches this version, so the retry waits
                    // for the next change.
                    foreach (Driver _failed in loaded_drivers)
                    {
                        Driver _cDriver = drivers.Single(r => r.iRacingID == _failed.iRacingID);
                        drivers.Remove(_cDriver);
                        showOutput("Removing driver " + _cDriver.Name);
                    }
                    refreshDriverGrid();
                    passed = false;
                    updating = false;
                }
                if (passed) {
                    IEnumerable<XElement> elements = XDocument.Parse(response).Descendants("Car"); 
                    if (elements.Count() > 0)
                    {
                        showOutput(response);
                        foreach (var element in elements)
                        {
                            if (!isPaintElement(element))
                            {
                                showOutput("Skipping paint with invalid location.");
                                continue;
                            }
                            dest = "";
                            ext = "";
                            if (element.Element("ext").Value != "")
                            {
                                ext = "_" + element.Element("ext").Value;
                            }
                            if (element.Element("type").Value == "car" || element.Element("type").Value == "car_num" || element.Element("type").Value == "car_decal")
                            {

                                dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".tga";
                                if (team_mode == 1)
                                {
                                    dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ext + ".tga";
                                }
                                try
                                {
                                    if (!Directory.Exists(iracingPath + element.Element("directory").Value))
                                    {
                                        Directory.CreateDirectory(iracingPath + element.Element("directory").Value);
                                    }
                                }
                                catch (Exception e)
                                {
                                    showOutput(Environment.NewLine +"ERROR: UNABLE TO CREATE DIRECTORY " + iracingPath + element.Element("directory").Value);
                                    showOutput(e.ToString());
                                }
                                
                            }
                            else if (element.Element("type").Value == "suit" || element.Element("type").Value == "helmet")
                            {
                                // Suit and helmet names here carry no extension.
                                dest = iracingPath + element.Element("type").Value + "_" + element.Element("userid").Value + ".tga";
                                if (team_mode == 1 && element.Element("type").Value == "suit")
                                {
                                    dest = iracingPath + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ".tga";
                                }
                            }
                            else if (element.Element("type").Value == "car_spec")
                            {
                                if (team_mode == 1)
                                {
                                    dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_team_" + element.Element("teamid").Value + ext + ".mip";
                                }
                                else
                                {
                                    dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".mip";
                                }
                                
                            }

                            // A carid already queued in this session is not queued twice.
                            if (!schemes.Exists(ss => ss.Id == element.Element("carid").Value))
                            {
                                if (File.Exists(dest))
                                {
                                    showOutput("Scheme Exists: " + dest);
                                    if (preDelete)
                                    {
                                        try
                                        {
                                            File.Delete(dest);
                                        }
                                        catch (Exception e)
                                        {
                                            showOutput(Environment.NewLine + "UNABLE TO DELETE FILE " + dest);
                                            showOutput(e.ToString());
                                        }
                                    }
                                }
                                // Helmets and non-team sessions match by user ID; team files match
                                // by team ID.
                                if (team_mode == 0 || element.Element("type").Value == "helmet")
                                {                           
                                    _driver = drivers.Find(x => x.iRacingID == Convert.ToInt32(element.Element("userid").Value));                              
                                }
                                else
                                {
                                    _driver = drivers.Find(x => x.TeamID == Convert.ToInt32(element.Element("teamid").Value));
                                }
                                if (_driver != null)
                                {
                                    PaintScheme scheme = new PaintScheme();
                                    scheme.Downloaded = false;
                                    scheme.Size = Convert.ToInt32(element.Element("filesize").Value);
                                    scheme.CompressedSize = Convert.ToInt32(element.Element("filesize").Value);
                                    scheme.Id = element.Element("carid").Value;
                                    scheme.Url = element.Element("file").Value;
                                    scheme.iRacingID = element.Element("userid").Value;
                                    scheme.FileType = element.Element("type").Value;
                                    scheme.CarDirectory = element.Element("directory").Value;
                                    scheme.caridx = _driver.Id;
                                    scheme.teamid = Convert.ToInt32(element.Element("teamid").Value);
                                    scheme.FileLocation = dest;
                                    lock (schemes) schemes.Add(scheme);
                                }
                                else
                                {
                                    // A file for the user's own ID with no matching driver entry
                                    // is still queued, aimed at the user's car index.
                                    if (userID == Convert.ToInt32(element.Element("userid").Value))
                                    {
                                        PaintScheme scheme = new PaintScheme();
                                        scheme.Downloaded = false;
                                        scheme.Size = Convert.ToInt32(element.Element("filesize").Value);
                                        scheme.CompressedSize = Convert.ToInt32(element.Element("filesize").Value);
                                        scheme.Id = element.Element("carid").Value;
                                        scheme.Url = element.Element("file").Value;
                                        scheme.iRacingID = element.Element("userid").Value;
                                        scheme.FileType = element.Element("type").Value;
                                        scheme.CarDirectory = element.Element("directory").Value;
                                        scheme.caridx = userCarIdx;
                                        scheme.teamid = Convert.ToInt32(element.Element("teamid").Value);
                                        scheme.FileLocation = dest;
                                        lock (schemes) schemes.Add(scheme);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Collection step: only with an AI roster that is not loaded yet and at least one AI
            // driver.
            if (rosterName != "" && !rosterLoaded && numAI > 0)
            {
                    showOutput("Getting Collection");
                passed = false;
                try
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (WebClient webClient = new WebClient())
                    {
                        // The session's starter count goes along as maxcars.
                        response = webClient.DownloadString(fetchCollectionUrl + "?id=" + rosterID + "&maxcars=" + maxCars.ToString());
                        passed = true;
                    }
                }
                catch (Exception e)
                {
                    showOutput("Unable to get cars for collection. " + e.ToString());
                }
                // A failed fetch leaves rosterLoaded false, so the next update tries again.
                if (passed)
                {
                    IEnumerable<XElement> elements = XDocument.Parse(response).Descendants("Car");
                    if (elements.Count() > 0)
                    {
                        showOutput(response);
                        Driver liveryCar;
                        foreach (var element in elements)
                        {
                            try
                            {
                                if (!isPaintElement(element))
                                {
                                    showOutput("Skipping paint with invalid location.");
                                    continue;
                                }
                                // Only for a driver with this userid that has no completed file
                                // yet. The driver entry is then found by name, and a missing name
                                // fails into the catch for this car.
                                if(drivers.Exists(ss => ss.iRacingID.ToString() == element.Element("userid").Value && !ss.Downloaded))
                                {                                    
                                    liveryCar = drivers.Find(x => x.Name == element.Element("name").Value);
                                    ext = "";
                                    if (liveryCar.CustomExt != "")
                                    {
                                        ext = "_" + liveryCar.CustomExt;
                                    }
                                    
                                    // Destination in the car folder: type car, user 5, folder x
                                    // and no extension give x\car_5.tga; a spec type gets
                                    // _spec.mip in place of .tga.
                                    dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + ".tga";
                                    if (element.Element("type").Value == "car_spec")
                                    {
                                        dest = iracingPath + element.Element("directory").Value + "\\" + element.Element("type").Value + "_" + element.Element("userid").Value + ext + "_spec.mip";
                                    }
                                    if (!Directory.Exists(iracingPath + element.Element("directory").Value))
                                    {
                                        Directory.CreateDirectory(iracingPath + element.Element("directory").Value);
                                    }
                                    if (File.Exists(dest))
                                    {
                                        showOutput("Scheme Exists: " + dest);
                                        if (preDelete)
                                        {
                                            try
                                            {
                                                File.Delete(dest);
                                            }
                                            catch (Exception e)
                                            {
                                                showOutput(Environment.NewLine + "UNABLE TO DELETE FILE " + dest);
                                                showOutput(e.ToString());
                                            }
                                        }
                                    }
                                    PaintScheme scheme = new PaintScheme();
                                    scheme.Downloaded = false;
                                    scheme.Size = Convert.ToInt32(element.Element("filesize").Value);
                                    // Progress for AI files uses filesize2 as the compressed size.
                                    scheme.CompressedSize = Convert.ToInt32(element.Element("filesize2").Value);
                                    scheme.Id = element.Element("carid").Value;
                                    scheme.Url = element.Element("file").Value;
                                    scheme.iRacingID = element.Element("userid").Value;
                                    scheme.FileType = element.Element("type").Value;
                                    scheme.CarDirectory = element.Element("directory").Value;
                                    scheme.FileLocation = dest;
                                    // isAI makes the completion reload textures regardless of
                                    // autoRefresh and copy the file into the roster folder.
                                    scheme.isAI = 1;
                                    scheme.caridx = liveryCar.Id;
                                    if (liveryCar.CustomExt != "") {
                                        try {
                                            // With a custom extension such as abc, the elements
                                            // abc_carid, abc_file and abc_spec_file supply the
                                            // variant; when one is missing the exception is
                                            // swallowed and the plain file stays.
                                            if (element.Element(liveryCar.CustomExt + "_carid").Value != "")
                                            {
                                                scheme.Url = element.Element(liveryCar.CustomExt + "_file").Value;
                                                try
                                                {
                                                    if (element.Element(liveryCar.CustomExt + "_spec_file").Value != "")
                                                    {
                                                        PaintScheme scheme_spec = new PaintScheme();
                                                        scheme_spec.Downloaded = false;
                                                        scheme_spec.Size = 0;
                                                        scheme_spec.CompressedSize = 0;
                                                        // The spec entry gets its own ID so it does not
                                                        // collide with the paint's.
                                                        scheme_spec.Id = "spec_" + scheme.Id;
                                                        scheme_spec.Url = element.Element(liveryCar.CustomExt + "_spec_file").Value;
                                                        scheme_spec.iRacingID = scheme.iRacingID;
                                                        scheme_spec.CarDirectory = scheme.CarDirectory;
                                                        scheme_spec.FileLocation = iracingPath + scheme.CarDirectory + "\\" + scheme.FileType + "_" + scheme.iRacingID + ext + "_spec.mip";
                                                        scheme_spec.isAI = 1;
                                                        scheme_spec.caridx = liveryCar.Id;
                                                        if (Directory.Exists(rostersPath + rosterName + "\\"))
                                                        {
                                                            scheme_spec.FileLocationAI = rostersPath + rosterName + "\\" + scheme.FileType + "_" + scheme.Id + ext + "_spec.mip";
                                                        }
                                                        scheme_spec.FileType = "car_spec";
                                                        lock (schemes) schemes.Add(scheme_spec);
                                                    }
                                                }catch
                                                {

                                                }
                                            }
                                        } catch (Exception) { }
                                    }
                                    // The roster folder copy is named <type>_<carid><ext>.tga;
                                    // spec types become <carid><ext>.mip.
                                    if (Directory.Exists(rostersPath + rosterName + "\\"))
                                    {
                                        scheme.FileLocationAI = rostersPath + rosterName + "\\" + element.Element("type").Value + "_" + element.Element("carid").Value + ext + ".tga";
                                        if (element.Element("type").Value == "car_spec" || element.Element("type").Value == "car_num_spec")
                                        {
                                            scheme.FileLocationAI = rostersPath + rosterName + "\\" + element.Element("carid").Value + ext + ".mip";
                                        }
                                    }
                                    // With a custom extension the spec comes from the _spec_file
                                    // entry above, so the element's own spec type is not queued.
                                    if ((element.Element("type").Value == "car_spec" || element.Element("type").Value == "car_num_spec") && liveryCar.CustomExt == "")
                                    {
                                        lock (schemes) schemes.Add(scheme);
                                    }
                                    else if (element.Element("type").Value != "car_spec" && element.Element("type").Value != "car_num_spec") {
                                        lock (schemes) schemes.Add(scheme);
                                    }
                                        
                                }
                            }catch(Exception e) 
                            {
                                showOutput(e.ToString());
                            }
                        }

                    }
                }


            }
            // Downloads start only when some driver was new in this pass.
            if (totaldrivers > 0)
            {
                refreshSchemeGrid();
                calculateTotalSize();
                DownloadFiles();
                // DownloadFiles returns once the transfers are started, so updating covers queuing
                // only and downloading covers the transfers.
                updating = false;
            }
        }

        /// <summary>
        /// Appends a line to the log box from any thread through BeginInvoke. BeginInvoke throws
        /// while the form has no window handle, before it is created or after it is destroyed, and
        /// the catch drops the line.
        /// </summary>
        private void showOutput(String txt)
        {
            try

            {
                BeginInvoke((MethodInvoker)(() => tbOutput.AppendText(txt + Environment.NewLine)));
            } catch(Exception) { }
        }

        /// <summary>
        /// Re-reads the driver list into its grid on the UI thread, in debug mode only.
        /// </summary>
        private void refreshDriverGrid()
        {
            if (debug_mode)
            {
                try
                {

                    BeginInvoke((MethodInvoker)(() => bindingD.ResetBindings(false)));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same as refreshDriverGrid, for the scheme list.
        /// </summary>
        private void refreshSchemeGrid()
        {
            if (debug_mode)
            {
                try
                {

                    BeginInvoke((MethodInvoker)(() => bindingS.ResetBindings(false)));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Session cleanup. Logs both lists and deletes the files of downloaded schemes when auto
        /// delete is on. It then always empties both lists, so the next session starts from
        /// scratch, and clears the downloading flag, which the completions of downloads still
        /// running no longer clear once they find no scheme.
        /// </summary>
        private void deleteFiles()
        {
            showOutput(Environment.NewLine + "Drivers");
            showOutput("ID|Name|caridx|Team ID|Directory");
            foreach (Driver _driver in drivers)
            {

                    showOutput(_driver.iRacingID.ToString() + "|" + _driver.Name + "|" + _driver.Id + "|" + _driver.TeamID + "|" + _driver.CarDirectory);

            }
            showOutput(Environment.NewLine + "Schemes");
            showOutput("ID|TP ID|Downloaded|caridx|Team ID|Directory");
            // The lock covers the whole loop, so download completions, which also lock the list,
            // wait until the cleanup is done.
            lock (schemes)
            foreach (PaintScheme _s in schemes)
            {
                showOutput(_s.iRacingID + "|" + _s.Id + "|" + _s.Downloaded.ToString() + "|" + _s.caridx + "|" + _s.teamid + "|" + _s.CarDirectory);

                // Downloaded entries include builder uploads and the roster folder copies of AI
                // files, so those copies are removed too; failed downloads are also marked
                // downloaded, and the exists check covers them.
                if (_s.Downloaded && autoDelete)
                {
                    try
                    {
                        if (File.Exists(_s.FileLocation)) {
                            File.Delete(_s.FileLocation);
                        }

                    }
                    catch (Exception e)
                    {
                        showOutput("ERROR DELETING FILE DURING CLEANUP " +_s.FileLocation);
                        showOutput(Environment.NewLine + e.ToString());
                    }
                }
            }
            drivers.Clear();
            refreshDriverGrid();
            lock (schemes) schemes.Clear();
            downloading = false;
            refreshSchemeGrid();

        }

        /// <summary>
        /// Starts a download for every pending scheme, with at most parallelDownloadsNum started at
        /// a time. Each WebClient carries the scheme ID in its QueryString, which WebClient appends
        /// to the request URL and which the completion handler uses to find the scheme.
        /// DownloadFileAsync returns once a transfer has started, so this method returns before the
        /// files arrive.
        /// </summary>
        private void DownloadFiles()
        {
            var options = new ParallelOptions() { MaxDegreeOfParallelism = parallelDownloadsNum };
            // Snapshot of the pending entries; entries added later wait for the next call.
            var itemsToDownload = schemes.FindAll(s => s.Downloaded == false);
            if (itemsToDownload.Count() != 0)
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                downloading = true;
                Parallel.ForEach(itemsToDownload, options, paint =>
                {
                    try
                    {
                        using (var client = new WebClient())
                        {
                            client.QueryString.Add("id", paint.Id);
                            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                            // Completions run under the schemes lock, one at a time.
                            client.DownloadFileCompleted += (s, args) => { lock (schemes) client_DownloadFileCompleted(s, args); };
                            // Temp names by type: spec maps as <id>.mip, paints as bzip2 archives
                            // <id>.tga.bz2, builder files as plain <id>.tga.
                            if (paint.FileType == "car_spec")
                            {
                                client.DownloadFileAsync(new Uri(paint.Url), temp_path + paint.Id + ".mip");
                            }
                            else if (!paint.Builder)
                            {
                                client.DownloadFileAsync(new Uri(paint.Url), temp_path + paint.Id + ".tga.bz2");
                            }
                            else {
                                client.DownloadFileAsync(new Uri(paint.Url), temp_path + paint.Id + ".tga");
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        showOutput("Unable to download file " + paint.Url);
                        showOutput(e.ToString());
                    }
                });
            }
            else
            {
                showOutput("Nothing to Download.");
                // An empty user-files run ends here, since no completion will end it.
                if (downloadingUserFiles)
                {

                    downloadingUserFiles = false;
                    userFiles_loaded = true;
                }
            }
        }

        private void DownloadFiles2()
        {
            try {
                
                var itemsToDownload = schemes.FindAll(s => s.Downloaded == false);
                if (itemsToDownload.Count == 0)
                {
                    showOutput("No Files To Download");
                    try
                    {

                        BeginInvoke((MethodInvoker)(() => lblStatus.Text = "All files up to date"));
                        BeginInvoke((MethodInvoker)(() => notifyIcon1.Text = "All files up to date"));
                        BeginInvoke((MethodInvoker)(() => statusToolStripMenuItem.Text = "All files up to date"));
                    }
                    catch (Exception) { }
                    downloading = false;
                    if (rosterName != "" && !rosterLoaded)
                    {
                        rosterLoaded = true;
                    }
                    if (downloadingUserFiles)
                    {
                        downloadingUserFiles = false;
                        schemes.Clear();
                        refreshSchemeGrid();
                    }
                }
                foreach (PaintScheme _paint in itemsToDownload)
                {
                    try
                    {
                        currentID = _paint.Id;
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        using (var client = new WebClient())
                        {
                            downloading = true;
                            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                            if (_paint.FileType == "car_spec")
                            {
                                client.DownloadFileAsync(new Uri(_paint.Url), temp_path + _paint.Id + ".mip");
                            } else if (!_paint.Builder)
                            {                                
                                client.DownloadFileAsync(new Uri(_paint.Url), temp_path + _paint.Id + ".tga.bz2");
                            }
                            else
                            {
                                client.DownloadFileAsync(new Uri(_paint.Url), temp_path + _paint.Id + ".tga");
                            }
                            return;
                        }

                    }
                    catch (Exception)
                    {
                        showOutput("Unable to download file " + _paint.Url);
                    }
                }
            
            }
            catch (Exception e)
            {
                showOutput(e.ToString());
            }
        }

        /// <summary>
        /// True when path resolves to folder itself or to something under it. The trailing
        /// directory separator added to root keeps a sibling such as "paint2" from matching "paint".
        /// GetFullPath resolves ".." first, so "paint\..\x" counts as outside. A path that cannot
        /// be resolved throws and counts as outside.
        /// </summary>
        private bool isInsideFolder(string path, string folder)
        {
            try
            {
                string root = Path.GetFullPath(folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || (full + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Vets the server fields that become parts of a file path. type, userid, teamid, ext and
        /// carid may not contain characters invalid in file names, which include slashes, so none
        /// can add a folder; missing fields pass. directory may hold subfolders but has to resolve
        /// inside the paint folder, so ..\x fails, while a missing directory stands for the paint
        /// folder itself and passes.
        /// </summary>
        private bool isPaintElement(XElement element)
        {
            foreach (string name in new[] { "type", "userid", "teamid", "ext", "carid" })
            {
                XElement field = element.Element(name);
                if (field != null && field.Value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return false;
                }
            }
            XElement directory = element.Element("directory");
            return isInsideFolder(iracingPath + (directory == null ? "" : directory.Value), iracingPath);
        }

        /// <summary>
        /// Copies src to dest in 2,048-byte chunks until Read returns 0.
        /// </summary>
        private static void Pump(Stream src, Stream dest)
        {
            var buffer = new byte[2048];
            int len;
            while ((len = src.Read(buffer, 0, buffer.Length)) > 0)
                dest.Write(buffer, 0, len);
        }

        /// <summary>
        /// Decompresses a bzip2 file into DstFile, creating or overwriting it. The using statements
        /// dispose the decompressor first, then the output, then the input.
        /// </summary>
        private void UnZip(string SrcFile, string DstFile)
        {
            showOutput("Extracting "+SrcFile);
            using (var input = File.OpenRead(SrcFile))
            using (var output = File.Create(DstFile))
            using (var decompressor = new Ionic.BZip2.BZip2InputStream(input))
                Pump(decompressor, output);
        }

        /// <summary>
        /// Finishes one download under the schemes lock. It finds the scheme by the id in the
        /// client's QueryString, moves or unpacks the temp file into place, marks the scheme and
        /// its driver done, and reloads the car's textures when its last file lands. A failed
        /// transfer is marked done without a retry. When nothing is pending any more, it ends the
        /// batch.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A scheme removed by deleteFiles in the meantime is not found, so only the final
            // pending check runs.
            PaintScheme scheme = schemes.FirstOrDefault(d => d.Id == ((WebClient)sender).QueryString["id"]);
            if (scheme != null)
            {
                if (e.Error != null || e.Cancelled)
                {
                    showOutput(e.Error.ToString());
                    showOutput("FAILED: " + scheme.Url);
                    // Marked done so the batch can finish; deleteFiles later finds no file to
                    // remove.
                    scheme.Downloaded = true;
                }
                else
                {
                    showOutput("Downloaded " + scheme.Url);
                    // Adds to the running total used by the progress percentage.
                    totalDownloaded += scheme.CompressedSize;
                    refreshSchemeGrid();
                    sendAnalytics("app://localhost/download/" + scheme.Id);
                    if (scheme.FileType == "car_spec")
                    {
                        try
                        {
                            // The old file is removed first because File.Move throws when the
                            // destination exists.
                            if (File.Exists(scheme.FileLocation))
                            {
                                File.Delete(scheme.FileLocation);
                            }
                            File.Move(temp_path + scheme.Id + ".mip", scheme.FileLocation);
                            if (Directory.Exists(rostersPath + rosterName + "\\") && scheme.isAI == 1)
                            {
                                // File.Copy throws when the roster copy already exists, and that
                                // is logged as a failed move. The copy gets its own done entry
                                // with ID <id>_1, so session cleanup removes it.
                                File.Copy(scheme.FileLocation, scheme.FileLocationAI);
                                PaintScheme newScheme = new PaintScheme();
                                newScheme.isAI = 1;
                                newScheme.FileLocation = scheme.FileLocationAI;
                                newScheme.iRacingID = scheme.iRacingID;
                                newScheme.Builder = false;
                                newScheme.caridx = scheme.caridx;
                                newScheme.Downloaded = true;
                                newScheme.Id = scheme.Id + "_1";
                                schemes.Add(newScheme);
                            }
                        }
                        catch (Exception _e)
                        {
                            showOutput(Environment.NewLine + "FAILED TO MOVE " + temp_path + scheme.Id + ".mip TO LOCATION " + scheme.FileLocation);
                            showOutput("Error: " + _e.ToString() + Environment.NewLine);
                        }
                    }
                    else if (!scheme.Builder)
                    {
                        try
                        {
                            if (File.Exists(scheme.FileLocation))
                            {
                                File.Delete(scheme.FileLocation);
                            }
                            UnZip(temp_path + scheme.Id + ".tga.bz2", scheme.FileLocation);

                            if (Directory.Exists(rostersPath + rosterName + "\\") && scheme.isAI == 1)
                            {
                                File.Copy(scheme.FileLocation, scheme.FileLocationAI);
                                PaintScheme newScheme = new PaintScheme();
                                newScheme.isAI = 1;
                                newScheme.FileLocation = scheme.FileLocationAI;
                                newScheme.iRacingID = scheme.iRacingID;
                                newScheme.Builder = false;
                                newScheme.caridx = scheme.caridx;
                                newScheme.Downloaded = true;
                                newScheme.Id = scheme.Id + "_1";
                                schemes.Add(newScheme);
                            }
                        }
                        catch (Exception _e)
                        {
                            showOutput(Environment.NewLine + "FAILED TO EXTRACT " + temp_path + scheme.Id + ".tga.bz2 TO LOCATION " + scheme.FileLocation);
                            showOutput("Error: " + _e.ToString() + Environment.NewLine);
                        }
                        // The archive is deleted even when unpacking failed; File.Delete does not
                        // throw on a missing file.
                        File.Delete(temp_path + scheme.Id + ".tga.bz2");
                    }
                    else
                    {
                        File.Move(temp_path + scheme.Id + ".tga", scheme.FileLocation);
                    }

                    scheme.Downloaded = true;
                    if (!downloadingUserFiles)
                    {
                        try
                        {
                            // Marks the driver at this car index done, which the collection step
                            // checks; skipped in user-files runs, and a missing driver is ignored.
                            drivers.FirstOrDefault(d => d.Id == scheme.caridx).Downloaded = true;
                        }
                        catch { }
                    }
                    // Example: car and car_spec both for user 123. The first completion finds the
                    // other still pending and only logs; the second finds none and reloads that
                    // car's index when autoRefresh is on. AI files reload every time.
                    if (((schemes.FirstOrDefault(d => d.iRacingID == scheme.iRacingID && d.Downloaded == false) == null && autoRefresh) || scheme.isAI == 1) )
                    {                       
                        sdk.BroadcastMessage(BroadcastMessageTypes.ReloadTextures, 1, scheme.caridx);
                        showOutput("Refreshed: " + scheme.iRacingID + "'s (" + scheme.caridx + ") files");
                    }
                    else
                    {
                        showOutput("More files to download for " + scheme.iRacingID);
                    }
                }
                if (schemes.FindAll(s => s.Downloaded == false).Count == 0)
                {
                    showOutput("Downloads Complete.");                    
                    downloading = false;
                    // Marks the roster loaded only after a normal run with AI drivers, so later
                    // updates skip the collection fetch.
                    if (rosterName != "" && !rosterLoaded && !downloadingUserFiles && numAI > 0)
                    {
                        rosterLoaded = true;
                    }
                    if (downloadingUserFiles)
                    {
                        downloadingUserFiles = false;
                        userFiles_loaded = true;
                        // Emptying the list after a user-files run keeps deleteFiles from removing
                        // the user's synced paints at session end.
                        schemes.Clear();
                        refreshSchemeGrid();
                    }
                    try
                    {
                        BeginInvoke((MethodInvoker)(() => lblStatus.Text = "All files up to date"));
                        BeginInvoke((MethodInvoker)(() => notifyIcon1.Text = "All files up to date"));
                        BeginInvoke((MethodInvoker)(() => statusToolStripMenuItem.Text = "All files up to date"));
                    }
                    catch (Exception) { }

                }
            }
        }

        private void client_DownloadFileCompleted2(object sender, AsyncCompletedEventArgs e)
        {
            PaintScheme scheme = schemes.FirstOrDefault(d => d.Id == currentID);
            try
            {
                if (scheme != null)
                {
                    if (e.Error != null || e.Cancelled)
                    {
                        showOutput(e.Error.ToString());
                        try
                        {
                            showOutput("NOT FOUND (" + scheme.numAttempts + ")" + scheme.Url);
                            if (scheme.FileType == "car_spec")
                            {
                                File.Delete(temp_path + scheme.Id + ".mip");
                            }
                            else
                            {
                                File.Delete(temp_path + scheme.Id + ".tga.bz2");
                            }
                        }catch(Exception _e) { showOutput(_e.ToString()); }
                       
                        if (scheme.numAttempts >= 1)
                        {
                            scheme.Downloaded = true;
                            refreshSchemeGrid();
                            totalDownloaded += scheme.CompressedSize;
                        }
                        else
                        {
                            scheme.Url = scheme.Url.Replace("https://dl.bridenix.gg", "https://dl1.bridenix.gg");
                            scheme.numAttempts = 1;
                        }

                    }
                    else
                    {
                        scheme.Downloaded = true;
                        refreshSchemeGrid();
                        totalDownloaded += scheme.CompressedSize;
                        showOutput("Downloaded " + scheme.Url);
                        sendAnalytics("app://localhost/download/" + currentID);
                        if (scheme.FileType == "car_spec")
                        {
                            try
                            {
                                if (File.Exists(scheme.FileLocation))
                                {
                                    File.Delete(scheme.FileLocation);
                                }
                                File.Move(temp_path + scheme.Id + ".mip", scheme.FileLocation);
                            }
                            catch (Exception _e)
                            {
                                showOutput(Environment.NewLine + "FAILED TO MOVE " + temp_path + scheme.Id + ".mip TO LOCATION " + scheme.FileLocation);
                                showOutput("Error: " + _e.ToString() + Environment.NewLine);
                            }
                        }
                        else if (!scheme.Builder)
                        {

                            
                            try
                            {
                                if (File.Exists(scheme.FileLocation))
                                {
                                    File.Delete(scheme.FileLocation);
                                }
                                UnZip(temp_path + scheme.Id + ".tga.bz2", scheme.FileLocation);
                            }
                            catch (Exception _e)
                            {
                                showOutput(Environment.NewLine + "FAILED TO EXTRACT " + temp_path + scheme.Id + ".tga.bz2 TO LOCATION " + scheme.FileLocation);
                                showOutput("Error: " + _e.ToString() + Environment.NewLine);
                            }

                            File.Delete(temp_path + scheme.Id + ".tga.bz2");
                        }
                        else
                        {
                            File.Move(temp_path + scheme.Id + ".tga", scheme.FileLocation);
                        }
                        if (((schemes.FirstOrDefault(d => d.iRacingID == scheme.iRacingID && d.Downloaded == false) == null && autoRefresh) || scheme.isAI == 1))
                        {
                            Thread.Sleep(1000);
                            sdk.BroadcastMessage(BroadcastMessageTypes.ReloadTextures, 1, scheme.caridx);
                            showOutput("Refreshed: " + scheme.iRacingID + "'s (" + scheme.caridx + ") files");
                        }
                        else
                        {
                            showOutput("More files to download for " + scheme.iRacingID);
                        }
                    }
                }
            } catch (Exception _e)
            {
                showOutput("ERROR client_DownloadFileCompleted: "+_e.ToString());
                scheme.Downloaded = true;
            }

            DownloadFiles();
        }

        /// <summary>
        /// Shows batch progress: bytes received by the reporting transfer plus the completed sizes,
        /// over the batch total, capped at 100. Example: 2,000,000 done and 500,000 received out of
        /// 5,000,000 give 50%. Math.Truncate drops the fraction.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytes_in = e.BytesReceived;
            double percentage = ((bytes_in + totalDownloaded) / totalSize) * 100;
            if (percentage > 100)
            {
                percentage = 100;
            }
            try {
                BeginInvoke((MethodInvoker)(() => lblStatus.Text = "Downloading " + Math.Truncate(percentage) + "%"));
            } catch(Exception ) { }
            
        }

        /// <summary>
        /// Starts a new progress batch: totals the CompressedSize of the pending schemes and resets
        /// the downloaded counter. Example: pending files of 3 MB and 2 MB give a total of 5 MB.
        /// </summary>
        private void calculateTotalSize()
        {
            var items = schemes.FindAll(s => s.Downloaded == false);
            totalSize = 0;
            totalDownloaded = 0;
            foreach (PaintScheme paint in items)
            {
                totalSize += paint.CompressedSize;
            }

        }

        /// <summary>
        /// Closing the window only hides it to the tray and shows the balloon for five seconds,
        /// unless exiting was set by a deliberate exit.
        /// </summary>
        private void Downloader_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!exiting)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                Hide();
                notifyIcon1.ShowBalloonTip(5000);
            }
        }


        /// <summary>
        /// Writes the log to an output file on the desktop, creating it and then truncating it as
        /// MyHandler does, and opens Explorer with the file selected.
        /// </summary>
        private void btn_save_output_Click(object sender, EventArgs e)
        {
            FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\TP Output.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter m_WriterStream = new StreamWriter(fs);
            m_WriterStream.Close();
            fs.Close();
            FileStream fs2 = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\TP Output.txt", FileMode.Truncate, FileAccess.Write);
            StreamWriter debug_log = new StreamWriter(fs2);
            debug_log.Write("BrideNix Debug Output" + Environment.NewLine);
            debug_log.Write("Version: " + version + Environment.NewLine + "(" + version + ")");
            debug_log.Write("Date/Time: " + DateTime.Now.ToString() + Environment.NewLine);
            debug_log.Write("============================================" + Environment.NewLine + Environment.NewLine);
            debug_log.Write(tbOutput.Text);
            debug_log.Close();
            fs2.Close();
            Process.Start("explorer.exe", "/select," + Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\TP Output.txt");

        }

        /// <summary>
        /// Process.Start with a URL hands it to the shell, which opens the default browser.
        /// </summary>
        private void launchBrideNixWebsiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start(tpurl + "/?utm_source=bridenix&utm_medium=downloader&utm_content=logo&utm_campaign=downloader2013");
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start(tpurl + "/page/Desktop?utm_source=bridenix&utm_medium=downloader&utm_content=about&utm_campaign=downloader2013");
        }

        /// <summary>
        /// Restores the hidden window from the tray menu.
        /// </summary>
        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Full shutdown. exiting is set first so FormClosing lets the form close; deleteFiles
        /// removes this session's downloaded files and deleteAllFiles sweeps the paint folder, both
        /// only when auto delete is on; then the worker threads are aborted and the listener closed
        /// before Application.Exit.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
            exiting = true;           
            deleteFiles();
            deleteAllFiles();
            if (sdk_thread != null)
            {
                sdk_thread.Abort();
                listener_thread.Abort();
                rosters_thread.Abort();
                userfiles_thread.Abort();
                listener.Close();
            }
                Application.Exit();
            
            
        }

        /// <summary>
        /// A left or middle click restores the window; a right click is left to the tray context
        /// menu.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) {
                Show();
                WindowState = FormWindowState.Normal;
            }
            
        }

        /// <summary>
        /// Grows or shrinks the options panel and the window by _y pixels and moves the Save button
        /// and the bottom row of labels with them. Callers pair their deltas: +40 and -40 for the
        /// Save and refresh buttons, +95 and -95 for the advanced options, and -135 once at
        /// startup. Does nothing in debug mode.
        /// </summary>
        private void adjustHeight(int _y)
        {
            if (!debug_mode) {
                panelOptions.Height = panelOptions.Height + _y;
                this.Height = this.Height + _y;
                this.btnSave.Location = new System.Drawing.Point(this.btnSave.Location.X, this.btnSave.Location.Y + _y);
                this.lblStatusWords.Location = new System.Drawing.Point(this.lblStatusWords.Location.X, this.lblStatusWords.Location.Y + _y);
                this.lblStatus.Location = new System.Drawing.Point(this.lblStatus.Location.X, this.lblStatus.Location.Y + _y);
                this.lblVersion.Location = new System.Drawing.Point(this.lblVersion.Location.X, this.lblVersion.Location.Y + _y);
                this.lblMyPaints.Location = new System.Drawing.Point(this.lblMyPaints.Location.X, this.lblMyPaints.Location.Y + _y);

            }

        }

        /// <summary>
        /// Toggles the advanced options group and its 95 pixels of space; lblDown_Click does the
        /// same.
        /// </summary>
        private void lblAdvanced_Click(object sender, EventArgs e)
        {
            if (gbAdvanced.Visible)
            {
                adjustHeight(-95);
                gbAdvanced.Visible = false;
                lblDown.Text = "↓";
            }
            else
            {
                adjustHeight(95);
                gbAdvanced.Visible = true;
                lblDown.Text = "↑";
            }
        }

        /// <summary>
        /// Only shows Save; the Run value is written when saveConfig runs.
        /// </summary>
        private void cbAutoStart_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded) { 
                showSave();
            }
        }

        private void lblVersion_Click(object sender, EventArgs e)
        {
            Process.Start(tpurl+ "/page/Desktop?utm_source=bridenix&utm_medium=downloader&utm_content=about&utm_campaign=downloader2013");
        }

        private void lblMyPaints_Click(object sender, EventArgs e)
        {
            Process.Start(tpurl + "/dashboard?utm_source=bridenix&utm_medium=downloader&utm_content=about&utm_campaign=downloader2013");
        }

        private void lblDown_Click(object sender, EventArgs e)
        {
            if (gbAdvanced.Visible)
            {
                adjustHeight(-95);
                lblDown.Text = "↓";
                gbAdvanced.Visible = false;
            }
            else
            {
                adjustHeight(95);
                lblDown.Text = "↑";
                gbAdvanced.Visible = true;
            }
        }

        /// <summary>
        /// Shows the Save button once and makes room for it; saveConfig hides it again.
        /// </summary>
        private void showSave()
        {
            if (!btnSave.Visible)
            {
                btnSave.Visible = true;
                adjustHeight(40);
            }
        }

        /// <summary>
        /// Toggles the log box on its current visibility rather than on Checked, and only when
        /// online and not in debug mode; the setting itself is recorded only after config has
        /// loaded.
        /// </summary>
        private void cbOutput_CheckedChanged(object sender, EventArgs e)
        {
            if (!debug_mode && !panelLoading.Visible) {
                if (tbOutput.Visible)
                {
                    Width = 400;
                    tbOutput.Visible = false;
                    btn_save_output.Visible = false;
                }
                else
                {
                    Width = 1193;
                    tbOutput.Visible = true;
                    btn_save_output.Visible = true;
                }
            }
            
            if (configLoaded)
            {
                showActivity = cbOutput.Checked;
                showSave();
            }

        }

        /// <summary>
        /// The field changes at once, so the new setting takes effect right away; Save only stores
        /// it in config.xml.
        /// </summary>
        private void cbAutoRefresh_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded)
            {
                autoRefresh = cbAutoRefresh.Checked;
                showSave();
            }

        }

        private void cbAutoDelete_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded)
            {
                autoDelete = cbAutoDelete.Checked;
                showSave();
            }
        }

        private void cbPreDelete_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded)
            {
                preDelete = cbPreDelete.Checked;
                showSave();
            }
        }

        private void cbMyPaints_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded)
            {
                updateMine = cbMyPaints.Checked;
                showSave();
            }
        }

        /// <summary>
        /// Connection checks are skipped during a session.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (!iRacingRunning)
            {
                checkConnection();
            }
        }

        /// <summary>
        /// One-shot: hides the window to the tray on its first tick and stops; only the "min"
        /// argument starts it.
        /// </summary>
        private void minimizeTimer_Tick(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            Hide();
            minimizeTimer.Stop();
        }

        private void connectionTimer_Tick(object sender, EventArgs e)
        {
            if (!iRacingRunning)
            {
                checkConnection();
            }
        }

        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Posts a pageview event with cmd as the URL to the analytics endpoint, synchronously on
        /// the calling thread. The request carries userIP in X-Forwarded-For and a constant browser
        /// user agent, and failures are only logged. Callers include the UI timer and the download
        /// completion handler, which runs under the schemes lock.
        /// </summary>
        private void sendAnalytics(string cmd) {
            // cmd is placed in the JSON without escaping, so it must not contain quotes.
            string json = "{\"name\":\"pageview\",\"url\":\"" + cmd + "\",\"domain\":\"downloader-beta\"}";
            byte[] data = Encoding.ASCII.GetBytes(json);
            try
            {

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://plausible.bridenix.com/api/event");
                req.ProtocolVersion = HttpVersion.Version10;
                req.Timeout = 1000000000;
                req.ReadWriteTimeout = 1000000000;
                req.ContentType = "application/json";
                req.ContentLength = data.Length;
                req.Method = "POST";
                req.KeepAlive = false;
                req.Headers.Add("X-Forwarded-For: "+userIP);
                req.UserAgent = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_6) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/85.0.4183.121 Safari/537.36 OPR/71.0.3770.284";

                System.IO.Stream stream = req.GetRequestStream();
                stream.Write(data, 0, data.Length);

                using (WebResponse serverResponse = req.GetResponse())
                using (Stream stream2 = serverResponse.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream2))
                {
                    reader.ReadToEnd();
                    reader.Close();
                    stream2.Close();
                }
                stream.Close();
            }catch(Exception e) { showOutput(e.ToString()); }

        }

        private void analyticsTimer_Tick(object sender, EventArgs e)
        {
            if (iRacingRunning)
            {
                sendAnalytics("app://localhost/version/" + version);
            }
        }

        /// <summary>
        /// Re-download: deleteFiles removes the downloaded files when auto delete is on and empties
        /// both lists, the roster state is reset, and lastUpdate ends at 0, so the SDK loop sees
        /// the session-info counter as new on its next pass, unless the counter is itself 0, and
        /// updateDrivers fetches every driver again. notrunning stays false, so the join steps do
        /// not repeat.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            deleteFiles();
            lastUpdate = -1;
            drivers.Clear();
            refreshDriverGrid();
            lock (schemes) schemes.Clear();
            refreshSchemeGrid();
            rosterLoaded = false;
            numAI = 0;
            lastUpdate = 0;
        }

        /// <summary>
        /// Only shows Save; saveConfig is what turns a sync on.
        /// </summary>
        private void cbSyncUser_CheckedChanged(object sender, EventArgs e)
        {
            if (configLoaded)
            {
                showSave();
            }
        }

        /// <summary>
        /// Designer cleanup of the components container, which holds the timers, the tray icon and
        /// its menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The form is built at the large debug size, and the constructor resizes
        /// it to 400x330, or to 1195x595 in debug mode. Timer intervals are set here: updateTimer
        /// 21,600,000 ms (six hours), connectionTimer 5,000 ms and analyticsTimer 240,000 ms (four
        /// minutes), while minimizeTimer keeps the default. The loading panel starts visible and
        /// the options panel hidden until checkConnection succeeds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Downloader));
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.schemesGrid = new System.Windows.Forms.DataGridView();
            this.driversGrid = new System.Windows.Forms.DataGridView();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btn_save_output = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.statusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchBrideNixWebsiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.lblDown = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblAdvanced = new System.Windows.Forms.Label();
            this.gbAdvanced = new System.Windows.Forms.GroupBox();
            this.cbSyncUser = new System.Windows.Forms.CheckBox();
            this.cbOutput = new System.Windows.Forms.CheckBox();
            this.cbPreDelete = new System.Windows.Forms.CheckBox();
            this.cbMyPaints = new System.Windows.Forms.CheckBox();
            this.cbAutoDelete = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbAutoStart = new System.Windows.Forms.CheckBox();
            this.cbAutoRefresh = new System.Windows.Forms.CheckBox();
            this.lblStatusWords = new System.Windows.Forms.Label();
            this.lblMyPaints = new System.Windows.Forms.Label();
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.minimizeTimer = new System.Windows.Forms.Timer(this.components);
            this.connectionTimer = new System.Windows.Forms.Timer(this.components);
            this.panelLoading = new System.Windows.Forms.Panel();
            this.lblVersion2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.analyticsTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.schemesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.driversGrid)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.panelOptions.SuspendLayout();
            this.gbAdvanced.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelLoading.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // tbOutput
            // 
            this.tbOutput.Location = new System.Drawing.Point(816, 12);
            this.tbOutput.Margin = new System.Windows.Forms.Padding(6);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbOutput.Size = new System.Drawing.Size(1538, 406);
            this.tbOutput.TabIndex = 0;
            // 
            // schemesGrid
            // 
            this.schemesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.schemesGrid.Location = new System.Drawing.Point(816, 596);
            this.schemesGrid.Margin = new System.Windows.Forms.Padding(6);
            this.schemesGrid.Name = "schemesGrid";
            this.schemesGrid.RowHeadersWidth = 82;
            this.schemesGrid.Size = new System.Drawing.Size(1542, 467);
            this.schemesGrid.TabIndex = 4;
            // 
            // driversGrid
            // 
            this.driversGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.driversGrid.Location = new System.Drawing.Point(12, 596);
            this.driversGrid.Margin = new System.Windows.Forms.Padding(6);
            this.driversGrid.Name = "driversGrid";
            this.driversGrid.RowHeadersWidth = 82;
            this.driversGrid.Size = new System.Drawing.Size(766, 467);
            this.driversGrid.TabIndex = 6;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(118, 527);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(270, 25);
            this.lblStatus.TabIndex = 7;
            this.lblStatus.Text = "Searching for cars on track";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(514, 527);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(146, 26);
            this.lblVersion.TabIndex = 8;
            this.lblVersion.Text = "Version: 2.0.0";
            this.lblVersion.Click += new System.EventHandler(this.lblVersion_Click);
            // 
            // btn_save_output
            // 
            this.btn_save_output.Location = new System.Drawing.Point(2208, 433);
            this.btn_save_output.Margin = new System.Windows.Forms.Padding(6);
            this.btn_save_output.Name = "btn_save_output";
            this.btn_save_output.Size = new System.Drawing.Size(150, 44);
            this.btn_save_output.TabIndex = 9;
            this.btn_save_output.Text = "Save Output";
            this.btn_save_output.UseVisualStyleBackColor = true;
            this.btn_save_output.Visible = false;
            this.btn_save_output.Click += new System.EventHandler(this.btn_save_output_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "BrideNix is still running. You can click here to open the options.";
            this.notifyIcon1.BalloonTipTitle = "Still Running";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Searching for cars on track";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusToolStripMenuItem,
            this.launchBrideNixWebsiteToolStripMenuItem,
            this.preferencesToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(408, 194);
            // 
            // statusToolStripMenuItem
            // 
            this.statusToolStripMenuItem.Enabled = false;
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            this.statusToolStripMenuItem.Size = new System.Drawing.Size(407, 38);
            this.statusToolStripMenuItem.Text = "iRacing not running";
            // 
            // launchBrideNixWebsiteToolStripMenuItem
            // 
            this.launchBrideNixWebsiteToolStripMenuItem.Name = "launchBrideNixWebsiteToolStripMenuItem";
            this.launchBrideNixWebsiteToolStripMenuItem.Size = new System.Drawing.Size(407, 38);
            this.launchBrideNixWebsiteToolStripMenuItem.Text = "Launch BrideNix website";
            this.launchBrideNixWebsiteToolStripMenuItem.Click += new System.EventHandler(this.launchBrideNixWebsiteToolStripMenuItem_Click);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(407, 38);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(407, 38);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(407, 38);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // panelOptions
            // 
            this.panelOptions.Controls.Add(this.btnRefresh);
            this.panelOptions.Controls.Add(this.lblDown);
            this.panelOptions.Controls.Add(this.btnSave);
            this.panelOptions.Controls.Add(this.lblAdvanced);
            this.panelOptions.Controls.Add(this.gbAdvanced);
            this.panelOptions.Controls.Add(this.groupBox1);
            this.panelOptions.Location = new System.Drawing.Point(12, 12);
            this.panelOptions.Margin = new System.Windows.Forms.Padding(6);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(766, 504);
            this.panelOptions.TabIndex = 11;
            this.panelOptions.Visible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(18, 444);
            this.btnRefresh.Margin = new System.Windows.Forms.Padding(6);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(248, 44);
            this.btnRefresh.TabIndex = 15;
            this.btnRefresh.Text = "Re-Download Paints";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Visible = false;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // lblDown
            // 
            this.lblDown.AutoSize = true;
            this.lblDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDown.Location = new System.Drawing.Point(220, 171);
            this.lblDown.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDown.Name = "lblDown";
            this.lblDown.Size = new System.Drawing.Size(24, 26);
            this.lblDown.TabIndex = 1;
            this.lblDown.Text = "↓";
            this.lblDown.Click += new System.EventHandler(this.lblDown_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(594, 444);
            this.btnSave.Margin = new System.Windows.Forms.Padding(6);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(150, 44);
            this.btnSave.TabIndex = 14;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Visible = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblAdvanced
            // 
            this.lblAdvanced.AutoSize = true;
            this.lblAdvanced.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAdvanced.Location = new System.Drawing.Point(30, 173);
            this.lblAdvanced.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblAdvanced.Name = "lblAdvanced";
            this.lblAdvanced.Size = new System.Drawing.Size(188, 25);
            this.lblAdvanced.TabIndex = 12;
            this.lblAdvanced.Text = "Advanced Options";
            this.lblAdvanced.Click += new System.EventHandler(this.lblAdvanced_Click);
            // 
            // gbAdvanced
            // 
            this.gbAdvanced.Controls.Add(this.cbSyncUser);
            this.gbAdvanced.Controls.Add(this.cbOutput);
            this.gbAdvanced.Controls.Add(this.cbPreDelete);
            this.gbAdvanced.Controls.Add(this.cbMyPaints);
            this.gbAdvanced.Controls.Add(this.cbAutoDelete);
            this.gbAdvanced.Location = new System.Drawing.Point(18, 173);
            this.gbAdvanced.Margin = new System.Windows.Forms.Padding(6);
            this.gbAdvanced.Name = "gbAdvanced";
            this.gbAdvanced.Padding = new System.Windows.Forms.Padding(6);
            this.gbAdvanced.Size = new System.Drawing.Size(726, 260);
            this.gbAdvanced.TabIndex = 4;
            this.gbAdvanced.TabStop = false;
            this.gbAdvanced.Text = "Advanced Options";
            this.gbAdvanced.Visible = false;
            // 
            // cbSyncUser
            // 
            this.cbSyncUser.AutoSize = true;
            this.cbSyncUser.Location = new System.Drawing.Point(12, 221);
            this.cbSyncUser.Margin = new System.Windows.Forms.Padding(6);
            this.cbSyncUser.Name = "cbSyncUser";
            this.cbSyncUser.Size = new System.Drawing.Size(394, 29);
            this.cbSyncUser.TabIndex = 6;
            this.cbSyncUser.Text = "Keep my paints synced from website";
            this.cbSyncUser.UseVisualStyleBackColor = true;
            this.cbSyncUser.CheckedChanged += new System.EventHandler(this.cbSyncUser_CheckedChanged);
            // 
            // cbOutput
            // 
            this.cbOutput.AutoSize = true;
            this.cbOutput.Location = new System.Drawing.Point(12, 179);
            this.cbOutput.Margin = new System.Windows.Forms.Padding(6);
            this.cbOutput.Name = "cbOutput";
            this.cbOutput.Size = new System.Drawing.Size(284, 29);
            this.cbOutput.TabIndex = 5;
            this.cbOutput.Text = "Show output from activity";
            this.cbOutput.UseVisualStyleBackColor = true;
            this.cbOutput.CheckedChanged += new System.EventHandler(this.cbOutput_CheckedChanged);
            // 
            // cbPreDelete
            // 
            this.cbPreDelete.AutoSize = true;
            this.cbPreDelete.Checked = true;
            this.cbPreDelete.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPreDelete.Location = new System.Drawing.Point(12, 90);
            this.cbPreDelete.Margin = new System.Windows.Forms.Padding(6);
            this.cbPreDelete.Name = "cbPreDelete";
            this.cbPreDelete.Size = new System.Drawing.Size(642, 29);
            this.cbPreDelete.TabIndex = 3;
            this.cbPreDelete.Text = "Clean up drivers’ existing paint files before fetching new paints";
            this.cbPreDelete.UseVisualStyleBackColor = true;
            this.cbPreDelete.CheckedChanged += new System.EventHandler(this.cbPreDelete_CheckedChanged);
            // 
            // cbMyPaints
            // 
            this.cbMyPaints.AutoSize = true;
            this.cbMyPaints.Checked = true;
            this.cbMyPaints.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMyPaints.Location = new System.Drawing.Point(12, 135);
            this.cbMyPaints.Margin = new System.Windows.Forms.Padding(6);
            this.cbMyPaints.Name = "cbMyPaints";
            this.cbMyPaints.Size = new System.Drawing.Size(256, 29);
            this.cbMyPaints.TabIndex = 1;
            this.cbMyPaints.Text = "Update my own paints";
            this.cbMyPaints.UseVisualStyleBackColor = true;
            this.cbMyPaints.CheckedChanged += new System.EventHandler(this.cbMyPaints_CheckedChanged);
            // 
            // cbAutoDelete
            // 
            this.cbAutoDelete.AutoSize = true;
            this.cbAutoDelete.Checked = true;
            this.cbAutoDelete.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAutoDelete.Location = new System.Drawing.Point(12, 46);
            this.cbAutoDelete.Margin = new System.Windows.Forms.Padding(6);
            this.cbAutoDelete.Name = "cbAutoDelete";
            this.cbAutoDelete.Size = new System.Drawing.Size(483, 29);
            this.cbAutoDelete.TabIndex = 2;
            this.cbAutoDelete.Text = "Clean up downloaded files when I exit iRacing";
            this.cbAutoDelete.UseVisualStyleBackColor = true;
            this.cbAutoDelete.CheckedChanged += new System.EventHandler(this.cbAutoDelete_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbAutoStart);
            this.groupBox1.Controls.Add(this.cbAutoRefresh);
            this.groupBox1.Location = new System.Drawing.Point(18, 13);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(726, 148);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "General";
            // 
            // cbAutoStart
            // 
            this.cbAutoStart.AutoSize = true;
            this.cbAutoStart.Location = new System.Drawing.Point(12, 46);
            this.cbAutoStart.Margin = new System.Windows.Forms.Padding(6);
            this.cbAutoStart.Name = "cbAutoStart";
            this.cbAutoStart.Size = new System.Drawing.Size(410, 29);
            this.cbAutoStart.TabIndex = 0;
            this.cbAutoStart.Text = "Start BrideNix on system startup";
            this.cbAutoStart.UseVisualStyleBackColor = true;
            this.cbAutoStart.CheckedChanged += new System.EventHandler(this.cbAutoStart_CheckedChanged);
            // 
            // cbAutoRefresh
            // 
            this.cbAutoRefresh.AutoSize = true;
            this.cbAutoRefresh.Checked = true;
            this.cbAutoRefresh.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAutoRefresh.Location = new System.Drawing.Point(12, 90);
            this.cbAutoRefresh.Margin = new System.Windows.Forms.Padding(6);
            this.cbAutoRefresh.Name = "cbAutoRefresh";
            this.cbAutoRefresh.Size = new System.Drawing.Size(309, 29);
            this.cbAutoRefresh.TabIndex = 0;
            this.cbAutoRefresh.Text = "Automatically refresh paints";
            this.cbAutoRefresh.UseVisualStyleBackColor = true;
            this.cbAutoRefresh.CheckedChanged += new System.EventHandler(this.cbAutoRefresh_CheckedChanged);
            // 
            // lblStatusWords
            // 
            this.lblStatusWords.AutoSize = true;
            this.lblStatusWords.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatusWords.Location = new System.Drawing.Point(22, 527);
            this.lblStatusWords.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblStatusWords.Name = "lblStatusWords";
            this.lblStatusWords.Size = new System.Drawing.Size(87, 26);
            this.lblStatusWords.TabIndex = 12;
            this.lblStatusWords.Text = "Status:";
            // 
            // lblMyPaints
            // 
            this.lblMyPaints.AutoSize = true;
            this.lblMyPaints.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblMyPaints.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMyPaints.Location = new System.Drawing.Point(670, 527);
            this.lblMyPaints.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblMyPaints.Name = "lblMyPaints";
            this.lblMyPaints.Size = new System.Drawing.Size(108, 26);
            this.lblMyPaints.TabIndex = 13;
            this.lblMyPaints.Text = "My Paints";
            this.lblMyPaints.Click += new System.EventHandler(this.lblMyPaints_Click);
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 21600000;
            this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            // 
            // minimizeTimer
            // 
            this.minimizeTimer.Tick += new System.EventHandler(this.minimizeTimer_Tick);
            // 
            // connectionTimer
            // 
            this.connectionTimer.Interval = 5000;
            this.connectionTimer.Tick += new System.EventHandler(this.connectionTimer_Tick);
            // 
            // panelLoading
            // 
            this.panelLoading.Controls.Add(this.lblVersion2);
            this.panelLoading.Controls.Add(this.label1);
            this.panelLoading.Controls.Add(this.pictureBox1);
            this.panelLoading.Location = new System.Drawing.Point(12, 12);
            this.panelLoading.Margin = new System.Windows.Forms.Padding(6);
            this.panelLoading.Name = "panelLoading";
            this.panelLoading.Size = new System.Drawing.Size(766, 573);
            this.panelLoading.TabIndex = 14;
            // 
            // lblVersion2
            // 
            this.lblVersion2.AutoSize = true;
            this.lblVersion2.Location = new System.Drawing.Point(616, 521);
            this.lblVersion2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblVersion2.Name = "lblVersion2";
            this.lblVersion2.Size = new System.Drawing.Size(145, 25);
            this.lblVersion2.TabIndex = 2;
            this.lblVersion2.Text = "Version: 2.0.8";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(134, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(438, 31);
            this.label1.TabIndex = 1;
            this.label1.Text = "Waiting for internet connection...";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(160, 81);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(440, 423);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // analyticsTimer
            // 
            this.analyticsTimer.Interval = 240000;
            this.analyticsTimer.Tick += new System.EventHandler(this.analyticsTimer_Tick);
            // 
            // Downloader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(2384, 1090);
            this.Controls.Add(this.lblMyPaints);
            this.Controls.Add(this.lblStatusWords);
            this.Controls.Add(this.panelOptions);
            this.Controls.Add(this.btn_save_output);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.driversGrid);
            this.Controls.Add(this.schemesGrid);
            this.Controls.Add(this.tbOutput);
            this.Controls.Add(this.panelLoading);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MaximizeBox = false;
            this.Name = "Downloader";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "BrideNix";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Downloader_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.schemesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.driversGrid)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.panelOptions.ResumeLayout(false);
            this.panelOptions.PerformLayout();
            this.gbAdvanced.ResumeLayout(false);
            this.gbAdvanced.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelLoading.ResumeLayout(false);
            this.panelLoading.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
