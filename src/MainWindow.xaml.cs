/*
 * Drives a static verification run on one driver project from a window. The constructor takes the
 * project path, configuration and platform from the command line and checks them against the
 * MSBuild project. It then detects the driver type and fills the rule list, rule sets, schedule
 * and resource controls from the data folder of the SDV installation, and loads any earlier
 * results. Starting a run writes the rule choice and resource settings into the driver folder,
 * then executeSDV builds listed libraries and runs msbuild's sdv target through a generated
 * runsdvui.cmd under cmd.exe. A chain of FileSystemWatchers turns each *.done result file into
 * entries and counters, while output lines advance a stage value that checkCompletion turns into
 * an error message. Most run state lives in static fields shared by the UI thread, worker threads
 * and watcher callbacks, and other threads change the UI only through Dispatcher.BeginInvoke
 * helpers.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using MsBuildEnvironment;
using System.Collections;
using System.Globalization;

namespace SDVController
{
    /// <summary>
    /// Main window of the static driver verification controller:
    /// lets the user select rules, libraries, resources and a start time,
    /// runs the verification of the driver project and shows its results.
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// MSBuild tools version passed whenever a ProjectInstance of the driver project is
        /// created, in checkConfigurationAndPlatform and detectDriverType.
        /// </summary>
        private static String toolsVersion = "12.0";

        /// <summary>
        /// Start info of the verification cmd.exe process built in executeSDV;
        /// defect_RequestNavigate reassigns it when it launches sdvdefect.exe, so it only reflects
        /// the latest launch.
        /// </summary>
        static private System.Diagnostics.ProcessStartInfo psi = null;
        /// <summary>
        /// The running cmd.exe verification process, set before it starts and cleared when it exits
        /// or is stopped; CloseWindow treats a non-null value as a run in progress, and killSDV
        /// kills it.
        /// </summary>
        static Process currentProc = null;
        /// <summary>
        /// Thread that sleeps until a scheduled start and then runs executeSDV; killSDV aborts it,
        /// and a non-null value also makes CloseWindow ask before closing.
        /// </summary>
        static Thread sdvParentThread = null;

        // current stage while driver verification is running
        static private int verificationStatus = (int)VerificationStatus.Start;
        /// <summary>
        /// Stage values advance in this order as outputStringProcessor sees the matching progress
        /// lines; each value names the last step seen finishing, and checkCompletion maps it to the
        /// message for the step after it.
        /// </summary>
        private enum VerificationStatus
        {
            /// <summary>
            /// Starting at 1 makes the others 2 to 5; they are stored as int in verificationStatus
            /// and compared through casts.
            /// </summary>
            Start=1,
            Build,
            Scan,
            Compile,
            Check,
        }

        // verification status
        static private int rulesToCheckCount = 0;
        /// <summary>
        /// Counts precondition rules, called properties here: rules flagged Precondition plus every
        /// PreconditionRules entry of check_sdv.xml, added up in setupResultProcessor. Together
        /// with rulesToCheckCount it forms the progress bar maximum.
        /// </summary>
        static private int propertiesToCheckCount = 0;
        /// <summary>
        /// Incremented once per non-precondition .done file in processFileBody; the run counts as
        /// complete when it equals rulesToCheckCount plus previousDifferentRuleCount.
        /// </summary>
        static private int rulesCheckedCount = 0;
        static private int propertiesCheckedCount = 0;
        /// <summary>
        /// Entry points of the driver from check_sdv.xml; the displayed test count is totalTestsRun
        /// multiplied by this value.
        /// </summary>
        static private int entryPointCount = 0;
        /// <summary>
        /// Set from the Loc value of check_sdv.xml in setupResultProcessor and reset to zero by
        /// resetResultsPane.
        /// </summary>
        static private int linesOfCodeCount = 0;
        /// <summary>
        /// One per result whose Error is above zero; once positive, the defects label is shown in
        /// bold.
        /// </summary>
        static private int errorCount = 0;
        /// <summary>
        /// Sum of Iterations over all results read so far; displayed multiplied by the entry point
        /// count.
        /// </summary>
        static private int totalTestsRun = 0;
        /// <summary>
        /// Set by the stop button so that checkCompletion reports nothing for a run the user ended;
        /// cleared at each start.
        /// </summary>
        static private bool sdvWasKilled = false;
        /// <summary>
        /// All standard output lines of the run except library and build warning lines;
        /// checkCompletion searches it for the exit code line and copies it to the alerts box on
        /// failure. resetResultsPane empties it.
        /// </summary>
        static private String cumulativeOutput = String.Empty;
        /// <summary>
        /// Filled by detectDriverType, with KMDF turned into WDF; it names the subfolder of
        /// sdvPath\data that supplies rules, rule sets and default configuration.
        /// </summary>
        static private String detectedDriverType = String.Empty;

        // directory path to driver base directory
        private String sdvPath = String.Empty;

        // results representations
        static private System.Collections.Generic.List<RuleResult> ruleResults = new System.Collections.Generic.List<RuleResult>();
        /// <summary>
        /// Both lists are bound as ItemsSource in the constructor, so they are cleared and refilled
        /// but never replaced; being plain Lists, the views need Items.Refresh after each change.
        /// </summary>
        static private System.Collections.Generic.List<RuleResult> preconditionResults = new System.Collections.Generic.List<RuleResult>();
        static private System.Collections.Generic.List<RuleResult> preprocessedResults = new System.Collections.Generic.List<RuleResult>();

        // watchers
        static System.IO.FileSystemWatcher resultFileSystemWatcher = null;
        /// <summary>
        /// Three watchers form a chain: sdvWatcher sees the sdv folder created in the driver
        /// folder, sdvDirectoryWatcher then sees sdv\results created, and resultFileSystemWatcher
        /// then sees each *.done file appear there.
        /// </summary>
        static System.IO.FileSystemWatcher sdvWatcher = null;
        static System.IO.FileSystemWatcher sdvDirectoryWatcher = null;

        // the current folder that has driver
        private String driverBaseDir = String.Empty;
        /// <summary>
        /// Only the file name of the project; it is joined with driverBaseDir for MSBuild calls and
        /// passed bare to msbuild in batch files that first change to driverBaseDir.
        /// </summary>
        private String driverProjectName = String.Empty;
        // not used
        private String driverSysName = String.Empty;
        /// <summary>
        /// Configuration and platform come from the second and third arguments; they are exported
        /// as CONFIGURATION_SDV and PLATFORM_SDV and passed to every msbuild call.
        /// </summary>
        private String driverConfiguration = String.Empty;
        private String driverPlatform = String.Empty;
        private static string[] platforms = new string[] { "x86", "x64", "arm" };

        /// <summary>
        /// If this file sits next to the executing assembly, a cloud entry is added as the first
        /// item of the processor combo box.
        /// </summary>
        private const string cloudSettingsXmlFileName = "SDVCloudConfig.xml";
        /// <summary>
        /// Decides how the processor combo index is read: with cloud on, index 0 is the cloud item
        /// and index n means n local threads; otherwise index n means n + 1 threads. Example with
        /// cloud on: index 3 gives 3 threads.
        /// </summary>
        private bool cloudEnabled = false;
        /// <summary>
        /// Set by writeControllerConfiguration when the cloud item is chosen; executeSDV then adds
        /// " /cloud" to the inputs passed to msbuild.
        /// </summary>
        private bool cloudRun = false;

        // is 24 hour time used for date time selection
        static private bool is24Hour = false;

        // for default values
        private static int timeout_default;
        /// <summary>
        /// Both defaults come from the configuration in the installation data folder, before any
        /// driver sdv-default.xml overrides the shown values; the reset button restores them.
        /// Timeout is kept in minutes.
        /// </summary>
        private static int spaceout_default;

        /// <summary>
        /// Rule names found in the check_sdv.xml of the previous run, captured by
        /// processPreviousResults before the new run starts.
        /// </summary>
        static private Hashtable previousRulesTable = new Hashtable();
        /// <summary>
        /// Number of previous rule names not present in the new run, computed in
        /// setupResultProcessor; it is added to rulesToCheckCount in the completion test of
        /// processFileBody.
        /// </summary>
        static private int previousDifferentRuleCount = 0;

        /// <summary>
        /// Last entry of the RuleSets combo box; when chosen, the rule check boxes become editable
        /// and the checked rules, not a rule set name, are written to sdv-user.sdv.
        /// </summary>
        private const String CustomRuleSelection = "Custom rule selection";
        private ArrayList lastSelectedRules = null;
        /// <summary>
        /// Rule names to show when the custom selection is chosen; null until first needed, when
        /// they are read from sdv-user.sdv, and later saved from the check boxes whenever the
        /// custom entry is left.
        /// </summary>
        private ArrayList customRules = null;
        /// <summary>
        /// True from disableControlsForRunMode until enableControlsForNotRunMode; while set, a rule
        /// set change keeps rule check boxes and selection buttons disabled.
        /// </summary>
        static private bool sdvRunning = false;

        /// <summary>
        /// Parameters to start SDV - set as State necessitated by ThreadPool usage
        /// </summary>
        class State
        {
            /// <summary>
            /// Set by libs just before it signals the handle; false when any library failed to be
            /// written, run or published.
            /// </summary>
            public bool result;
            /// <summary>
            /// Library project paths copied from the list box on the UI thread, so that libs never
            /// touches controls from the thread pool.
            /// </summary>
            public ArrayList librariesList;
            public String driverConfiguration;
            public String driverPlatform;
            // Thread communication - wait until this event handle is signaled
            public EventWaitHandle eventWaitHandle = new ManualResetEvent(false);
        }

        /// <summary>
        /// _setButtons serves as the general parameterless callback for Dispatcher.BeginInvoke,
        /// including tab switching and refreshing result views, not just buttons.
        /// </summary>
        private delegate void _setButtons();
        private delegate void _setProgressBarAmount(int min, int max, int amount, System.Windows.Controls.ProgressBar pb);
        private delegate void _updateProgressBar(bool status);
        private delegate void _updateTextBlock(String text, TextBlock t);
        private delegate void _updateTextBox(String text, TextBox t);
        private delegate void _updateUI(object o);

        /// <summary>
        /// Constructor
        /// 
        /// we expect three command line arguments in the following order
        /// 1) driver project file path
        /// 2) configuration
        /// 3) platform
        /// 
        /// </summary>
        public MainWindow()
        {
            // GetCommandLineArgs puts the executable path at index 0, so three user arguments mean
            // a length of at least 4.
            if (Environment.GetCommandLineArgs().Length < 4)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_incorrectArgumentCount"),
                (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                // Environment.Exit ends the process with code -1 and does not return; this
                // Shutdown then Exit pair ends every fatal check in the class.
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
                return;
            }

            // Refuses to run while another process with the same process name exists.
            if (!singleSdvController())
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_singleInstance"),
                (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
                return;
            }

            // Controls must exist before parseArguments and the populate methods write to them.
            InitializeComponent();
            this.ruleProgressBar.IsIndeterminate = false;

            // sdvPath must be known before driver detection and before rules, rule sets and
            // configuration are read from the installation.
            initializePaths();

            // parseArguments sets driverBaseDir, the project name, configuration and platform that
            // the validation right after it reads.
            parseArguments();
            checkConfigurationAndPlatform(this.driverConfiguration, driverPlatform);

            // The current directory points at the driver folder while the sdv folder is ensured
            // and the driver type is detected, and is restored afterwards.
            String currDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = this.driverBaseDir;

            if (!Directory.Exists(driverBaseDir + "\\sdv"))
            {
                Directory.CreateDirectory(driverBaseDir + "\\sdv");
            }

            // Sets detectedDriverType, which the rule, rule set and configuration loading below
            // depend on; an unsupported driver ends the process here.
            detectDriverType();

            Environment.CurrentDirectory = currDir;

            // backfill check boxes with all available rules for this driver
            populateRules();

            // backfill rule sets
            populateRuleSets();

            // backfill date time combo boxes
            initializeDateTime();

            // Must follow detection because it reads the configuration from sdvPath\data\<driver
            // type>\.
            initializeConfiguration();

            // Binding the static result lists lets processFileBody and launchResultsView fill them
            // and then only refresh the views.
            ruleResultsView.ItemsSource = ruleResults;
            preconditionResultsView.ItemsSource = preconditionResults;

            // Shows the results of an earlier run if sdv\check_sdv.xml exists and the folder holds
            // no leftovers.
            launchResultsView();
        }

        /// <summary>
        /// set the text of a text block on the UI thread
        /// </summary>
        private void setTextBlock(String _text, TextBlock _t)
        {
            // BeginInvoke queues the change and returns at once, so worker and watcher threads can
            // call this; queued updates at the same priority run in call order.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _updateTextBlock(
                    delegate(String text, TextBlock t)
                    {
                        t.Text = text;
                    }), _text, _t);
        }

        /// <summary>
        /// append text to a text box on the UI thread
        /// </summary>
        private void appendTextBox(String _text, TextBox _t)
        {
            // Appends without adding a line break; callers add Environment.NewLine where they want
            // one.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _updateTextBox(
                    delegate(String text, TextBox t)
                    {
                        t.Text += text;
                    }), _text, _t);
        }

        /// <summary>
        /// show the alerts text box
        /// </summary>
        private void bringErrorTextBoxToFocus()
        {
            // The indices depend on the tab order in the window markup: main tab 0 and results
            // sub-tab 3, which holds alertsTextBox.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _setButtons(
                    delegate()
                    {
                        tabControl1.SelectedIndex = 0;
                        resultsTab.SelectedIndex = 3;
                        alertsTextBox.Focus();
                        alertsTextBox.BringIntoView();
                    }));
        }

        /// <summary>
        /// enable the controls once the verification is not running
        /// </summary>
        private void enableControlsForNotRunMode()
        {
            // sdvRunning is cleared at once on the calling thread, while the control changes run
            // later on the UI thread.
            sdvRunning = false;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _setButtons(
                    delegate()
                    {
                        button_stopSdv.Visibility = System.Windows.Visibility.Hidden;
                        button_startSdv.Visibility = System.Windows.Visibility.Visible;
                        button_addLibrary.IsEnabled = true;
                        button_removeLibrary.IsEnabled = true;
                        button_clean.IsEnabled = true;
                        resetConfigurationToDefaults.IsEnabled = true;
                        // Bulk selection buttons start disabled and are enabled again below only
                        // for the custom rule selection.
                        button_selectAllRules.IsEnabled = false;
                        button_clearRuleSelection.IsEnabled = false;
                        RuleSets.IsEnabled = true;
                        // Rule check boxes are re-enabled only for the custom selection; for a
                        // named rule set they stay disabled as disableControlsForRunMode left
                        // them.
                        if (isCustomRuleSelected())
                        {
                            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
                            {
                                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)item.Content;
                                cb.IsEnabled = true;
                            }
                            button_clearRuleSelection.IsEnabled = true;
                            button_selectAllRules.IsEnabled = true;
                        }
                        librariesList.IsEnabled = true;
                        verifyNow.IsEnabled = true;
                        scheduleVerification.IsEnabled = true;
                        // Scheduling always returns to "verify now" with the date and time inputs
                        // disabled.
                        verifyNow.IsChecked = true;
                        scheduleVerification.IsChecked = false;
                        date.IsEnabled = false;
                        ampm.IsEnabled = false;
                        hours.IsEnabled = false;
                        minutes.IsEnabled = false;
                        processorCountConfiguration.IsEnabled = true;
                        timeout.IsEnabled = true;
                        spaceout.IsEnabled = true;
                        resetConfigurationToDefaults.IsEnabled = true;
                    }));
        }

        /// <summary>
        /// disable the controls while the verification is running
        /// </summary>
        private void disableControlsForRunMode()
        {
            // Called from the start click on the UI thread, so controls are set directly without
            // the dispatcher.
            sdvRunning = true;
            button_stopSdv.Visibility = System.Windows.Visibility.Visible;
            button_startSdv.Visibility = System.Windows.Visibility.Hidden;
            button_addLibrary.IsEnabled = false;
            button_removeLibrary.IsEnabled = false;
            button_clean.IsEnabled = false;
            button_selectAllRules.IsEnabled = false;
            button_clearRuleSelection.IsEnabled = false;
            resetConfigurationToDefaults.IsEnabled = false;
            RuleSets.IsEnabled = false;
            // Every rule check box is disabled regardless of the rule set, so the selection cannot
            // change while a run uses it.
            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
            {
                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)item.Content;
                cb.IsEnabled = false;
            }
            librariesList.IsEnabled = false;
            verifyNow.IsEnabled = false;
            scheduleVerification.IsEnabled = false;
            date.IsEnabled = false;
            ampm.IsEnabled = false;
            hours.IsEnabled = false;
            minutes.IsEnabled = false;
            processorCountConfiguration.IsEnabled = false;
            timeout.IsEnabled = false;
            spaceout.IsEnabled = false;
            resetConfigurationToDefaults.IsEnabled = false;
        }

        /// <summary>
        /// show or hide the busy indicator of the status bar
        /// </summary>
        private void updateProgressBar(bool status)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _updateProgressBar(
                    delegate(bool current)
                    {
                        // An indeterminate bar signals busy; turning it off also hides the bar.
                        statusProgressBar.IsIndeterminate = current;
                        if (!current)
                        {
                            statusProgressBar.Visibility = System.Windows.Visibility.Hidden;
                            return;
                        }
                        statusProgressBar.Visibility = System.Windows.Visibility.Visible;
                    }), status);
        }

        /// <summary>
        /// set a progress bar to the percentage of amount in max
        /// </summary>
        private void setProgressBar(int _min, int _max, int _percent, System.Windows.Controls.ProgressBar _pb)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new _setProgressBarAmount(
                    delegate(int min, int max, int amount, System.Windows.Controls.ProgressBar pb)
                    {
                        pb.Minimum = min;
                        // The maximum is always PROGRESS_BAR_MAX and the value is scaled,
                        // multiplying before the integer division: amount 3 of max 12 gives
                        // PROGRESS_BAR_MAX / 4, and Math.Min keeps amount above max at the top.
                        // With max 0, amount is used unscaled.
                        pb.Maximum = Constants.PROGRESS_BAR_MAX;
                        if (max != 0)
                        {
                            pb.Value = Math.Min(Constants.PROGRESS_BAR_MAX * amount / max, Constants.PROGRESS_BAR_MAX);
                            return;
                        }
                        pb.Value = amount;
                    }), _min, _max, _percent, _pb);
        }

        /// <summary>
        /// Returns the resource object for key, or null when the key or resource data is missing;
        /// callers cast the result to String.
        /// </summary>
        private static object GetResource(String key)
        {
            try
            {
                return SDVController.Resources.ResourceManager.GetObject(key);
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        private void CloseWindow(object sender, CancelEventArgs e)
        {
            // The close is cancelled first; quitWindow then ends the process itself, and if the
            // user declines, the window simply stays open.
            e.Cancel = true;
            // A non-null process or scheduling thread means a run is active or pending, so closing
            // needs confirmation.
            if (currentProc != null || sdvParentThread != null)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show((String)GetResource("closeWindow"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
                quitWindow(null, null);
                return;
            }
            quitWindow(null, null);
        }

        protected void showWindow(object sender, EventArgs e)
        {
            Show();
            Activate();
            WindowState = System.Windows.WindowState.Normal;
        }

        protected void hideWindow(object sender, EventArgs e)
        {
            Hide();
        }

        protected void quitWindow(object sender, EventArgs e)
        {
            // killSDV runs first so the cmd.exe process and the SDV tool processes do not outlive
            // the window.
            killSDV();
            Application.Current.Shutdown();
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// e must be a RoutedEventArgs or null for this cast to succeed.
        /// </summary>
        protected void stopVerification(object sender, EventArgs e)
        {
            button_stopSDV_Click(sender, (RoutedEventArgs)e);
        }

        /// <summary>
        /// read the SDV installation path from the environment
        /// </summary>
        private void initializePaths()
        {
            // The SDV environment variable holds the installation folder; a trailing backslash is
            // added so that later concatenations such as "data\\" form paths.
            sdvPath = Environment.GetEnvironmentVariable("SDV");
            if (String.IsNullOrEmpty(sdvPath))
            {
                System.Windows.MessageBox.Show((String)GetResource("error_SdvVariableNotSet"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
                return;
            }
            sdvPath += "\\";
        }

        /// <summary>
        /// read project path, configuration and platform from the command line
        /// </summary>
        private void parseArguments()
        {
            try
            {
                String[] arguments = Environment.GetCommandLineArgs();
                // A relative project path is resolved against the current directory, e.g.
                // "drv\\a.vcxproj" becomes "<current dir>\\drv\\a.vcxproj".
                String projectPath = arguments[1].Trim();
                if (!Path.IsPathRooted(arguments[1].Trim()))
                {
                    projectPath = Environment.CurrentDirectory + "\\" + arguments[1].Trim();
                }
                // The project folder becomes the working folder for RulesManager and the folder
                // where all generated files and results live.
                driverBaseDir = Path.GetDirectoryName(projectPath);
                RulesManager.WorkingFolder = driverBaseDir;
                driverProjectName = Path.GetFileName(projectPath);
                setTextBlock((String)GetResource("driverName") + " " + driverProjectName, driverName);
                driverConfiguration = arguments[2].Trim();
                driverPlatform = arguments[3].Trim();
                // Set directly because this only runs from the constructor, on the UI thread.
                configurationTextBlock.Text = "Configuration: " + driverConfiguration;
                platformTextBlock.Text = "Platform: " + driverPlatform;
                try
                {
                    // These variables are inherited by the cmd.exe and msbuild processes started
                    // later, which run without shell execute.
                    Environment.SetEnvironmentVariable("CONFIGURATION_SDV", driverConfiguration);
                    Environment.SetEnvironmentVariable("PLATFORM_SDV", driverPlatform);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((String)GetResource("error_incorrectArguments"),
                        (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                    return;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)GetResource("error_incorrectArguments"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// load default and driver specific resource configuration
        /// </summary>
        private void initializeConfiguration()
        {
            // Built-in defaults for this driver type live in sdvPath\data\<driver type>\.
            String dataPath = sdvPath + "data\\" + detectedDriverType + "\\";
            SlamConfig config = SlamConfig.DESerialize(dataPath, driverBaseDir);
            if (config == null)
            {
                System.Windows.MessageBox.Show((String)GetResource("error_SdvVariableNotSet"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
                return;
            }
            // Timeout is held in seconds and shown in minutes with integer division, so 3000 shows
            // 50 and 90 shows 1.
            timeout_default = config.Timeout / 60;
            spaceout_default = config.Spaceout;
            // When the driver folder holds sdv-default.xml, the configuration is read again from
            // that folder for the shown values, while the defaults above stay from the
            // installation.
            if (File.Exists(driverBaseDir + "\\sdv-default.xml"))
            {
                config = SlamConfig.DESerialize(driverBaseDir, driverBaseDir);
                if (config == null)
                {
                    System.Windows.MessageBox.Show((String)GetResource("error_SdvVariableNotSet"),
                        (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                    return;
                }
            }
            timeout.Text = (config.Timeout / 60).ToString();
            spaceout.Text = config.Spaceout.ToString();

            if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), cloudSettingsXmlFileName)))
            {
                cloudEnabled = true;
            }
            if (cloudEnabled)
            {
                ComboBoxItem cloudItem = new ComboBoxItem();
                cloudItem.Content = "Azure";
                processorCountConfiguration.Items.Add(cloudItem);
            }
            textNumThreads.Text = cloudEnabled ? "Cloud verification or number of local threads:" : "Processor threads to use:";
            // One item per logical processor, labelled 1 to N, after the cloud item if there is
            // one.
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                ComboBoxItem processorItem = new ComboBoxItem();
                processorItem.Content = (i + 1).ToString() + (cloudEnabled ? " (local)" : "");
                processorCountConfiguration.Items.Add(processorItem);
            }
            // NumberOfThreads 0 selects the last item, i.e. all processors; any other value n
            // selects index n - 1.
            if (config.NumberOfThreads == 0)
            {
                processorCountConfiguration.SelectedIndex = processorCountConfiguration.Items.Count - 1;
            }
            else
            {
                processorCountConfiguration.SelectedIndex = config.NumberOfThreads - 1;
            }
            // With cloud enabled the cloud item is always preselected, whatever the configuration
            // said.
            if (cloudEnabled)
            {
                processorCountConfiguration.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// backfill the date and time selection
        /// </summary>
        private void initializeDateTime()
        {
            DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat;
            // A short time pattern starting with "H", such as "HH:mm", means a 24 hour clock; a
            // pattern such as "h:mm tt" keeps 12 hours with the AM/PM box.
            if (dateTimeFormat.ShortTimePattern.StartsWith("H"))
            {
                is24Hour = true;
                ampm.Visibility = System.Windows.Visibility.Hidden;
            }
            if (is24Hour)
            {
                for (int i = 0; i < 24; i++)
                {
                    ComboBoxItem hourItem = new ComboBoxItem();
                    hourItem.Content = i.ToString();
                    hours.Items.Add(hourItem);
                }
            }
            else
            {
                for (int i = 1; i <= 12; i++)
                {
                    ComboBoxItem hourItem = new ComboBoxItem();
                    hourItem.Content = i.ToString();
                    hours.Items.Add(hourItem);
                }
            }
            // Index 11 means hour 11 on a 24 hour clock and "12" on a 12 hour clock.
            hours.SelectedIndex = 11;
            // Minutes run 0, 5, ... 55; the start click turns the index back into minutes by
            // multiplying by 5.
            for (int i = 0; i < 12; i++)
            {
                ComboBoxItem minuteItem = new ComboBoxItem();
                minuteItem.Content = (i * 5).ToString();
                minutes.Items.Add(minuteItem);
            }
            minutes.SelectedIndex = 0;
            ampm.SelectedIndex = 0;
            // Scheduling can reach one year ahead; TimeSpan(1, 0, 0) is one hour, so the default
            // date is that of now plus one hour.
            date.DisplayDateEnd = DateTime.Now + new TimeSpan(365, 0, 0, 0);
            date.SelectedDate = DateTime.Now + new TimeSpan(1, 0, 0);
        }

        /// <summary>
        /// check that no other instance of this program is running
        /// </summary>
        private bool singleSdvController()
        {
            // The current process is counted too, so more than one match means another instance
            // with the same process name.
            String processName = Process.GetCurrentProcess().ProcessName;
            int count = 0;
            foreach (Process p in Process.GetProcesses())
            {
                if (p.ProcessName.Equals(processName))
                {
                    count++;
                }
            }
            if (count > 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// check that the driver folder holds no leftovers of an unfinished run
        /// </summary>
        private bool checkFolderSanity()
        {
            // Any of an sdv.temp folder, sdv\dirty.txt or staticdv.job counts as leftovers; this
            // check guards the start, the loading of earlier results and the clean result.
            if (Directory.Exists(driverBaseDir + "\\sdv.temp") || File.Exists(driverBaseDir + "\\sdv\\dirty.txt") || File.Exists(driverBaseDir + "\\staticdv.job"))
            {
                System.Windows.MessageBox.Show((String)GetResource("error_folderNotClean"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// check that configuration and platform exist in the project and are supported
        /// </summary>
        private void checkConfigurationAndPlatform(String configuration, String platform)
        {
            try
            {
                bool configurationFound = false;
                // The evaluated instance supplies ProjectConfiguration items, while the raw root
                // element supplies the property group conditions as written in the file.
                Microsoft.Build.Execution.ProjectInstance project = new Microsoft.Build.Execution.ProjectInstance(
                    driverBaseDir + "\\" + driverProjectName, null, toolsVersion);
                Microsoft.Build.Construction.ProjectRootElement projectRoot = Microsoft.Build.Construction.ProjectRootElement.Open(driverBaseDir + "\\" + driverProjectName);
                foreach (Microsoft.Build.Execution.ProjectItemInstance projectConfiguration in project.GetItems("ProjectConfiguration"))
                {
                    foreach (Microsoft.Build.Construction.ProjectPropertyGroupElement propertyGroup in projectRoot.PropertyGroups)
                    {
                        // The condition must match this exact text ignoring case, e.g.
                        // "'$(Configuration)|$(Platform)'=='Debug|x64'"; a condition spaced or
                        // quoted differently is not matched.
                        if (propertyGroup.Condition.Equals("'$(Configuration)|$(Platform)'=='" + configuration + "|" + platform + "'", StringComparison.InvariantCultureIgnoreCase))
                        {
                            configurationFound = true;
                            foreach (Microsoft.Build.Construction.ProjectPropertyElement property in propertyGroup.Properties)
                            {
                                // A matching group that sets UseDebugLibraries to true rejects the
                                // configuration and ends the process.
                                if (property.Name.Equals("UseDebugLibraries", StringComparison.InvariantCultureIgnoreCase)
                                    && property.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    System.Windows.MessageBox.Show((String)GetResource("error_invalidConfiguration"),
                                        (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                                    Application.Current.Shutdown();
                                    System.Environment.Exit(-1);
                                    return;
                                }
                            }
                        }
                    }
                }
                // The platform must be win32, x86, x64 or arm, compared ignoring case.
                if (!platform.Equals("win32", StringComparison.InvariantCultureIgnoreCase) && !platform.Equals("x86", StringComparison.InvariantCultureIgnoreCase)
                    && !platform.Equals("x64", StringComparison.InvariantCultureIgnoreCase) && !platform.Equals("arm", StringComparison.InvariantCultureIgnoreCase))
                {
                    System.Windows.MessageBox.Show((String)GetResource("error_invalidPlatform"),
                        (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                    return;
                }
                if (!configurationFound)
                {
                    System.Windows.MessageBox.Show((String)GetResource("error_configurationPlatform"),
                        (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                    return;
                }
            }
            catch (Exception)
            {
                // Any failure to load or read the project is reported as a configuration or
                // platform error and ends the process.
                System.Windows.MessageBox.Show((String)GetResource("error_configurationPlatform"),
                    (String)GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
            }
        }

        private bool isCustomRuleSelected()
        {
            // SelectedItem is null before populateRuleSets has filled the combo box.
            if (RuleSets.SelectedItem == null)
            {
                return false;
            }
            return ((String)RuleSets.SelectedItem).Equals(CustomRuleSelection, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// update rule selection buttons based on the current status of the tool
        /// </summary>
        private void updateRuleSelectionButtonStatus()
        {
            // While running, both buttons stay disabled whatever the rule set.
            if(sdvRunning)
            {
                button_clearRuleSelection.IsEnabled = false;
                button_selectAllRules.IsEnabled = false;
                return;
            }
            if (isCustomRuleSelected())
            {
                button_clearRuleSelection.IsEnabled = true;
                button_selectAllRules.IsEnabled = true;
                return;
            }

            button_clearRuleSelection.IsEnabled = false;
            button_selectAllRules.IsEnabled = false;
        }

        /// <summary>
        /// populate rule sets available
        /// </summary>
        private void populateRuleSets()
        {
            try
            {
                // An empty list raises an exception that the catch below turns into an error and
                // process exit.
                ArrayList availableRuleSets = RulesManager.GetAvailableRuleSets(sdvPath, detectedDriverType);
                if (availableRuleSets.Count == 0)
                {
                    throw new Exception("No rule set found for current driver model: " + detectedDriverType);
                }
                foreach (String ruleSet in availableRuleSets)
                {
                    // Each rule set appears by the part of its name before the first dot.
                    RuleSets.Items.Add(getNameWithoutExtension(ruleSet));
                }
                RuleSets.Items.Add(CustomRuleSelection);

                // sdv-user.sdv holds either one line naming a rule set, as written by
                // writeCurrentConfiguration, or a list of rule names written for the custom
                // selection.
                String defaultRuleSetName = driverBaseDir + "\\sdv-user.sdv";
                String customRuleSetName = null;
                bool customRuleSetFileExists = false;
                if (File.Exists(defaultRuleSetName))
                {
                    customRuleSetFileExists = true;
                    String[] contents = System.IO.File.ReadAllLines(defaultRuleSetName);
                    bool extensionFound = false;
                    // Non-blank lines are scanned: a line ending in ".sdv" gives the set name, any
                    // other line sets extensionFound, and any line after a name was found is an
                    // error. Examples: "default.sdv" gives default; "a.sdv" then "r1" gives an
                    // error and default; "r1", "r2" gives no name, meaning custom.
                    foreach (String line in contents)
                    {
                        if (!String.IsNullOrWhiteSpace(line))
                        {
                            if (customRuleSetName != null)
                            {
                                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_default_sdv"),
                                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                                customRuleSetName = "default";
                                break;
                            }
                            if (line.EndsWith(".sdv", StringComparison.InvariantCultureIgnoreCase))
                            {
                                customRuleSetName = getNameWithoutExtension(line);
                            }
                            else
                            {
                                extensionFound = true;
                            }
                        }
                    }
                    // A set name mixed with rule lines is also an error, e.g. "r1" then "x.sdv"
                    // falls back to default.
                    if (customRuleSetName != null)
                    {
                        if (extensionFound)
                        {
                            System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_default_sdv"),
                                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                            customRuleSetName = "default";
                        }
                    }
                }

                // Looks for the named set among the available ones, remembering a set called
                // "default" as the fallback along the way.
                bool found = false;
                String selectedItem = null;
                foreach (String ruleSet in availableRuleSets)
                {
                    String currentValue = getNameWithoutExtension(ruleSet);
                    if (customRuleSetName != null && currentValue.Equals(customRuleSetName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        selectedItem = currentValue;
                        found = true;
                        break;
                    }
                    if (currentValue.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        selectedItem = currentValue;
                    }
                }

                // A named set that is not installed is reported and replaced by default; found is
                // set so the custom entry is not chosen below.
                if (!found && customRuleSetName != null)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_ruleSetNotFound") + customRuleSetName,
                                   (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    customRuleSetName = "default";
                    found = true;
                }
                // A file without a set name selects the custom entry (last item), otherwise the
                // found or default set; with no default set available, the first item is chosen.
                // Setting the selection raises RuleSets_SelectionChanged, which fills the check
                // boxes.
                if(selectedItem != null)
                {
                    if(customRuleSetFileExists && !found)
                    {
                        RuleSets.SelectedIndex = RuleSets.Items.Count - 1;
                    }
                    else
                    {
                        RuleSets.SelectedItem = selectedItem;
                    }
                }
                else
                {
                    RuleSets.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
                // Any failure while reading rule sets ends the process.
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_ruleSet"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// clears the current rule selection (packages)
        /// </summary>
        private void clearRuleSelection()
        {
            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
            {
                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)item.Content;
                cb.IsChecked = false;
            }
        }

        /// <summary>
        /// read sdv-user.sdv in the current driver directory
        /// </summary>
        /// <returns></returns>
        private ArrayList readDefaultRuleFile()
        {
            String sdvUserFilePath = Path.GetFullPath(driverBaseDir) + "\\sdv-user.sdv";
            // RulesManager reads the file with the installation path and driver type as further
            // inputs.
            return RulesManager.ReadFile(sdvUserFilePath, this.sdvPath, detectedDriverType);
        }

        /// <summary>
        /// update rule selection
        /// </summary>
        private void updateRuleSelection()
        {
            ArrayList selectedRules = new ArrayList();
            ArrayList newRules = new ArrayList();

            String driversetdir = Path.GetFullPath(sdvPath) + "data\\" + detectedDriverType;

            Boolean isCustomSelection = isCustomRuleSelected();
            if (isCustomSelection)
            {
                // Read from sdv-user.sdv only the first time; later the names saved by
                // RuleSets_SelectionChanged are reused.
                if(customRules == null)
                {
                    customRules = readDefaultRuleFile();
                }
                selectedRules = customRules;
            }
            else
            {
                // A named rule set is read from sdvPath\data\<driver type>\<set name>.sdv.
                newRules = RulesManager.ReadFile(driversetdir + "\\" + (String)RuleSets.SelectedItem + ".sdv", this.sdvPath, detectedDriverType);
                // An empty set is reported and leaves every rule unchecked.
                if (newRules.Count == 0)
                {
                    System.Windows.MessageBox.Show("No rules found for rule set: " + (String)RuleSets.SelectedItem,
                           (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    clearRuleSelection();
                    return;
                }
                else
                {
                    selectedRules.AddRange(newRules);
                }
            }

            // add each selected rule to a Hashtable
            Hashtable rulesTable = new Hashtable();
            lastSelectedRules = new ArrayList();
            foreach (String str in selectedRules)
            {
                // Names are trimmed, lowercased with the invariant culture and cut at the first
                // dot, with duplicates dropped; e.g. " Rule_A.x " becomes "rule_a".
                String nameWithoutExtension = getNameWithoutExtension(str.Trim().ToLower(CultureInfo.InvariantCulture));
                if (rulesTable[nameWithoutExtension] == null)
                {
                    rulesTable.Add(nameWithoutExtension, nameWithoutExtension);
                    lastSelectedRules.Add(nameWithoutExtension);
                }
            }

            // go through the available rules on the left pane and check them appropriately
            // A) If they are in the selected rules Hashtable, all is well
            // B) if not in the selected rules Hashtable, uncheck them.
            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
            {
                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)item.Content;
                // Check box text has doubled underscores, so "__" becomes "_" before the lowercase
                // lookup in rulesTable.
                if (rulesTable[((String)cb.Content).Trim().ToLower(CultureInfo.InvariantCulture).Replace("__", "_")] != null)
                {
                    cb.IsChecked = true;
                }
                else
                {
                    cb.IsChecked = false;
                }
                // Only the custom selection, outside a run, lets the user change single rules.
                cb.IsEnabled = (isCustomSelection && !sdvRunning);
            }
        }

        private void populateRules()
        {
            try
            {
                // An empty rule list raises an exception, which the catch turns into an error and
                // exit.
                ArrayList rules = RulesManager.GetAvailableRules(this.sdvPath, detectedDriverType);

                if (rules.Count == 0)
                {
                    throw new Exception("No available rules found for driver type: " + detectedDriverType);
                }

                ruleSelectionList.Items.Clear();

                String str;
                foreach (String checkBoxName in rules)
                {
                    if (String.IsNullOrEmpty(checkBoxName))
                    {
                        continue;
                    }

                    str = checkBoxName;

                    ListBoxItem newItem = new ListBoxItem();
                    newItem.IsTabStop = false;
                    CheckBox cb = new CheckBox();
                    cb.Name = str;
                    str = String.Empty;
                    // WPF reads a single underscore in content as an access key marker, so each
                    // underscore is doubled to display it; "Irql_A" is stored as "Irql__A" and
                    // shown as "Irql_A".
                    for(int i=0;i<checkBoxName.Length;i++)
                    {
                        if (checkBoxName[i].Equals('_'))
                        {
                            str += "__";
                        }
                        else
                        {
                            str += checkBoxName[i];
                        }
                    }
                    cb.Content = str;
                    cb.IsTabStop = true;
                    cb.IsThreeState = false;
                    newItem.Content = cb;

                    ruleSelectionList.Items.Add(newItem);
                }

                driverTypeDisplay.Text = (String)MainWindow.GetResource("driverType") + " " + detectedDriverType;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_ruleListNotFound"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Writes a batch file that runs msbuild's sdv target with "/devenv /scan" in the driver
        /// folder, runs it and waits, then deletes it; this blocks the calling thread under a wait
        /// cursor.
        /// </summary>
        private void generateUnsupportedLogs()
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                String errorLog = "cd /d \"" + driverBaseDir + "\" &msbuild \"" + driverProjectName + "\" /t:sdv /p:configuration=\"" + driverConfiguration
                    + "\" /p:platform=" + driverPlatform + " /p:inputs=\"/devenv /scan\"" + System.Environment.NewLine + "exit %errorlevel% ";
                File.WriteAllText(driverBaseDir + "\\runsdvui.cmd", errorLog);
                ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                // "/k" would keep cmd open, so "& exit" ends it once the batch file returns.
                string arguments = "runsdvui.cmd & exit";
                processStartInfo.Arguments = "/k " + arguments;
                processStartInfo.WorkingDirectory = driverBaseDir;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;

                Process proc = new Process();


                proc.StartInfo = processStartInfo;
                proc.Start();
                proc.WaitForExit();
                File.Delete(driverBaseDir + "\\runsdvui.cmd");
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvClean"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Detect driver type using MSBuild Environment class
        ///  - also determines if a specified driver type is supported
        /// Show message indicating driver is not supported if it is a
        /// static library or a dynamic library based driver.
        /// </summary>
        private void detectDriverType()
        {
            bool isSupportedDriverType = false;
            try
            {
                Microsoft.Build.Execution.ProjectInstance project = new Microsoft.Build.Execution.ProjectInstance(
                    this.driverBaseDir + "\\" + this.driverProjectName, null, toolsVersion);

                string configType = project.GetPropertyValue("ConfigurationType");
                // ConfigurationType is compared case-sensitively; library projects and Utility
                // (package) projects are rejected with their own messages.
                if (configType.Equals("StaticLibrary") || configType.Equals("DynLink"))
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_driverTypeLib"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                }
                else if (configType.Equals("Utility"))
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_driverTypePackage"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                }

                // An empty driver type from GetDriverType is treated as unsupported and shown as
                // "Unknown".
                detectedDriverType = MsBuildEnvironmentClass.GetDriverType(
                    this.driverBaseDir + "\\" + this.driverProjectName, this.sdvPath, this.driverPlatform, this.driverConfiguration);

                if (!String.IsNullOrEmpty(detectedDriverType))
                {
                    int errorNum = 0;
                    string errorMessage = string.Empty;

                    // The supported type check also receives the project, platform, configuration
                    // and installation path.
                    if (!MsBuildEnvironmentClass.IsSupportedDriverType(detectedDriverType, this.driverBaseDir + "\\" + this.driverProjectName, this.driverPlatform, this.driverConfiguration,
                        ref errorNum, ref errorMessage, sdvPath))
                    {
                        isSupportedDriverType = false;
                    }
                    else
                    {
                        /* Convert KMDF to WDF */
                        if (detectedDriverType.Equals("KMDF", StringComparison.InvariantCultureIgnoreCase))
                        {
                            detectedDriverType = "WDF";
                        }
                        isSupportedDriverType = true;
                    }
                }
                else
                {
                    isSupportedDriverType = false;
                    detectedDriverType = "Unknown";
                }

                // Unsupported drivers get scan logs generated first, then a message chosen by type
                // (KMDF or WDF, ndis, or a generic one with the type filled in), then the process
                // ends.
                if (!isSupportedDriverType)
                {
                    /* Generate logs for the unsupported driver */
                    generateUnsupportedLogs();

                    StringBuilder sb = new StringBuilder();

                    if (detectedDriverType.Equals("KMDF", StringComparison.InvariantCultureIgnoreCase) ||
                        detectedDriverType.Equals("WDF", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sb.AppendFormat((String)MainWindow.GetResource("error_driverTypeKMDF"));
                    }
                    else if (detectedDriverType.Equals("ndis", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sb.AppendFormat((String)MainWindow.GetResource("error_driverTypeNDIS"));
                    }
                    else
                    {
                        sb.AppendFormat((String)MainWindow.GetResource("error_driverType"), detectedDriverType);
                    }
                    System.Windows.MessageBox.Show(sb.ToString(),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                }
            }
            catch (Exception)
            {
                /* Generate logs for the unsupported driver */
                generateUnsupportedLogs();

                System.Windows.MessageBox.Show(
                    new StringBuilder().AppendFormat((String)MainWindow.GetResource("error_driverType"), "Unknown")
                        .ToString() + System.Environment.NewLine + (String)MainWindow.GetResource("unsupportedLogGenerated"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// get the OS model named by an SDV_OSMODEL: line of the file contents,
        /// or the given driver type if there is none
        /// </summary>
        /// <param name="drivertype"></param>
        /// <param name="filecontents"></param>
        /// <returns></returns>
        private static string getOsmodel(string drivertype, string[] filecontents)
        {
            // The last line containing "SDV_OSMODEL:" wins, with the marker removed and the rest
            // trimmed, e.g. "SDV_OSMODEL: wdm" gives "wdm"; null contents or no marker return
            // drivertype unchanged.
            if (filecontents != null)
            {
                foreach (string line in filecontents)
                {
                    if (line.Contains("SDV_OSMODEL:"))
                    {
                        drivertype = line.Replace("SDV_OSMODEL:", string.Empty).Trim();
                    }
                }
            }
            return drivertype;
        }

        /// <summary>
        /// check if timeout, spaceout and processor count is valid
        /// </summary>
        /// <returns></returns>
        private bool isResourceConfigurationValid()
        {
            // Empty text in either box or no processor choice fails at once.
            if (!(timeout.Text.Length > 0 && spaceout.Text.Length > 0 && processorCountConfiguration.SelectedIndex >= 0))
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_resources"),
                (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            else
            {
                try
                {
                    // Maps the combo index back to a thread count: index + 1 without cloud, the
                    // index itself with cloud, where 0 stands for the cloud item.
                    int threadCount = processorCountConfiguration.SelectedIndex + 1;
                    if(cloudEnabled)
                    {
                        threadCount = processorCountConfiguration.SelectedIndex;
                    }
                    // int.Parse throws on text it cannot parse or that overflows an int; the catch
                    // below reports that as invalid resources.
                    int timeoutValue = int.Parse(timeout.Text);
                    int spaceoutValue = int.Parse(spaceout.Text);
                    // Thread count must fit the processor count, and timeout (minutes) and
                    // spaceout must lie within the bounds held in Constants.
                    if (
                        (threadCount < 0 && cloudEnabled) ||
                        (threadCount < 1 && !cloudEnabled) ||
                        threadCount > Environment.ProcessorCount ||
                        timeoutValue < Constants.SDV_MINIMUM_TIMEOUT ||
                        spaceoutValue < Constants.SDV_MINIMUM_SPACEOUT ||
                        spaceoutValue > Constants.SDV_MAXIMUM_SPACEOUT ||
                        timeoutValue > Constants.SDV_MAXIMUM_TIMEOUT
                        )
                    {
                        System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_resources"),
                                (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_resources"),
                                (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// start SDV after passing all checks that the driver still exists and compatible with current SDV
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_startSDV_Click(object sender, RoutedEventArgs e)
        {
            // A fresh start must not inherit the stop flag of the previous run.
            sdvWasKilled = false;
            // ensure the folder is in sanitized state so that we do not get a corrupted results
            if (!checkFolderSanity())
            {
                // if the folder is not sane, just return
                return;
            }

            // Both branches replace sdv-user.sdv: custom writes the checked rules, otherwise the
            // chosen set name is written.
            if (isCustomRuleSelected())
            {
                if(!writeCustomConfiguration())
                {
                    return;
                }
            }
            else if (!writeCurrentConfiguration())
            {
                return;
            }


            // Check delayed start
            DateTime startTime = new DateTime();
            Boolean scheduled = false;
            if (verifyNow.IsChecked == false && scheduleVerification.IsChecked == true)
            {
                DateTime currentDate = (DateTime)date.SelectedDate;
                // On a 12 hour clock index i is hour i + 1, then AM with 12 becomes 0 and PM adds
                // 12 unless 12; e.g. index 2 with PM gives 15, and index 11 with AM gives 0.
                int startHour = hours.SelectedIndex;
                if (!is24Hour)
                {
                    startHour++;
                }
                if (!is24Hour && ampm.SelectedIndex == 0 && startHour == 12)
                {
                    startHour = 0;
                }
                else if (!is24Hour && ampm.SelectedIndex == 1 && startHour != 12)
                {
                    startHour += 12;
                }
                int mins = minutes.SelectedIndex * 5;

                startTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, startHour, mins, 0);
                // Times already past, even by seconds, are refused.
                if (startTime < DateTime.Now)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_pastTime"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                scheduled = true;
            }

            // Validates the resource inputs, writes timeout, spaceout and thread count into the
            // driver folder and decides cloudRun.
            if (!writeControllerConfiguration())
            {
                return;
            }
            // show warm user message
            bool show = true;
            // A settings file under the roaming application data folder can suppress the start
            // message; its first line must look like "showMessage=false". An empty or malformed
            // file throws and ends the process after a message.
            String appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if (File.Exists(appData + "\\Microsoft\\SDV\\user.settings"))
            {
                try
                {
                    String[] text = File.ReadAllLines(appData + "\\Microsoft\\SDV\\user.settings");
                    if (text[0].Split(new char[] { '=' })[1].Equals("false"))
                    {
                        show = false;
                    }
                }
                catch (Exception me)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral") + " " + me.ToString(),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    System.Environment.Exit(-1);
                }
            }

            bool proceed = false;
            if (show)
            {
                // The dialog text gains a cloud note when cloud is enabled; only an explicit true
                // dialog result lets the run proceed.
                MessageBoxQ userInformationMessageWindow = new MessageBoxQ(
                    SDVController.Resources.warning_sdvStart + System.Environment.NewLine +
                    (cloudEnabled ? SDVController.Resources.warning_sdvCloud : ""));
                bool? doProceed = userInformationMessageWindow.ShowDialog();
                proceed = doProceed.HasValue && doProceed.Value;
                bool doNotShowAgain = userInformationMessageWindow.isChecked();

                // Ticking the box writes "showMessage=false", creating the folders first when
                // missing.
                if (doNotShowAgain)
                {
                    try
                    {
                        if (Directory.Exists(appData + "\\Microsoft"))
                        {
                            if (Directory.Exists(appData + "\\Microsoft\\SDV"))
                            {
                                File.WriteAllText(appData + "\\Microsoft\\SDV\\user.settings", "showMessage=false");
                            }
                            else
                            {
                                Directory.CreateDirectory(appData + "\\Microsoft\\SDV");
                                File.WriteAllText(appData + "\\Microsoft\\SDV\\user.settings", "showMessage=false");
                            }
                        }
                        else
                        {
                            Directory.CreateDirectory(appData + "\\Microsoft");
                            Directory.CreateDirectory(appData + "\\Microsoft\\SDV");
                            File.WriteAllText(appData + "\\Microsoft\\SDV\\user.settings", "showMessage=false");
                        }
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                        System.Environment.Exit(-1);
                    }
                }
            }
            else
            {
                proceed = true;
            }

            if (!proceed)
            {
                return;
            }

            // Finally, if all requirements are satisfied, disable controls until tool completes, or is stopped by user
            disableControlsForRunMode();
            // Clears results, alerts, counters, output and watcher fields before the new run; the
            // counters below are zeroed as well.
            resetResultsPane();

            rulesToCheckCount = 0;
            propertiesToCheckCount = 0;
            rulesCheckedCount = 0;
            propertiesCheckedCount = 0;
            errorCount = 0;
            entryPointCount = 0;

            // The stage restarts so checkCompletion judges this run from its own output.
            verificationStatus = (int)VerificationStatus.Start;
            if (!scheduled)
            {
                // Run without delay
                Thread sdvThread = new Thread(this.executeSDV);
                sdvThread.Start();
            } 
            else
            {
                // Delayed start, repopulate the now time, and go back to now settings.
                date.SelectedDate = DateTime.Now;
                hours.SelectedIndex = 11;
                minutes.SelectedIndex = 0;
                ampm.SelectedIndex = 0;
                verifyNow.IsChecked = true;
                scheduleVerification.IsChecked = false;

                if (startTime.Subtract(DateTime.Now).TotalMilliseconds > 0) {
                    setTextBlock((string)MainWindow.GetResource("scheduledFor") + " " + startTime.ToShortDateString() + " " + startTime.ToShortTimeString(), ruleProgressText);
                }
                else {
                    setTextBlock((string)MainWindow.GetResource("progressBarStatus_preparing"), ruleProgressText);
                }
                sdvParentThread = new Thread(this.startScheduledSDV);
                // startTime is passed boxed and unboxed in startScheduledSDV.
                sdvParentThread.Start(startTime);
            }
        }

        private void startScheduledSDV(object info)
        {
            try
            {
                DateTime dateTime = (DateTime)info;
                // A start time already past gives a negative delay, clamped to zero so the run
                // starts at once.
                TimeSpan delay = dateTime - DateTime.Now;
                if (delay < TimeSpan.Zero)
                {
                    delay = TimeSpan.Zero;
                }
                // Thread.Sleep throws ArgumentOutOfRangeException for delays above Int32.MaxValue
                // milliseconds, about 24.8 days; 30 days is 2,592,000,000 ms and lands in the
                // catch below.
                Thread.Sleep(delay);
                executeSDV();
            }
            catch (ArgumentOutOfRangeException)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_longScheduling"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                sdvParentThread = null;
                // The controls are restored and the scheduled text cleared so a new run can be set
                // up.
                enableControlsForNotRunMode();
                setTextBlock(string.Empty, ruleProgressText);
            }
        }

        /// <summary>
        /// perform cleaning on all libraries
        /// </summary>
        /// <param name="state"></param>
        private void libs(object state)
        {
            // Runs on the thread pool; the State object carries inputs in and the result back, and
            // the handle wakes executeSDV.
            State stateObj = state as State;

            bool result = true;
            for (int i = 0; i < stateObj.librariesList.Count; i++)
            {
                String libraryItem = (String)stateObj.librariesList[i];
                String libPath = Path.GetDirectoryName(libraryItem);
                try
                {
                    // The batch cleans and then builds the library through the sdv target
                    // ("/devenv /clean", then "/devenv /lib"); "&" runs the second msbuild even if
                    // the first fails, and the batch exits with the last error level.
                    File.WriteAllText(libPath + "\\runsdvui.cmd", "cd /d \"" + libPath + "\" & msbuild \"" + libraryItem + "\" /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + stateObj.driverConfiguration + "\" /p:platform=\"" + stateObj.driverPlatform + "\"" +
                                            "  & msbuild \"" + libraryItem + "\" /t:sdv /p:inputs=\"/devenv /lib\" /p:configuration=\"" + stateObj.driverConfiguration + "\" /p:platform=\"" + stateObj.driverPlatform + "\" " + System.Environment.NewLine +
                                            "exit %errorlevel% ");
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    // A failed write marks the run as failed, but cmd.exe is still started for
                    // this library.
                    result = false;
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                // "|| exit %errorlevel%" closes cmd only when the batch fails; otherwise the
                // batch's own exit ends it.
                string arguments = "runsdvui.cmd || exit %errorlevel%";
                processStartInfo.Arguments = "/k " + arguments;
                processStartInfo.WorkingDirectory = libPath;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.CreateNoWindow = true;

                Process proc = new Process();
                proc.StartInfo = processStartInfo;

                try
                {
                    proc.Start();
                    // Standard error is drained alongside and standard output is read to the end
                    // before WaitForExit, so the child does not block on a full pipe.
                    proc.BeginErrorReadLine();
                    String output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    File.Delete(libPath + "\\runsdvui.cmd");
                    // Success is judged by "Publishing" in the output, not by the exit code;
                    // without it the output goes to the alerts box.
                    if (!output.Contains("Publishing"))
                    {
                        System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvLibraryProcessing"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                        result = false;
                        appendTextBox(output, alertsTextBox);
                        bringErrorTextBoxToFocus();
                    }
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvLibraryProcessing"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    result = false;
                }
            }
            // The result must be set before Set, because executeSDV reads it as soon as WaitOne
            // returns.
            stateObj.result = result;
            stateObj.eventWaitHandle.Set();
        }

        /// <summary>
        /// execute SDV job
        /// </summary>
        private void executeSDV()
        {
            // executeSDV runs on a worker thread, so all UI changes go through the dispatcher
            // helpers.
            updateProgressBar(true);
            this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, 0, ruleProgressBar);
            setTextBlock("Processing Libraries...", ruleProgressText);

            State state = new State();
            state.driverConfiguration = this.driverConfiguration;
            state.driverPlatform = this.driverPlatform;
            state.librariesList = new ArrayList();
            // The helper thread only calls Dispatcher.Invoke, which blocks until the UI thread has
            // copied the library paths; Join then makes the copy complete before libs starts.
            Thread myGetItemsThread = new Thread(
                delegate()
                {
                    this.Dispatcher.Invoke(
                       System.Windows.Threading.DispatcherPriority.Normal,
                       new Action(
                           delegate()
                           {
                               for (int i = 0; i < this.librariesList.Items.Count; i++)
                               {
                                   state.librariesList.Add((String)((ListBoxItem)this.librariesList.Items.GetItemAt(i)).Content);
                               }
                           })
                   );
                });
            myGetItemsThread.Start();
            myGetItemsThread.Join();
            // WaitOne blocks until libs signals; with no libraries libs signals at once with
            // result true.
            ThreadPool.QueueUserWorkItem(new WaitCallback(libs), state);
            state.eventWaitHandle.WaitOne();
            // A library failure stops the run before the driver is built.
            if (state.result == false)
            {
                enableControlsForNotRunMode();
                updateProgressBar(false);
                this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, Constants.PROGRESS_BAR_MAX, ruleProgressBar);
                return;
            }

            setTextBlock("Building...", ruleProgressText);

            String target = String.Empty;
            try
            {
                // For example the inputs become /p:inputs="/devenv /check /cloud" when cloudRun is
                // set.
                target = "/p:inputs=\"/devenv /check" + (cloudRun?" /cloud":"") + "\" ";

                // "&&" runs msbuild only if the folder change succeeds; "exit 0" means the exit
                // code carries nothing, so checkCompletion judges the run from its output and
                // files.
                File.WriteAllText(driverBaseDir + "\\runsdvui.cmd", "cd /d \"" + driverBaseDir + "\" &&msbuild \"" + driverProjectName + "\" /t:sdv "
                                        + target + "/p:configuration=\"" + driverConfiguration + "\" /p:platform=\"" + driverPlatform + "\" "
                                        + System.Environment.NewLine + "exit 0 ");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                enableControlsForNotRunMode();
                updateProgressBar(false);
                setTextBlock(string.Empty, ruleProgressText);
                currentProc = null;
                sdvParentThread = null;
                return;
            }

            psi = new ProcessStartInfo("cmd.exe");
            string arguments = "runsdvui.cmd || exit";
            psi.Arguments = "/k " + arguments;
            psi.WorkingDirectory = driverBaseDir;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;

            Process proc = new Process();

            // Stored before the start so that stop and close can see and kill the process.
            currentProc = proc;

            proc.StartInfo = psi;
            // Both handlers are called on thread pool threads for each line of the redirected
            // streams.
            proc.OutputDataReceived += new DataReceivedEventHandler(outputStringProcessor);
            proc.ErrorDataReceived += new DataReceivedEventHandler(errorStringProcessor);

            // save the previous results, before we set up monitoring
            processPreviousResults();

            try
            {
                proc.Start();

                // Watchers left from an earlier run are disposed before new ones are made.
                if (sdvWatcher != null)
                {
                    sdvWatcher.Dispose();
                }
                if (sdvDirectoryWatcher != null)
                {
                    sdvDirectoryWatcher.Dispose();
                }
                if (resultFileSystemWatcher != null)
                {
                    resultFileSystemWatcher.Dispose();
                }
                // Watches the driver folder for creation of a directory named "sdv", which starts
                // the watcher chain.
                sdvWatcher = new FileSystemWatcher()
                {
                    Path = driverBaseDir + "\\",
                };
                sdvWatcher.Created += new FileSystemEventHandler(setupSdvDirectoryWatcher);
                sdvWatcher.NotifyFilter = NotifyFilters.DirectoryName;
                sdvWatcher.Filter = "sdv";
                sdvWatcher.EnableRaisingEvents = true;

                // Reading starts after the watcher is active; WaitForExit without a timeout also
                // waits for the asynchronous readers to reach the end of the streams, so
                // cumulativeOutput is complete when checkCompletion reads it.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();

                checkCompletion();

                currentProc = null;
                sdvParentThread = null;

                if (sdvWatcher != null)
                {
                    sdvWatcher.Dispose();
                }
                if (sdvDirectoryWatcher != null)
                {
                    sdvDirectoryWatcher.Dispose();
                }
                if (resultFileSystemWatcher != null)
                {
                    resultFileSystemWatcher.Dispose();
                }
                // Cleared after disposal so later checks do not dispose them again.
                sdvDirectoryWatcher = null;
                sdvWatcher = null;
                resultFileSystemWatcher = null;

                enableControlsForNotRunMode();
                updateProgressBar(false);
                this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, Constants.PROGRESS_BAR_MAX, ruleProgressBar);
                setTextBlock((String)GetResource("verificationStatus_complete"), ruleProgressText);
            }
            catch (Exception)
            {
                // Any exception from starting, waiting or checkCompletion ends here with a general
                // error, the same cleanup and no completion message.
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                currentProc = null;
                sdvParentThread = null;
                if (sdvWatcher != null)
                {
                    sdvWatcher.Dispose();
                }
                if (sdvDirectoryWatcher != null)
                {
                    sdvDirectoryWatcher.Dispose();
                }
                if (resultFileSystemWatcher != null)
                {
                    resultFileSystemWatcher.Dispose();
                }
                sdvDirectoryWatcher = null;
                sdvWatcher = null;
                resultFileSystemWatcher = null;

                enableControlsForNotRunMode();
                updateProgressBar(false);
                this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, Constants.PROGRESS_BAR_MAX, ruleProgressBar);
                setTextBlock(string.Empty, ruleProgressText);
            }
        }

        private String getNameWithoutExtension(String r)
        {
            // Keeps the text before the first dot: "a.b.sdv" gives "a", and a name without a dot
            // is returned whole.
            return r.Split(new char[] { '.' })[0];
        }

        private void setupSdvDirectoryWatcher(Object sender, System.IO.FileSystemEventArgs e)
        {
            // When the sdv folder appears, a watcher for a "results" directory inside it replaces
            // any earlier one.
            if (e.FullPath.EndsWith("sdv"))
            {
                if (sdvDirectoryWatcher != null)
                {
                    sdvDirectoryWatcher.Dispose();
                }
                sdvDirectoryWatcher = new FileSystemWatcher()
                {
                    Path = driverBaseDir + "\\sdv\\",
                };
                sdvDirectoryWatcher.Created += new FileSystemEventHandler(setupResultProcessor);
                sdvDirectoryWatcher.NotifyFilter = NotifyFilters.DirectoryName;
                sdvDirectoryWatcher.Filter = "results";
                sdvDirectoryWatcher.EnableRaisingEvents = true;
            }
        }

        private void processPreviousResults()
        {
            // The table is rebuilt for each run, so an absent check_sdv.xml leaves it empty and
            // previousDifferentRuleCount at zero.
            previousRulesTable.Clear();
            previousDifferentRuleCount = 0;
            if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
            {
                // The file is copied into the driver folder, deserialized from there and the copy
                // deleted; only Drivers[0] is used.
                FileUtility.CopyFile(driverBaseDir + "\\sdv\\check_sdv.xml", driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                Sdv sdvCheckXml = Sdv.DeserializeSdv(driverBaseDir, driverBaseDir + "\\");
                FileUtility.Del(driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                // Non-precondition rule names from Rules and all PreprocessedRules names are
                // stored once each.
                for (int i = 0; i < sdvCheckXml.Drivers[0].Rules.Count; i++)
                {
                    Rule r = sdvCheckXml.Drivers[0].Rules[i];
                    if (!r.Precondition
                        && previousRulesTable[r.Name] == null)
                    {
                        previousRulesTable.Add(r.Name, r.Name);
                    }
                }
                for (int i = 0; i < sdvCheckXml.Drivers[0].PreprocessedRules.Count; i++)
                {
                    Rule r = sdvCheckXml.Drivers[0].PreprocessedRules[i];
                    if (previousRulesTable[r.Name] == null)
                    {
                        previousRulesTable.Add(r.Name, r.Name);
                    }
                }
            }
        }

        private void setupResultProcessor(Object sender, System.IO.FileSystemEventArgs e)
        {
            // e can be null, and only a directory ending in "results" starts result processing.
            if (e != null && e.FullPath.EndsWith("results"))
            {
                // A 64 KB buffer, larger than the default, lowers the chance of losing events when
                // many .done files appear at once.
                resultFileSystemWatcher = new FileSystemWatcher
                {
                    Path = driverBaseDir + "\\sdv\\results\\",
                    Filter = "*.done",
                    InternalBufferSize = 65536
                };

                resultFileSystemWatcher.Created += new FileSystemEventHandler(processFile);
                resultFileSystemWatcher.EnableRaisingEvents = true;
                resultFileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
                // When the results folder appears, the current check_sdv.xml gives the totals for
                // this run: entry points, lines of code and the rules and properties to check.
                if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
                {
                    int deltaCount = 0;
                    FileUtility.CopyFile(driverBaseDir + "\\sdv\\check_sdv.xml", driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                    Sdv sdvCheckXml = Sdv.DeserializeSdv(driverBaseDir, driverBaseDir + "\\");
                    FileUtility.Del(driverBaseDir + "\\check_sdv.xml", driverBaseDir);
                    entryPointCount = sdvCheckXml.Drivers[0].EntryPoints.Count;
                    linesOfCodeCount = sdvCheckXml.Drivers[0].Loc;
                    // Example: 5 Rules, 1 of them Precondition, plus 2 PreconditionRules and 3
                    // PreprocessedRules give rulesToCheckCount 4 + 3 = 7 and
                    // propertiesToCheckCount 1 + 2 = 3. deltaCount counts those 7 whose names are
                    // in previousRulesTable.
                    for (int i = 0; i < sdvCheckXml.Drivers[0].Rules.Count; i++)
                    {
                        Rule r = sdvCheckXml.Drivers[0].Rules[i];
                        if (!r.Precondition)
                        {
                            rulesToCheckCount++;
                            // only count if it is a new rule
                            if (previousRulesTable[r.Name] != null)
                            {
                                deltaCount++;
                            }
                        }
                        else
                        {
                            propertiesToCheckCount++;
                        }
                    }
                    for (int i = 0; i < sdvCheckXml.Drivers[0].PreconditionRules.Count; i++)
                    {
                        propertiesToCheckCount++;
                    }
                    for (int i = 0; i < sdvCheckXml.Drivers[0].PreprocessedRules.Count; i++)
                    {
                        Rule r = sdvCheckXml.Drivers[0].PreprocessedRules[i];
                        rulesToCheckCount++;
                        // only count if it is a new preprocessed rule
                        if (previousRulesTable[r.Name] != null)
                        {
                            deltaCount++;
                        }
                    }

                    // Example: 10 previous names with 6 of them in this run give 10 - 6 = 4.
                    previousDifferentRuleCount = previousRulesTable.Count - deltaCount;
                }
            }
        }

        private void processFile(Object sender, System.IO.FileSystemEventArgs e)
        {
            // Each .done event gets its own thread so the watcher callback returns quickly; the
            // bodies then run one at a time under lock(this).
            new Thread(new ParameterizedThreadStart(processFileBody)).Start(e);
        }

        private void processFileBody(Object ee)
        {
            // The lock serializes updates of counters and result lists between file threads, and
            // the UI refresh below takes the same lock.
            lock (this)
            {
                FileSystemEventArgs e = (FileSystemEventArgs)ee;
                String target = e.Name;


                if (String.IsNullOrEmpty(target))
                {
                    return;
                }

                // Drops the ".done" suffix (5 characters): "rule1.done" becomes "rule1"; the
                // watcher filter guarantees the suffix.
                String rootName = target.Remove(target.Length - 5);
                int retryCount = 0;
                const int TRY_MAX = 2;
                const int SLEEP_TIME = 5000; // wait 5 seconds, in case a Rule.Serialize has not yet complete
                // The file is read again up to TRY_MAX more times, 5 seconds apart, until the rule
                // name is rootName + ".fsm"; after that whatever was read is used. This can hold
                // the lock for 10 seconds, delaying the other files.
                Rule rule = Rule.DeserializeRule(rootName, driverBaseDir, driverBaseDir);
                while(!rule.Name.Equals(rootName + ".fsm") && retryCount < TRY_MAX)
                {
                    Thread.Sleep(SLEEP_TIME);
                    rule = Rule.DeserializeRule(rootName, driverBaseDir, driverBaseDir);
                    retryCount++;
                }
                // Iterations of every result are added, whatever the outcome.
                for (int i = 0; i < rule.ResultCollection.Count; i++)
                {
                    totalTestsRun += rule.ResultCollection[i].Iterations;
                }

                RuleResult result = null;
                // A precondition rule gives one property entry, linked to <rule>\bug1\.
                if (rule.Precondition)
                {
                    propertiesCheckedCount++;
                    result = new RuleResult(rootName, rule.PreconditionResult, rule.SingleDefect, rootName + "\\bug1\\", true
                        ,rule.IsWarningRule, rule.IsMustFixRule, rule.HelpUri);
                    preconditionResults.Add(result);
                    preconditionResults.Sort(RuleResult.compareResult);
                }
                else
                {
                    rulesCheckedCount++;
                    // A rule without results gives a single entry without a defect.
                    if (rule.ResultCollection.Count == 0)
                    {
                        result = new RuleResult(rootName, rule.Result, false, string.Empty, false
                            , rule.IsWarningRule, rule.IsMustFixRule, rule.HelpUri);
                        ruleResults.Add(result);
                    }
                    else
                    {
                        for (int i = 0; i < rule.ResultCollection.Count; i++)
                        {
                            Result singleResult = rule.ResultCollection[i];
                            // Each result gives an entry: with Error above zero a defect named
                            // rule + RoleSignature, adding "(n)" when the rule has several
                            // results, linked to <rule>\bug<n>\; otherwise a plain entry with the
                            // rule name. Example: errors 1 and 0 give "<rule><sig>(1)" and
                            // "<rule>".
                            if (singleResult.Error > 0)
                            {
                                errorCount++;
                                if (rule.ResultCollection.Count > 1)
                                {
                                    result = new RuleResult(rootName + rule.RoleSignature + "(" + singleResult.Error + ")",
                                        rule.Result, true, rootName + "\\bug" + singleResult.Error + "\\", false
                                        , rule.IsWarningRule, rule.IsMustFixRule, rule.HelpUri);
                                    ruleResults.Add(result);
                                }
                                else
                                {
                                    result = new RuleResult(rootName + rule.RoleSignature, rule.Result, true, rootName + "\\bug" + singleResult.Error + "\\", false
                                        , rule.IsWarningRule, rule.IsMustFixRule, rule.HelpUri);
                                    ruleResults.Add(result);
                                }

                            }
                            else
                            {
                                result = new RuleResult(rootName, rule.Result, false, string.Empty, false
                                    , rule.IsWarningRule, rule.IsMustFixRule, rule.HelpUri);
                                ruleResults.Add(result);
                            }
                        }
                    }
                    // The list is resorted after every file so the view stays ordered by
                    // RuleResult.compareResult.
                    ruleResults.Sort(RuleResult.compareResult);
                }

                // The lists are bound to ruleResultsView and preconditionResultsView but are plain
                // Lists, so the views must be refreshed explicitly. This is posted to the UI thread
                // because this method runs on a worker thread.
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new _setButtons(
                        delegate()
                        {
                            // Taken under the workers' lock, so no list changes while the views read it.
                            lock (this)
                            {
                                // Refresh is needed because the bound Lists raise no change
                                // notifications.
                                ruleResultsView.Items.Refresh();
                                preconditionResultsView.Items.Refresh();
                            }

                            if (errorCount > 0)
                            {
                                defectsFound.FontWeight = FontWeights.Bold;
                            }
                        })
                );

                // Progress is checked rules and properties against their totals; e.g. 3 of 12
                // fills a quarter.
                setProgressBar(Constants.PROGRESS_BAR_MIN, rulesToCheckCount + propertiesToCheckCount, rulesCheckedCount + propertiesCheckedCount, ruleProgressBar);
                setTextBlock(((String)GetResource("entryPoints")) + entryPointCount, entryPointsFound);
                // Complete when checked rules equal rules to check plus
                // previousDifferentRuleCount, e.g. 7 + 4 = 11; otherwise "checked / to check" is
                // shown.
                if (rulesCheckedCount == rulesToCheckCount + previousDifferentRuleCount)
                {
                    setTextBlock(((String)GetResource("verificationStatus_complete")), ruleProgressText);
                }
                else
                {
                    setTextBlock(rulesCheckedCount + " / " + rulesToCheckCount + " " + ((String)GetResource("rulesChecked")), ruleProgressText);
                }
                setTextBlock(((String)GetResource("defectsFound")) + errorCount, defectsFound);
                // The displayed test count is total iterations times entry points, e.g. 40 × 3 =
                // 120.
                setTextBlock(((String)GetResource("testsRun")) + (totalTestsRun * entryPointCount).ToString(), testsRun);
            }
        }

        private void errorStringProcessor(object sendingProcess, DataReceivedEventArgs outLine)
        {
            String line = outLine.Data;
            if ((line != null) && (line.Length > 0))
            {
                // Standard error lines go straight to the alerts box, without a line break.
                appendTextBox(line, alertsTextBox);
            }
        }

        private void checkCompletion()
        {
            // A run stopped by the user shows no completion error.
            if(sdvWasKilled)
            {
                return;
            }
            String result = String.Empty;
            // Finds "SDV exit code:" with the digits after it; the part after ':' is parsed, so
            // "SDV exit code: 3" gives 3. A match without digits makes int.Parse throw, which
            // executeSDV's catch reports.
            Regex exitRegex = new Regex(@"SDV exit code:\s*\d*", RegexOptions.Singleline);
            if (exitRegex.IsMatch(cumulativeOutput))
            {
                String value = exitRegex.Match(cumulativeOutput).Value;
                int errorCode = int.Parse(value.Split(new char[] { ':' })[1]);
                // Exit code 0 still requires check_sdv.xml; its own SDVExitCode of 0 means
                // success, and any other value selects the matching description.
                if (errorCode == 0)
                {
                    if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
                    {

                        Sdv sdvCheckXml = Sdv.DeserializeSdv(driverBaseDir + "\\sdv\\", driverBaseDir);
                        if (sdvCheckXml.SDVExitCode == 0)
                        {
                            return;
                        }
                        result = Sdv.sdvExitCodeDescriptions[sdvCheckXml.SDVExitCode];
                    }
                    else
                    {
                        // Without check_sdv.xml the message follows the last stage seen: Start
                        // gives the build error, Build the link error, Scan the compile error,
                        // Compile the check error, and Check the check error only if sdv\dirty.txt
                        // exists.
                        switch (verificationStatus)
                        {
                            case (int)VerificationStatus.Build:
                                result = (String)GetResource("error_sdvLink");
                                break;
                            case (int)VerificationStatus.Check:
                                if (File.Exists(driverBaseDir + "\\sdv\\dirty.txt"))
                                {
                                    result = (String)GetResource("error_sdvCheck");
                                }
                                break;
                            case (int)VerificationStatus.Compile:
                                result = (String)GetResource("error_sdvCheck");
                                break;
                            case (int)VerificationStatus.Scan:
                                result = (String)GetResource("error_sdvCompile");
                                break;
                            case (int)VerificationStatus.Start:
                                result = (String)GetResource("error_sdvBuild");
                                break;
                        }
                    }
                }
                else
                {
                    result = Sdv.sdvExitCodeDescriptions[errorCode];
                }
            }
            else
            {
                // Output with no exit code line gets description 6.
                result = Sdv.sdvExitCodeDescriptions[6];
            }
            // Any message is shown together with the whole collected output in the alerts box.
            if (!String.IsNullOrEmpty(result))
            {
                System.Windows.MessageBox.Show(result, (String)MainWindow.GetResource("caption_sdv"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                appendTextBox(cumulativeOutput, alertsTextBox);
                bringErrorTextBoxToFocus();
            }
        }

        /// <summary>
        /// process output for build and scan errors
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private void outputStringProcessor(object sendingProcess, DataReceivedEventArgs outLine)
        {
            String line = outLine.Data;

            if ((line != null) && (line.Length > 0))
            {
                // Library and build warning lines only go to the alerts box; they are left out of
                // cumulativeOutput and stage tracking.
                if (line.Contains("Library not processed"))
                {
                    appendTextBox(line + Environment.NewLine, alertsTextBox);
                    return;
                }
                else if (line.Contains("Build warning"))
                {
                    appendTextBox(line + Environment.NewLine, alertsTextBox);
                    return;
                }

                cumulativeOutput = cumulativeOutput + line + Environment.NewLine;
                // Leading spaces and tabs are trimmed before the prefix tests.
                line = line.TrimStart(new char[] { ' ', '\t' });

                // A "Build" or "Scan" line with "...Done" advances the stage and the progress
                // text; a "Compile" line with "...Done" or any line starting with "Check" only
                // advances the stage.
                if (line.StartsWith("Build") && line.Contains("...Done"))
                {
                    verificationStatus = (int)VerificationStatus.Build;
                    setTextBlock("Linking...", ruleProgressText);
                }
                else if (line.StartsWith("Scan") && line.Contains("...Done"))
                {
                    verificationStatus = (int)VerificationStatus.Scan;
                    setTextBlock("Compiling...", ruleProgressText);
                }
                else if (line.StartsWith("Compile") && line.Contains("...Done"))
                {
                    verificationStatus = (int)VerificationStatus.Compile;
                }
                else if (line.StartsWith("Check"))
                {
                    verificationStatus = (int)VerificationStatus.Check;
                }
            }
        }

        public static int killSDV()
        {
            try
            {
                if (currentProc != null)
                {
                    // Kill ends only the cmd.exe process, so the SDV tool processes are ended
                    // below by name.
                    currentProc.Kill();
                }
                if (sdvParentThread != null)
                {
                    // Aborting the scheduling thread ends its sleep before the run starts.
                    sdvParentThread.Abort();
                }
                foreach (Process p in System.Diagnostics.Process.GetProcesses())
                {
                    // Names are compared exactly, and every process with one of these names is
                    // ended, not only those started by this window.
                    if (p.ProcessName.Equals(@"slam") || p.ProcessName.Equals(@"staticdv") || p.ProcessName.Equals(@"slamcl")
                        || p.ProcessName.Equals(@"wlimit") || p.ProcessName.Equals(@"bebop"))
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception me)
            {
                // Any failure, such as killing a process that already exited, is shown and
                // returned as KILL_ERROR.
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvStop") + me.ToString(),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return Constants.KILL_ERROR;
            }

            return Constants.KILL_SUCCESS;
        }

        /// <summary>
        /// forcefully stop SDV
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_stopSDV_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show((String)MainWindow.GetResource("stopSdv"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.OK:
                    // Set before the kill so that checkCompletion, running when WaitForExit
                    // returns in executeSDV, reports nothing.
                    sdvWasKilled = true;
                    int killResult = killSDV();
                    if (resultFileSystemWatcher != null)
                    {
                        resultFileSystemWatcher.Dispose();
                    }
                    if (sdvWatcher != null)
                    {
                        sdvWatcher.Dispose();
                    }
                    if (sdvDirectoryWatcher != null)
                    {
                        sdvDirectoryWatcher.Dispose();
                    }
                    if (currentProc != null)
                    {
                        currentProc = null;
                    }
                    if (sdvParentThread != null)
                    {
                        sdvParentThread = null;
                    }
                    if (killResult == Constants.KILL_SUCCESS)
                    {
                        System.Windows.MessageBox.Show((String)MainWindow.GetResource("message_sdvStopped"),
                            (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // The results pane is emptied; earlier results are not loaded again.
                    resetResultsPane();
                    enableControlsForNotRunMode();
                    break;
                case MessageBoxResult.Cancel:
                default:
                    break;
            }
        }

        /// <summary>
        /// write out current configuration into cache, so that SDV can run based on them
        /// </summary>
        /// <returns></returns>
        private Boolean writeCurrentConfiguration()
        {
            try
            {
                if (File.Exists(driverBaseDir + "\\sdv-user.sdv"))
                {
                    File.Delete(driverBaseDir + "\\sdv-user.sdv");
                }
                // Writes the set name plus ".sdv" as one line, e.g. "default.sdv", the format
                // populateRuleSets reads back; a null selection writes ".sdv".
                String dataToWrite = (RuleSets.SelectedItem as String) + ".sdv";

                File.WriteAllText(driverBaseDir + "\\sdv-user.sdv", dataToWrite);
                return true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_writingFile"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// add the cached standalone libraries to the library list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_toLibraries_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Sdv sdvObject = new Sdv();
                // Libraries come from cached SDV data in the local application data folder and the
                // current directory.
                sdvObject.LoadCacheData(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    System.Environment.CurrentDirectory);

                for (int i = 0; i < sdvObject.StandaloneLibraries.Count; i++)
                {
                    // Entries without a project file are skipped; the rest are added as
                    // <path>\<project> unless already listed, compared ignoring case.
                    if (!String.IsNullOrEmpty(sdvObject.StandaloneLibraries[i].Vcxproj)) {
                        ListBoxItem newItem = new ListBoxItem();

                        string newLibrary = sdvObject.StandaloneLibraries[i].Path + "\\" + sdvObject.StandaloneLibraries[i].Vcxproj;
                        newItem.Content = newLibrary;
                        newItem.Name = "lib" + this.librariesList.Items.Count;
                        newItem.IsTabStop = true;

                        bool found = false;
                        foreach (ListBoxItem existingItem in this.librariesList.Items)
                        {
                            if (((String)existingItem.Content).Equals(newLibrary, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            this.librariesList.Items.Add(newItem);
                        }
                    }
                }
            }
            catch (Exception me)
            {
                System.Windows.MessageBox.Show(me.ToString(), (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// write out resource configuration (timeout, spaceout and threads) into the driver folder
        /// </summary>
        /// <returns></returns>
        private Boolean writeControllerConfiguration()
        {
            // Validation comes first, so nothing is written for invalid inputs.
            if (!isResourceConfigurationValid())
            {
                return false;
            }

            try
            {
                // Starts from the configuration of the installation data folder for the driver
                // type and overrides timeout, spaceout and threads.
                SlamConfig curConfig = SlamConfig.DESerialize(sdvPath + "\\data\\" + detectedDriverType + "\\", driverBaseDir);
                // Minutes in the box become seconds, the inverse of the division in
                // initializeConfiguration.
                curConfig.Timeout = int.Parse(timeout.Text) * 60;
                curConfig.Spaceout = int.Parse(spaceout.Text);
                if (cloudEnabled)
                {
                    // The cloud item sets cloudRun and leaves NumberOfThreads as read; any other
                    // index is the number of local threads.
                    if(processorCountConfiguration.SelectedIndex == 0)
                    {
                        cloudRun = true;
                    }
                    else
                    {
                        cloudRun = false;
                        curConfig.NumberOfThreads = processorCountConfiguration.SelectedIndex;
                    }
                }
                else
                {
                    curConfig.NumberOfThreads = processorCountConfiguration.SelectedIndex + 1;
                }

                // Serialize returns false when it could not write; that is reported and stops the
                // start.
                Boolean written = curConfig.Serialize(driverBaseDir, driverBaseDir);
                if (!written)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_writeConfiguration"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_writeConfiguration"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// write custom SDV rules
        /// </summary>
        /// <returns></returns>
        private Boolean writeCustomConfiguration()
        {
            try
            {
                String fileToWrite = Path.GetFullPath(driverBaseDir) + "\\sdv-user.sdv";
                if (File.Exists(fileToWrite))
                {
                    File.Delete(fileToWrite);
                }

                // Rule names with underscores restored, ready to write into the file.
                ArrayList rulesToWrite = getSelectedRuleNames();

                if (rulesToWrite.Count == 0)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_selectAtLeastOneRule"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // The checked rules are passed with an empty second list.
                Boolean result = RulesManager.WriteFile(fileToWrite, rulesToWrite, new ArrayList());

                if (!result)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_writeConfiguration"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_writeConfiguration"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Go back to SDV configuration page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_backToConfigurePage_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Return to rules selection page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_backToRules_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 1;
        }

        /// <summary>
        /// reset the result panel - if we call this function, we are going to do a fresh re-run
        /// </summary>
        private void resetResultsPane()
        {
            // Labels go back to their bare captions and the bar to zero.
            this.setTextBlock((string)GetResource("entryPoints"), entryPointsFound);
            setTextBlock(string.Empty, ruleProgressText);
            this.setTextBlock((string)GetResource("defectsFound"), defectsFound);
            this.setTextBlock((string)GetResource("testsRun"), testsRun);
            this.setTextBlock(string.Empty, sdvStatus);
            this.setProgressBar(Constants.PROGRESS_BAR_MIN, Constants.PROGRESS_BAR_MAX, 0, ruleProgressBar);
            // Runs on the UI thread, so the lists are cleared and the views refreshed directly.
            ruleResults.Clear();
            preconditionResults.Clear();
            ruleResultsView.Items.Refresh();
            preconditionResultsView.Items.Refresh();
            alertsTextBox.Clear();
            linesOfCodeCount = 0;
            totalTestsRun = 0;
            errorCount = 0;
            entryPointCount = 0;
            rulesCheckedCount = 0;
            propertiesCheckedCount = 0;
            rulesToCheckCount = 0;
            propertiesToCheckCount = 0;
            // Only the references are dropped here; watchers are disposed by executeSDV and the
            // stop button.
            resultFileSystemWatcher = null;
            sdvWatcher = null;
            sdvDirectoryWatcher = null;
            cumulativeOutput = string.Empty;
            tabControl1.SelectedIndex = 0;
            resultsTab.SelectedIndex = 0;
            updateProgressBar(false);
            defectsFound.FontWeight = FontWeights.Normal;
        }

        /// <summary>
        /// reloads the cached standalone libraries into the library list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_backToLibraryPane_Click(object sender, RoutedEventArgs e)
        {
            button_toLibraries_Click(sender, e);
        }

        /// <summary>
        /// forces the input be numeric only - applies to timeout and spaceout textboxes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_previewTextInput_ensureNumeric(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Any composed text that Convert.ToInt32 rejects, such as "a" or "-", is marked
                // handled and so never reaches the box.
                Convert.ToInt32(e.Text);
                e.Handled = false;
            }
            catch (Exception)
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Resets selections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_resetRuleSelection_Click(object sender, RoutedEventArgs e)
        {
            clearRuleSelection();
        }

        private void button_selectAllRules_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
            {
                System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)item.Content;
                cb.IsChecked = true;
            }
        }

        private void defect_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Process proc = new Process();
                // sdvdefect.exe runs from the installation bin folder with the driver folder as
                // working directory and SDV set in its environment if missing.
                psi = new ProcessStartInfo(this.sdvPath + "\\bin\\sdvdefect.exe");
                if (!psi.EnvironmentVariables.ContainsKey("SDV"))
                {
                    psi.EnvironmentVariables.Add("SDV", this.sdvPath);
                }
                psi.WorkingDirectory = driverBaseDir;
                // The link Uri is the defect path stored in the result entry, e.g. <rule>\bug1\,
                // looked up under sdv\check.
                psi.Arguments = "sdv\\check\\" + e.Uri.ToString();
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;


                proc.StartInfo = psi;

                proc.Start();
                e.Handled = true;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception me)
            {
                System.Windows.MessageBox.Show(me.ToString());
            }
        }

        private void help_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link target is opened through the shell.
            System.Diagnostics.Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// Reset to default configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resetResourceConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Without cloud the last processor item is chosen, i.e. all processors; with cloud the
            // cloud item.
            if (cloudEnabled)
            {
                processorCountConfiguration.SelectedIndex = 0;
            }
            else
            {
                processorCountConfiguration.SelectedIndex = Environment.ProcessorCount - 1;
            }
            timeout.Text = timeout_default.ToString();
            spaceout.Text = spaceout_default.ToString();
        }

        /// <summary>
        /// This function selects the appropriate date for verificationNow in UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void verifyNow_Click(object sender, RoutedEventArgs e)
        {
            // The two radio-style options are kept opposite; the AM/PM box is enabled only on a 12
            // hour clock.
            if ((bool)verifyNow.IsChecked)
            {
                date.IsEnabled = false;
                hours.IsEnabled = false;
                minutes.IsEnabled = false;
                ampm.IsEnabled = false;
                scheduleVerification.IsChecked = false;
            }
            else
            {
                scheduleVerification.IsChecked = true;
                date.IsEnabled = true;
                hours.IsEnabled = true;
                minutes.IsEnabled = true;
                if (!is24Hour)
                {
                    ampm.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// display help contents when user selects help on UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start((String)GetResource("msdnSdvUrl"));            
            e.Handled = true;
        }

        /// <summary>
        /// display help contents when user selects help hyperlink within the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void help_link_click(object sender, RoutedEventArgs e)
        {

            System.Diagnostics.Process.Start((String)GetResource("msdnSdvUrl"));
            e.Handled = true;
        }

        private void scheduleVerification_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)scheduleVerification.IsChecked)
            {
                verifyNow.IsChecked = false;
                date.IsEnabled = true;
                hours.IsEnabled = true;
                minutes.IsEnabled = true;
                if (!is24Hour)
                {
                    ampm.IsEnabled = true;
                }
            }
            else
            {
                date.IsEnabled = false;
                hours.IsEnabled = false;
                minutes.IsEnabled = false;
                ampm.IsEnabled = false;
                verifyNow.IsChecked = true;
            }
        }

        private void button_removeLibrary_Click(object sender, RoutedEventArgs e)
        {
            // Selected libraries are cleaned and then removed from the list.
            cleanLibraries();
        }

        private void button_addLibrary_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

            dialog.CheckFileExists = true;
            dialog.Multiselect = false;
            dialog.ValidateNames = true;
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            dialog.Filter = "VCXPROJ files (*.vcxproj)|*.vcxproj";
            dialog.Title = "Select the project file of the library";

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // A path already listed, compared case-sensitively, is not added again.
            foreach (ListBoxItem item in librariesList.Items)
            {
                if (item.Content.Equals(dialog.FileName))
                {
                    return;
                }
            }


            if (!String.IsNullOrEmpty(dialog.FileName))
            {
                String str = dialog.FileName;
                ListBoxItem newItem = new ListBoxItem();
                newItem.Content = str;
                newItem.IsTabStop = true;
                newItem.Name = "lib" + this.librariesList.Items.Count;
                this.librariesList.Items.Add(newItem);
            }
        }

        /// <summary>
        /// perform library clean in the background
        /// </summary>
        private void cleanLibraries()
        {
            // Runs on the UI thread and waits for each msbuild in turn under a wait cursor.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ArrayList selectedLibraryPaths = new ArrayList();
            ArrayList selectedLibraryItems = new ArrayList();
            // Selected items are copied first because removing from librariesList changes
            // SelectedItems.
            for (int i = 0; i < this.librariesList.SelectedItems.Count; i++)
            {
                ListBoxItem li = (ListBoxItem)this.librariesList.SelectedItems[i];
                selectedLibraryPaths.Add(li.Content);
                selectedLibraryItems.Add(li);
            }
            for (int i = 0; i < selectedLibraryPaths.Count; i++)
            {
                String libraryItem = (String)selectedLibraryPaths[i];
                String libPath = Path.GetDirectoryName(libraryItem);

                try
                {
                    // Only the clean step runs, via the project file name in its own folder; "&&"
                    // runs msbuild only if the folder change succeeds.
                    File.WriteAllText(libPath + "\\runsdvui.cmd", "cd /d \"" + libPath + "\" &&msbuild \"" + Path.GetFileName(libraryItem) + "\" /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + this.driverConfiguration + "\" /p:platform=\"" + this.driverPlatform + "\" " + System.Environment.NewLine +
                        "exit 0 ");
                }
                catch (Exception me)
                {
                    // Failing to write the batch file ends the process.
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral") + me.ToString(),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                    System.Environment.Exit(-1);
                }

                ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                string arguments = "runsdvui.cmd || exit";
                processStartInfo.Arguments = "/k " + arguments;
                processStartInfo.WorkingDirectory = libPath;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.CreateNoWindow = true;

                Process proc = new Process();
                proc.StartInfo = processStartInfo;

                try
                {
                    proc.Start();
                    // Both redirected streams are drained, so the child does not block on a full pipe.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    proc.WaitForExit();
                    File.Delete(libPath + "\\runsdvui.cmd");
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvLibraryProcessing"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                    // A run failure stops here, leaving this and the remaining selected libraries
                    // in the list.
                    return;
                }
                // A library leaves the list only after its clean ran.
                this.librariesList.Items.Remove(selectedLibraryItems[i]);
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// execute library switch on/build in the main thread
        /// </summary>
        private void processLibraries()
        {
            // Queues the whole loop on the UI thread, so the window waits while each library is
            // cleaned and built; missing "Publishing" in the output adds the output to alerts and
            // shows an error.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new _setButtons(
                    delegate()
                    {
                        for (int i = 0; i < this.librariesList.Items.Count; i++)
                        {
                            ListBoxItem li = (ListBoxItem)this.librariesList.Items.GetItemAt(i);
                            String libraryItem = (String)li.Content;
                            String libPath = Path.GetDirectoryName(libraryItem);
                            try
                            {
                                File.WriteAllText(libPath + "\\runsdvui.cmd", "cd /d \"" + libPath + "\" & msbuild \"" + libraryItem + "\" /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + this.driverConfiguration + "\" /p:platform=\"" + this.driverPlatform + "\"" +
                                "  & msbuild \"" + libraryItem + "\" /t:sdv /p:inputs=\"/devenv /lib\" /p:configuration=\"" + this.driverConfiguration + "\" /p:platform=\"" + this.driverPlatform + "\" " + System.Environment.NewLine +
                                "exit %errorlevel% ");
                            }
                            catch (Exception)
                            {
                                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvGeneral"),
                                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                            string arguments = "runsdvui.cmd || exit %errorlevel%";
                            processStartInfo.Arguments = "/k " + arguments;
                            processStartInfo.WorkingDirectory = libPath;
                            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            processStartInfo.UseShellExecute = false;
                            processStartInfo.RedirectStandardOutput = true;
                            processStartInfo.RedirectStandardError = true;
                            processStartInfo.CreateNoWindow = true;

                            Process proc = new Process();
                            proc.StartInfo = processStartInfo;

                            try
                            {
                                proc.Start();
                                proc.BeginErrorReadLine();
                                String output = proc.StandardOutput.ReadToEnd();
                                proc.WaitForExit();
                                if (!output.Contains("Publishing"))
                                {
                                    this.appendTextBox("Error processing library: " + libraryItem + Environment.NewLine + output, alertsTextBox);
                                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvLibraryProcessing"),
                                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                File.Delete(libPath + "\\runsdvui.cmd");
                            }
                            catch (Exception)
                            {
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvLibraryProcessing"),
                                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }));
        }

        private void launchResultsView()
        {
            tabControl1.SelectedIndex = 0;
            // An unclean folder shows its message and loads nothing.
            if (!checkFolderSanity())
            {
                return;
            }

            if (File.Exists(driverBaseDir + "\\sdv\\check_sdv.xml"))
            {
                Sdv sdvCheckXml = Sdv.DeserializeSdv(driverBaseDir + "\\sdv\\", driverBaseDir);

                // A previous run with a nonzero SDV exit code is not shown.
                if (sdvCheckXml.SDVExitCode != 0)
                {
                    setTextBlock("No prior results to display.", ruleProgressText);
                    return;
                }
                // Only Drivers[0] is read; defect entries here include RoleSignature in both the
                // name and the <rule><sig>\bug<n>\ link.
                for (int i = 0; i < sdvCheckXml.Drivers[0].Rules.Count; i++)
                {
                    Rule r = sdvCheckXml.Drivers[0].Rules[i];
                    for (int j = 0; j < r.ResultCollection.Count; j++)
                    {
                        totalTestsRun += r.ResultCollection[j].Iterations;
                    }
                    if (r.Precondition)
                    {
                        preconditionResults.Add(new RuleResult(getNameWithoutExtension(r.Name), r.PreconditionResult,
                            r.SingleDefect, getNameWithoutExtension(r.Name) + "\\bug1\\", true
                            , r.IsWarningRule, r.IsMustFixRule, r.HelpUri));
                    }
                    else
                    {
                        if (r.ResultCollection.Count == 0)
                        {
                            ruleResults.Add(new RuleResult(getNameWithoutExtension(r.Name), r.Result, false, string.Empty, false
                                , r.IsWarningRule, r.IsMustFixRule, r.HelpUri));
                        }
                        else
                        {
                            for (int j = 0; j < r.ResultCollection.Count; j++)
                            {
                                Result singleResult = r.ResultCollection[j];
                                if (singleResult.Error > 0)
                                {
                                    errorCount++;
                                    if (r.ResultCollection.Count > 1)
                                    {
                                        ruleResults.Add(new RuleResult(getNameWithoutExtension(r.Name) + r.RoleSignature + "(" + singleResult.Error + ")"
                                            , r.Result, true, getNameWithoutExtension(r.Name) + r.RoleSignature + "\\bug" + singleResult.Error + "\\"
                                            , false, r.IsWarningRule, r.IsMustFixRule, r.HelpUri));
                                    }
                                    else
                                    {
                                        ruleResults.Add(new RuleResult(getNameWithoutExtension(r.Name) + r.RoleSignature, r.Result, true
                                            , getNameWithoutExtension(r.Name) + r.RoleSignature + "\\bug" + singleResult.Error + "\\", false
                                            , r.IsWarningRule, r.IsMustFixRule, r.HelpUri));
                                    }
                                }
                                else
                                {
                                    ruleResults.Add(new RuleResult(getNameWithoutExtension(r.Name), r.Result, false, string.Empty, false
                                        , r.IsWarningRule, r.IsMustFixRule, r.HelpUri));
                                }
                            }
                        }

                    }

                }
                ruleResults.Sort(RuleResult.compareResult);
                preconditionResults.Sort(RuleResult.compareResult);
                if (errorCount > 0)
                {
                    defectsFound.FontWeight = FontWeights.Bold;
                }
                // The product is stored here, so totalTestsRun already holds iterations times
                // entry points until resetResultsPane zeros it.
                totalTestsRun *= sdvCheckXml.Drivers[0].EntryPoints.Count;
                setTextBlock(((String)GetResource("entryPoints")) + sdvCheckXml.Drivers[0].EntryPoints.Count, entryPointsFound);
                // The time shown is the last write time of check_sdv.xml.
                setTextBlock("Prior Results as of " + File.GetLastWriteTime(driverBaseDir + "\\sdv\\check_sdv.xml"), ruleProgressText);
                setTextBlock(((String)GetResource("defectsFound")) + errorCount, defectsFound);
                setTextBlock(((String)GetResource("testsRun")) + totalTestsRun, testsRun);
            }
            else
            {
                setTextBlock("No Results To Display", ruleProgressText);
            }
        }

        private void button_gotoResults_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 3;
        }

        private void button_clean_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clean batch runs the sdv target with "/devenv /clean" and ends with the last
                // error level.
                File.WriteAllText(driverBaseDir + "\\runsdvui.cmd", "cd /d \"" + driverBaseDir + "\" & msbuild \"" + driverProjectName + "\" /t:sdv /p:inputs=\"/devenv /clean\" /p:configuration=\"" + driverConfiguration +
                "\" /p:platform=\"" + driverPlatform + "\" " + System.Environment.NewLine + "exit %errorlevel% ");
                ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                string arguments = "runsdvui.cmd & exit";
                processStartInfo.Arguments = "/k " + arguments;
                processStartInfo.WorkingDirectory = driverBaseDir;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;

                Process proc = new Process();
                this.Cursor = System.Windows.Input.Cursors.Wait;

                proc.StartInfo = processStartInfo;
                // Runs and waits on the UI thread under a wait cursor.
                proc.Start();
                proc.WaitForExit();

                resetResultsPane();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                // The clean counts as done only if no leftovers remain and the sdv folder is gone.
                if (checkFolderSanity() && !Directory.Exists(driverBaseDir + "\\sdv"))
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("message_cleanSuccess"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvClean"),
                        (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((String)MainWindow.GetResource("error_sdvClean"),
                    (String)MainWindow.GetResource("caption_sdv"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs; marking it handled
            // stops it, and the Source check ignores changes not made on the tab control itself.
            if (e == null) return;
            e.Handled = true;
            if (e.Source != sender) return;

            // Opening tab 3 reloads the cached libraries each time.
            if (tabControl1.SelectedIndex == 3)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                button_toLibraries_Click(sender, e);

                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void Hyperlink_RequestNavigate_rulesUrl(object sender, RequestNavigateEventArgs e)
        {
            // The rules documentation link is chosen by driver type, with a general link for any
            // other type.
            if (detectedDriverType.Equals("ndis", StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Process.Start((String)GetResource("rulesUrlndis"));
            }
            else if (detectedDriverType.Equals("storport", StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Process.Start((String)GetResource("rulesUrlstorport"));
            }
            else if (detectedDriverType.Equals("kmdf", StringComparison.InvariantCultureIgnoreCase) ||
                    detectedDriverType.Equals("wdf", StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Process.Start((String)GetResource("rulesUrlkmdf"));
            }
            else if (detectedDriverType.Equals("wdm", StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Process.Start((String)GetResource("rulesUrlwdm"));
            }
            else
            {
                System.Diagnostics.Process.Start((String)GetResource("rulesUrl"));
            }
        }

        /// <summary>
        /// Returns the checked boxes' display text, still with doubled underscores.
        /// </summary>
        private ArrayList getSelectedRules()
        {
            ArrayList selectedRules = new ArrayList();
            foreach (System.Windows.Controls.ListBoxItem item in ruleSelectionList.Items)
            {
                CheckBox curBox = (CheckBox)item.Content;
                if ((bool)curBox.IsChecked)
                {
                    selectedRules.Add(curBox.Content);
                }
            }
            return selectedRules;
        }

        /// <summary>
        /// the checked rules under their real names: getSelectedRules gives the checkbox text, and
        /// this undoes the underscore doubling of populateRules
        /// </summary>
        private ArrayList getSelectedRuleNames()
        {
            ArrayList ruleNames = new ArrayList();
            foreach (String rule in getSelectedRules())
            {
                ruleNames.Add(rule.Replace("__", "_"));
            }
            return ruleNames;
        }

        /// <summary>
        /// handle rule set switch - populate check box selection appropriately
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RuleSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the checked rules when the custom selection is left, so returning to "Custom
            // rule selection" restores them instead of rereading the file.
            if (e.RemovedItems.Count > 0 && CustomRuleSelection.Equals(e.RemovedItems[0] as String, StringComparison.InvariantCultureIgnoreCase))
            {
                customRules = getSelectedRuleNames();
            }
            // Buttons follow the new selection before the check boxes are refilled; this also runs
            // when populateRuleSets sets the first selection.
            updateRuleSelectionButtonStatus();
            updateRuleSelection();
        }
    }
}
