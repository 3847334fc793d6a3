/*
 * Runs a tray-resident launcher window that watches for supported games and starts or closes a
 * companion executable to match. The constructor reads the launcher settings, creates the tray
 * icon and subscribes to the game checker's static Checked event. It also prepares one reusable
 * Process object for the companion, with an elevated verb when RunAs is set. On each Checked
 * event, GameChecked writes the chosen game's preset path to a shared file and starts the
 * companion if no copy is running, or closes it when no game is seen. Window_Loaded syncs the
 * checkboxes, creates missing preset files, fills the assignment grid and starts an asynchronous
 * version check. Settings changed in the UI live in l_settings and are written by SaveToFile on
 * close or at once for preset and RunAs changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;

namespace WelmeTix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Uses the first AssemblyTitleAttribute; when there is none or its title is empty, falls
        /// back to the assembly file name without extension taken from CodeBase. The result builds
        /// the window header and is compared in Window_Loaded to pick the shortcut name.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor; }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        /// <summary>
        /// Taken from the window resources in the constructor; its tooltip text changes between
        /// hidden and shown states.
        /// </summary>
        private H.NotifyIcon.TaskbarIcon tbi;
        /// <summary>
        /// Guards against a second launch while an elevated start is pending; set just before Start
        /// in GameChecked and cleared on the next event that reports no game.
        /// </summary>
        private bool runAsInProgress = false;
        /// <summary>
        /// One Process object is reused for every start; CloseMainWindow and Kill act on the
        /// process it last started, not on copies found only by name.
        /// </summary>
        private Process syvaNor;
        private Process UWVeditor;
        /// <summary>
        /// Gates all work in GameChecked; set true in the constructor and by checking the
        /// auto-start box, false after a manual start or unchecking it.
        /// </summary>
        private bool autoStartAllowed;
        private static string settingsFile = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SyvaNor-Wings\\LauncherSettings.cfg";
        Wings.AppSettings commonSettings = new Wings.AppSettings(Wings.GameChecker.SettingsFolder + "\\CommonData.cfg");
        /// <summary>
        /// Its text is overwritten with the full path of the preset for the game just detected.
        /// </summary>
        string lastLoadedFile = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SyvaNor-Wings\\PresetToLoad";
        LauncherSettings l_settings = new LauncherSettings(settingsFile);
        PluginManager pm;
        /// <summary>
        /// Built once in the constructor; every status title is this prefix plus a suffix, and
        /// GameChecked compares Title against those exact strings.
        /// </summary>
        private string header;
        private Wings.GameChecker gameCheck;

        /// <summary>
        /// Backs the preset grid; rebuilt from l_settings by makePresetsAssignmentsList after
        /// loading and after each change.
        /// </summary>
        private List<presetsAssignment> presetsAssignments = new List<presetsAssignment>();
        string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
        string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        /// <summary>
        /// Base name of the .appref-ms shortcut looked up in the desktop and startup folders;
        /// Window_Loaded switches it for the beta build before any lookup.
        /// </summary>
        string title = "SyvaNor-Wings";

        /// <summary>
        /// Assigned in checkVersion and passed to Dispatcher.Invoke so the label is updated on the
        /// UI thread.
        /// </summary>
        Action<string, SolidColorBrush> setParams;

        /// <summary>
        /// One grid row per game; GameTitle holds the enum name as text, which
        /// ChangePresetAssignment matches back to decide which setting to change.
        /// </summary>
        private class presetsAssignment
        {
            public string GameTitle { get; set; }
            public string CurrentPreset { get; set; }
        }

        /// <summary>
        /// The order matters: header must exist before Title is set and before any status title is
        /// compared, and settings must be read before the RunAs verb is applied to the companion
        /// process.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // With title "X" and version 2.4 the header is "X |  Version 2.4 | ", with two spaces
            // after the first bar.
            header = AssemblyTitle + " |  Version " + AssemblyVersion + " | ";
            this.Title = header;
            this.tbi = (H.NotifyIcon.TaskbarIcon)this.FindResource("MyNotifyIcon");
            // An icon held in resources is only created on request.
            this.tbi.ForceCreate(false);

            gameCheck = new Wings.GameChecker(commonSettings, 3000);
            //subscribe
            tbi.TrayLeftMouseDown += new RoutedEventHandler(Tbi_TrayLeftMouseDown);
            // Checked is a static event on the checker type; GameChecked marshals itself to the UI
            // thread when raised from another one.
            Wings.GameChecker.Checked += new EventHandler(GameChecked);
            PluginManager.AddToLog_PM += new TransferString(this.addToLogWindow);
            //start
            l_settings.PathToFile = settingsFile;
            // Log lines written here already depend on the EnableLogging value just read, so this
            // message appears only if logging was saved as on; a saved StartHidden hides the
            // window before it is first shown.
            if (l_settings.ReadFromFile())
            {
                addToLogWindow("Got settings from " + l_settings.PathToFile);
                if (l_settings.StartHidden)
                {
                    Hide();
                }
            }
            else
            {
                addToLogWindow("Couldn't read settings from .cfg file");
                // When the settings cannot be read, the settings folder is created if absent so
                // later preset copies and preset-path writes have a target; a failure is logged
                // even with logging off.
                if (!System.IO.Directory.Exists(Wings.GameChecker.SettingsFolder))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(Wings.GameChecker.SettingsFolder);
                        addToLogWindow("Added a directory for settings " + Wings.GameChecker.SettingsFolder);
                    }
                    catch (Exception e)
                    {
                        addToLogWindow(e.Message, true);
                    }

                }
            }

            pm = new PluginManager();
            pm.AddOrUpdatePlugin();

            // The executable is named without a folder; the runas verb asks Windows for elevation
            // at each Start, and checkBoxRunAs_Click changes the verb later.
            syvaNor = new Process();
            syvaNor.StartInfo.FileName = "SyvaNor-Wings.exe";
            if (l_settings.RunAs)
            {
                syvaNor.StartInfo.Verb = "runas";
            }

            UWVeditor = new Process();
            UWVeditor.StartInfo.FileName = "UWVeditor.exe";
            // Auto start begins allowed at every launch; only the auto-start box handlers and a
            // manual start change it afterwards.
            autoStartAllowed = true;
        }

        /// <summary>
        /// Tray click brings the window back and resets the tooltip changed by button_Hide_Click.
        /// </summary>
        private void Tbi_TrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            this.Show();
            this.tbi.ToolTipText = "SyvaNor-Wings Launcher";
        }

        /// <summary>
        /// Reacts to each checker event: with no game it closes the companion and toggles the
        /// status title; with a game it records the preset path and starts the companion if none is
        /// running. Nothing happens while auto start is disabled.
        /// </summary>
        private void GameChecked(object sender, EventArgs e)
        {
            // Re-raises itself on the UI thread with the same arguments and returns, so the code
            // below always runs on the UI thread and may touch Title and the log box.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new EventHandler(GameChecked), new object[] { sender, e });
                return;
            }

            if (autoStartAllowed)
            {
                switch (gameCheck.GameRunning)
                {
                    case Wings.Games.None:
                    {
                        // With no game running, no elevated start is awaited any more: the program
                        // may have started, been closed, or its elevation prompt cancelled.
                        runAsInProgress = false;
                        try
                        {
                            // When a copy is found by name, the window of the process last started
                            // here is asked to close; with RunAs it then blocks the UI thread for
                            // one second and kills that process if any copy is still listed.
                            Process[] pByName = Process.GetProcessesByName("SyvaNor-Wings");
                            if (pByName.Length > 0)
                            {
                                syvaNor.CloseMainWindow();
                                addToLogWindow("SyvaNor-Wings close");
                                if (l_settings.RunAs)
                                {
                                    Thread.Sleep(1000);
                                    killSyvaNor();
                                }
                            }
                        }
                        catch (Exception) { }

                        // While no game runs, each event flips the title between the two messages,
                        // giving a visible alternation; any other title, such as a game name or
                        // "AutoStart Disabled", becomes "AutoStart Enabled".
                        if (Title == header + "AutoStart Enabled")
                        {
                            this.Title = header + "Watching for Games...";
                        }
                        else if (Title == header + "Watching for Games...")
                        {
                            this.Title = header + "AutoStart Enabled";
                        }
                        else
                        {
                            this.Title = header + "AutoStart Enabled";
                        }

                        break;
                    }
                    default:
                    {
                        // Shows the detected game's enum name after the header.
                        this.Title = header + gameCheck.GameRunning;
                        try
                        {
                            // Rewritten on every event while a game runs; for a game with no
                            // mapped preset the file name is empty, so the written path ends with
                            // the backslash after the settings folder.
                            System.IO.File.WriteAllText(this.lastLoadedFile, Wings.GameChecker.SettingsFolder + "\\" + definePresetFileNameToLoad(gameCheck.GameRunning));
                            Process[] pByName = Process.GetProcessesByName("SyvaNor-Wings");
                            // The check is by process name, not by the syvaNor object, so a copy
                            // started outside the launcher also counts as running.
                            if (pByName.Length <= 0)
                            {
                                if (!runAsInProgress)
                                {
                                    try
                                    {
                                        if (l_settings.RunAs)
                                        {
                                            // Set before Start so that, while the elevation prompt
                                            // is open and no process is listed yet, the next poll
                                            // does not launch a second copy; it is cleared when a
                                            // poll sees no game.
                                            runAsInProgress = true;
                                        }
                                        syvaNor.Start();
                                        addToLogWindow("SyvaNor-Wings starts in " + gameCheck.GameRunning.ToString() + " mode");
                                    }
                                    catch (System.ComponentModel.Win32Exception)
                                    {
                                        // Start throws Win32Exception both when the executable
                                        // cannot be found and when an elevation prompt is
                                        // cancelled; both are counted here.
                                        this.fileNotFound++;
                                    }
                                    catch (Exception ex)
                                    {
                                        addToLogWindow(ex.Message, true);
                                    }
                                    // The warning appears on an attempt that leaves the count at
                                    // exactly 1; a second failure moves it to 2 and later failures
                                    // stay silent.
                                    if (this.fileNotFound == 1)
                                    {
                                        // Colour code 1 turns the whole log box red.
                                        addToLogWindow("SyvaNor-Wings.exe file could not be found by Launcher", true, 1);
                                        MessageBox.Show(this, "Looks like SyvaNor-Wings.exe file is quarantined or removed by antiviral software and could not be found by Launcher. Please check your antiviral software activity history and settings. Add SyvaNor-Wings.exe file to exclusions", this.AssemblyTitle + " info");
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            addToLogWindow(ex.Message, true);
                        }
                        break;

                    }
                }
            }
        }

        /// <summary>
        /// Kills the process last started through syvaNor, but only while some copy is listed by
        /// name; it throws when the object has no process, and both callers wrap it in try.
        /// </summary>
        private void killSyvaNor()
        {
            Process[] pByName = Process.GetProcessesByName("SyvaNor-Wings");
            if (pByName.Length > 0)
            {
                syvaNor.Kill();
            }
        }

        /// <summary>
        /// Maps a detected game to its configured preset file name; None and any unmapped value
        /// give an empty string.
        /// </summary>
        private string definePresetFileNameToLoad(Wings.Games game)
        {
            switch (game)
            {
                case Wings.Games.Falcon_BMS:
                {
                    return l_settings.Falcon_BMSpresetFile;
                }
                case Wings.Games.Aerofly_FS_2:
                {
                    return l_settings.Aerofly_FS_2presetFile;
                }
                case Wings.Games.War_Thunder_Aviation:
                {
                    return l_settings.War_Thunder_Aviation_presetFile;
                }
                case Wings.Games.IL_2_Great_Battles:
                {
                    return l_settings.IL2_Great_Battles_presetFile;
                }
                case Wings.Games.Condor_2:
                {
                    return l_settings.Condor_2_presetFile;
                }
                default:
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Copies a default preset into the settings folder for each assigned file that is missing;
        /// existing files are never overwritten.
        /// </summary>
        private void makePresetFiles()
        {
            // These four games share the Preset1.xml template; if two of them name the same file,
            // the second pass finds the first copy and skips it.
            List<string> presetNames = new List<string>();
            presetNames.Add(l_settings.Falcon_BMSpresetFile);
            presetNames.Add(l_settings.Aerofly_FS_2presetFile);
            presetNames.Add(l_settings.IL2_Great_Battles_presetFile);
            presetNames.Add(l_settings.Condor_2_presetFile);
            foreach(var name in presetNames)
            {
                string fileName = Wings.GameChecker.SettingsFolder + "\\" + name;
                if (!System.IO.File.Exists(fileName))
                {
                    // The templates come from the program's own folder, whatever the working
                    // directory; a missing template throws out of Window_Loaded.
                    System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Preset1.xml"), fileName);
                }
            }
            // The remaining assignment gets its own template, WTApreset.xml, copied the same way
            // only when missing.
            string WTAfile = Wings.GameChecker.SettingsFolder + "\\" + l_settings.War_Thunder_Aviation_presetFile;
            if (!System.IO.File.Exists(WTAfile))
            {
                System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WTApreset.xml"), WTAfile);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Show();
        }

        /// <summary>
        /// Close raises Window_Closing, which saves settings and closes the companion.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e) { this.Close(); }

        /// <summary>
        /// Only the in-memory setting changes here; it reaches the file when Window_Closing or
        /// another handler calls SaveToFile.
        /// </summary>
        private void checkBoxLog_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkBoxLog.IsChecked == true)
            {
                l_settings.EnableLogging = true;
                // Turning logging on clears earlier text.
                textBox.Clear();
            }
            else
            {
                l_settings.EnableLogging = false;
            }
        }

        /// <summary>
        /// The confirmation is forced so it shows even with logging off; a clipboard failure is
        /// logged the same way.
        /// </summary>
        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(textBox.Text);
                addToLogWindow("Copied!", true);
            } catch (Exception ex) { addToLogWindow(ex.Message, true); }
        }

        /// <summary>
        /// A line is shown only while logging is on or when forced; colour 0 keeps the current
        /// colour, 1 makes the whole box red and any other value black.
        /// </summary>
        private void addToLogWindow(string str, bool forced = false, int colorCode = 0)
        {
            if (l_settings.EnableLogging || forced)
            {
                switch (colorCode)
                {
                    case 0:
                        {
                            break;
                        }
                    case 1:
                    {
                        textBox.Foreground = Brushes.Red;
                        break;
                    }
                    default:
                    {
                        textBox.Foreground = Brushes.Black;
                        break;
                    }
                }
                // Time parts are not zero padded, so 9:05:03 appears as "9:5:3".
                textBox.AppendText(Environment.NewLine + System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":" + System.DateTime.Now.Second + " " + str);
                // Scrolls so the newest line stays visible.
                textBox.PageDown();
            }
        }

        /// <summary>
        /// Called only through setParams on the UI thread, from the version-check continuation.
        /// </summary>
        private void setLabelTextAndColor(string text, SolidColorBrush color)
        {
            this.labelCheckVersionResult.Text = text;
            this.labelCheckVersionResult.Foreground = color;
        }

        /// <summary>
        /// Fetches the remote version text for the current title and, in a continuation off the UI
        /// thread, compares it with the local major and minor numbers, posting the label text
        /// through the dispatcher. The outer catch sees only exceptions thrown while starting the
        /// request, not those raised inside the continuation.
        /// </summary>
        private void checkVersion()
        {
            setParams = new Action<string, SolidColorBrush>(this.setLabelTextAndColor);

            try
            {
                string uptodate = "";
                string couldnot = "Couldn't check for SyvaNor - Wings updates";
                string web = "";
                ActualVersion.Get(this.title)
                    .ContinueWith(t =>
                    {
                        // A failed request shows the "couldn't check" text in black.
                        if (t.IsFaulted)
                        {
                            this.Dispatcher.Invoke(this.setParams, new object[] { couldnot, Brushes.Black });
                            return;
                        }
                        web = t.Result;
                        if (web.Length > 0)
                        {
                            int majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;
                            int minorVersion = Assembly.GetExecutingAssembly().GetName().Version.Minor;
                            // The remote text is read as "major;minor;message"; with fewer than
                            // three parts the label is left unchanged.
                            string[] parts = web.Split(';');
                            if (parts.Length >= 3)
                            {
                                string avInfo = String.Format("This application version is out of date. Actual version is {0}.{1}. {2}", parts[0], parts[1], parts[2]);
                                // Example: local 2.4 against remote "2;5;Get it" passes the major
                                // test, fails the minor one, and shows "Actual version is 2.5. Get
                                // it" in red.
                                if (majorVersion < Convert.ToInt16(parts[0]))
                                {
                                    this.Dispatcher.Invoke(this.setParams, new object[] { avInfo, Brushes.Red });
                                    return;
                                }
                                if (majorVersion == Convert.ToInt16(parts[0]) && minorVersion < Convert.ToInt16(parts[1]))
                                {
                                    this.Dispatcher.Invoke(this.setParams, new object[] { avInfo, Brushes.Red });
                                    return;
                                }
                                // Not behind the remote version, so up to date; a newer major
                                // counts too, as local 3.1 against remote 2.4.
                                this.Dispatcher.Invoke(this.setParams, new object[] { uptodate, Brushes.Black });
                                return;
                            }

                        }
                        else
                        {
                            this.Dispatcher.Invoke(this.setParams, new object[] { couldnot, Brushes.Black });
                        }
                        return;
                    });
            }
            catch (Exception ex)
            {
                this.addToLogWindow("Version Check: " + ex.Message);
            }
        }


        /// <summary>
        /// Checkboxes mirror the loaded settings, except the startup box, which reflects whether
        /// the startup shortcut exists; title must be chosen before that lookup, and preset files
        /// must exist before the grid and the game handler use them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.checkBoxLog.IsChecked = this.l_settings.EnableLogging;
            this.checkBoxSH.IsChecked = this.l_settings.StartHidden;
            this.checkBoxRunAs.IsChecked = this.l_settings.RunAs;
            if (AssemblyTitle == "beta SyvaNor-Wings-Launcher")
            {
                title = "beta SyvaNor-Wings";
            }
            this.checkBoxSwW.IsChecked = System.IO.File.Exists(startupFolder + "\\" + title + ".appref-ms");
            makePresetFiles();
            makePresetsAssignmentsList();
            labelCheckVersionResult.Text = "";
            checkVersion();
        }

        /// <summary>
        /// Saves settings first, then asks the companion to close; with RunAs it blocks one second
        /// and kills the process if still listed, whether or not a copy was found before. Errors
        /// are dropped so closing always goes on.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            l_settings.SaveToFile();
            try
            {
                Process[] pByName = Process.GetProcessesByName("SyvaNor-Wings");
                if (pByName.Length > 0)
                {
                    syvaNor.CloseMainWindow();
                }
                if (l_settings.RunAs)
                {
                    Thread.Sleep(1000);
                    killSyvaNor();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds all five rows from l_settings; ItemsSource is set to null and back because
        /// reassigning the same List instance alone would not make the grid re-read it.
        /// </summary>
        private void makePresetsAssignmentsList()
        {
            presetsAssignments.Clear();
            presetsAssignments.Add(new presetsAssignment() { GameTitle = Wings.Games.Falcon_BMS.ToString(), CurrentPreset = l_settings.Falcon_BMSpresetFile });
            presetsAssignments.Add(new presetsAssignment() { GameTitle = Wings.Games.War_Thunder_Aviation.ToString(), CurrentPreset = l_settings.War_Thunder_Aviation_presetFile });
            presetsAssignments.Add(new presetsAssignment() { GameTitle = Wings.Games.Aerofly_FS_2.ToString(), CurrentPreset = l_settings.Aerofly_FS_2presetFile });
            presetsAssignments.Add(new presetsAssignment() { GameTitle = Wings.Games.IL_2_Great_Battles.ToString(), CurrentPreset = l_settings.IL2_Great_Battles_presetFile });
            presetsAssignments.Add(new presetsAssignment() { GameTitle = Wings.Games.Condor_2.ToString(), CurrentPreset = l_settings.Condor_2_presetFile });
            pAL_dataGrid.ItemsSource = null;
            pAL_dataGrid.ItemsSource = presetsAssignments;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its DataGridRow, then lets the user
        /// pick a preset for that row's game. Only the file name is kept, so a file chosen outside
        /// the settings folder is later looked up inside it. A cancelled dialog changes nothing; a
        /// choice is saved at once and the grid rebuilt.
        /// </summary>
        private void ChangePresetAssignment(object sender, RoutedEventArgs e)
        {
            for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                if (visual is System.Windows.Controls.DataGridRow)
                {
                    System.Windows.Controls.DataGridRow row = (System.Windows.Controls.DataGridRow)visual;
                    // Rows whose item is not a preset assignment, such as a new-item placeholder,
                    // end the search without opening a dialog.
                    if (!(row.Item is presetsAssignment))
                    {
                        break;
                    }
                    string game = ((presetsAssignment)row.Item).GameTitle;
                    Microsoft.Win32.OpenFileDialog odialog = new Microsoft.Win32.OpenFileDialog();
                    odialog.DefaultExt = ".xml";
                    odialog.Filter = "SyvaNor presets files (.xml)|*.xml";
                    odialog.InitialDirectory = Wings.GameChecker.SettingsFolder;
                    odialog.Multiselect = false;
                    if (odialog.ShowDialog() == true)
                    {
                        string file = System.IO.Path.GetFileName(odialog.FileName);
                        if (game == Wings.Games.Falcon_BMS.ToString())
                        {
                            l_settings.Falcon_BMSpresetFile = file;
                        }
                        else if (game == Wings.Games.War_Thunder_Aviation.ToString())
                        {
                            l_settings.War_Thunder_Aviation_presetFile = file;
                        }
                        else if (game == Wings.Games.Aerofly_FS_2.ToString())
                        {
                            l_settings.Aerofly_FS_2presetFile = file;
                        }
                        else if (game == Wings.Games.IL_2_Great_Battles.ToString())
                        {
                            l_settings.IL2_Great_Battles_presetFile = file;
                        }
                        else if (game == Wings.Games.Condor_2.ToString())
                        {
                            l_settings.Condor_2_presetFile = file;
                        }
                        l_settings.SaveToFile();
                        makePresetsAssignmentsList();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the companion only if no copy is listed by name, yet logs the start either way;
        /// here a Win32Exception shows the warning directly instead of using the counter. Auto
        /// start is then turned off whether or not the start succeeded.
        /// </summary>
        private void button_MS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process[] pByName = Process.GetProcessesByName("SyvaNor-Wings");
                if (pByName.Length <= 0)
                {
                    syvaNor.Start();
                }
                this.addToLogWindow("SyvaNor-Wings start in Manual mode");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Windows.MessageBox.Show("Looks like SyvaNor-Wings.exe file is quarantined or removed by antiviral software and could not be found by Launcher. Please check your antiviral software activity history and settings. Add SyvaNor-Wings.exe file to exclusions", this.AssemblyTitle + " info");
            }
            catch (Exception ex)
            {
                addToLogWindow(ex.Message, true);
            }

            autoStartAllowed = false;
            // Clearing the box also raises its Unchecked handler; if it was already clear, only
            // autoStartAllowed changes and the title stays as it is.
            if (checkBox_AST.IsChecked == true)
            {
                checkBox_AST.IsChecked = false;
                this.Title = header + "AutoStart Disabled";
                tbi.ShowNotification("SyvaNor-Wings Launcher", "Auto Start is disabled", H.NotifyIcon.Core.NotificationIcon.Info);
            }
        }

        /// <summary>
        /// The tooltip tells the user how to bring the window back; Tbi_TrayLeftMouseDown resets
        /// it.
        /// </summary>
        private void button_Hide_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            this.tbi.ToolTipText = "Click to open SyvaNor-Wings Launcher";
        }

        /// <summary>
        /// Starts the editor only when no process of that name is listed, so repeated clicks do not
        /// open more copies.
        /// </summary>
        private void button_UwvEditor_Click(object sender, RoutedEventArgs e)
        {
            Process[] pByName = Process.GetProcessesByName("UWVeditor");
            if (pByName.Length <= 0)
            {
                UWVeditor.Start();
                addToLogWindow("UWVeditor start");
            }
        }

        private void checkBox_AST_Checked(object sender, RoutedEventArgs e)
        {
            autoStartAllowed = true;
            this.Title = header + "AutoStart Enabled";
        }

        private void checkBox_AST_Unchecked(object sender, RoutedEventArgs e)
        {
            autoStartAllowed = false;
            this.Title = header + "AutoStart Disabled";
        }

        /// <summary>
        /// Checking copies the desktop shortcut into the startup folder after the user confirms,
        /// overwriting any older copy; with no desktop shortcut, or on Cancel, the box is cleared
        /// again. Unchecking deletes the startup copy if present. A failed copy is dropped and
        /// leaves the box checked.
        /// </summary>
        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxSwW.IsChecked == true)
            {
                if (System.IO.File.Exists(desktopFolder + "\\" + title + ".appref-ms"))
                {
                    try
                    {
                        if (MessageBox.Show("Since my current un-install method can not remove startup shortcut," +
                            $@" in case of permanent removing of '{title}' please refer to its User Guide (see a link at the top) to remove it properly or uncheck this box prior to un-installation." +
                            @" If you understand that, agree and want to continue with the operation - press [OK], otherwise - press [Cancel]",
                            AssemblyTitle, MessageBoxButton.OKCancel)
                            == MessageBoxResult.OK)
                        {
                            System.IO.File.Copy(desktopFolder + "\\" + title + ".appref-ms", startupFolder + "\\" + title + ".appref-ms", true);
                        }
                        else
                        {
                            checkBoxSwW.IsChecked = false;
                        }
                    }
                    catch (Exception) { }
                }
                else
                {
                    checkBoxSwW.IsChecked = false;
                    return;
                }

            }
            else
            {
                if (System.IO.File.Exists(startupFolder + "\\" + title + ".appref-ms"))
                {
                    System.IO.File.Delete(startupFolder + "\\" + title + ".appref-ms");
                }
            }
        }

        /// <summary>
        /// Changes only the in-memory setting; it is written when settings are next saved.
        /// </summary>
        private void checkBox_SH_Checked(object sender, RoutedEventArgs e)
        {
            l_settings.StartHidden = true;
        }

        /// <summary>
        /// Clears the start-hidden setting, despite the handler's name.
        /// </summary>
        private void checkBox_Tray_Unchecked(object sender, RoutedEventArgs e)
        {
            l_settings.StartHidden = false;
        }

        /// <summary>
        /// Opens the link through the shell; Handled is set only when the start succeeds, and a
        /// failure is logged.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            } catch (Exception ex) { addToLogWindow(ex.Message, true); }
        }

        /// <summary>
        /// Right-click on the manual-start button opens the program's own folder.
        /// </summary>
        private void button_MS_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
            catch (Exception ex)
            {
                this.addToLogWindow(ex.Message, true);
            }
        }

        private void ButtonOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                addToLogWindow("Program folder is " + path);
                Process.Start(path);
            }
            catch (Exception ex)
            {
                this.addToLogWindow(ex.Message);
            }
        }

        /// <summary>
        /// Counts Win32Exceptions from automatic starts in GameChecked; only the count of 1
        /// triggers the warning box.
        /// </summary>
        private int fileNotFound = 0;
        /// <summary>
        /// Both paths are relative, so they resolve against the current working directory rather
        /// than the program folder used by makePresetFiles; the copy source has no extension and is
        /// copied only when the executable is missing.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!System.IO.File.Exists("SyvaNor-Wings.exe"))
                {
                    System.IO.File.Copy(@"Restore\SyvaNor-Wings", "SyvaNor-Wings.exe");
                    MessageBox.Show("Missing SyvaNor-Wings.exe file was added", "Restore SyvaNor-Wings file");
                }
                else
                {
                    MessageBox.Show("SyvaNor-Wings.exe file seems to be fine", "Restore SyvaNor-Wings file");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Restore SyvaNor-Wings file");
            }
        }

        /// <summary>
        /// Changes the verb on the existing process object, so it applies from the next Start; the
        /// setting is saved at once rather than on close.
        /// </summary>
        private void checkBoxRunAs_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkBoxRunAs.IsChecked == true)
            {
                syvaNor.StartInfo.Verb = "runas";
                l_settings.RunAs = true;
                l_settings.SaveToFile();
            }
            else
            {
                syvaNor.StartInfo.Verb = "";
                l_settings.RunAs = false;
                l_settings.SaveToFile();
            }
        }
    }
}
