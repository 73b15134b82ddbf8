/*
 * Drives an installer window that checks prerequisites, installs or removes an MSI package and
 * reports each step on screen. The constructor runs Init, which requires administrator rights,
 * starts a fresh log and fills the controls from the bundled MSI and the registry. The Install and
 * Uninstall buttons then start a separate STA thread running Install or Uninstall. That thread
 * launches msiexec, wusa or setup programs as child processes and reports progress by posting
 * integer step codes through UpdateUIinThread to UpdateUI on the UI thread. The _error field
 * carries the outcome between the worker and the UI, and its integer value is written to an init
 * text file. When a Windows Installer update needs a restart, a RunOnce entry relaunches the
 * program with argument "1" so that Window_Loaded resumes the installation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Forms;
using EventLoggerAndDebug;

namespace GallaFen
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads a font file into the system font table for the current session. The return value
        /// is the number of fonts added, and SetLastError lets InstallFont read the Win32 error
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "AddFontResourceW", SetLastError = true)]
        public static extern int AddFontResource([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string lpFileName);

        /// <summary>
        /// Display name of the C++ runtime prerequisite, used in the status labels and status
        /// messages.
        /// </summary>
        private const string cpplibrary = "Visual C++ 14.0 Redistributable";

        /// <summary>
        /// Target folder for the package. InitControls sets it from the registry, and afterwards it
        /// is kept equal to the text box; pathEXE needs it to be non-null.
        /// </summary>
        private string InstallDir = null;
        /// <summary>
        /// Set by InitControls from the registry check and used there, together with the stored
        /// version, to decide whether the installed-version row and the Uninstall button appear.
        /// </summary>
        private bool _isPackageAlreadyInstalled = false;
        /// <summary>
        /// Full path of the log file, built by InitLog. Log appends to this path, so InitLog must
        /// run before any call to Log.
        /// </summary>
        string _pathLog;
        private WindowSplashScreen WindowSplashScreen1;
        private System.Threading.Thread _thread = null;
        /// <summary>
        /// Holds the message of the latest RunExe failure; Init also shows it when InitLog fails.
        /// </summary>
        private string _lastError;

        /// <summary>
        /// The body is empty, so each call to this method and to the two splash-screen methods
        /// below has no effect.
        /// </summary>
        void StartSplashScreen()
        {
        }

        void InitSplashScreenTask()
        {
        }

        void CloseSplashScreen()
        {
        }

        /// <summary>
        /// Product name read from the bundled MSI in InitControls and used there to look up the
        /// target folder.
        /// </summary>
        string _productName = "";
        /// <summary>
        /// Copy of the uninstall-old-version checkbox, taken on the UI thread in StartInstallation
        /// so the worker thread never reads the control.
        /// </summary>
        bool _uninstallOldVersion = true;
        /// <summary>
        /// Outcome codes: None is positive and each failure code is negative. InstallThread writes
        /// the integer value to the init text file, for example "10" after a clean run.
        /// </summary>
        enum ErrorEnum
        {
            None = 10,
            NotInstalledSqlServer = -10,
            NotStartedLorvemexSqlServerWinService = -11,
            NotInstalledDatabaseLorvemex = -12,
            NotInstalledXNAframework = -13,
            NotInstalledMADE = -14,
            NotInstalledWindowsInstaller = -15,
            NotInstalledPackage = -20,
            NotUninstalledSqlServer = -30,
            NotUninstalledPackage = -40,
            RebootSystem = -40,
        };
        /// <summary>
        /// Shared between the worker thread, which sets it when a step fails, and UpdateUI and the
        /// button handlers, which check for NotUninstalledPackage to offer a reboot instead of an
        /// install.
        /// </summary>
        ErrorEnum _error = ErrorEnum.None;

        /// <summary>
        /// InitControls replaces this with "20" plus the MSI version, so MSI version "21.3.0"
        /// becomes "2021.3.0". The value is shown in the labels and passed to the installed check.
        /// </summary>
        string _currentPackageVersion = "1.0.0";
        string _release = "2020.1";
        /// <summary>
        /// Base directory of the running program. The bin, fonts and __agreement paths are built
        /// from it by plain concatenation, which relies on it ending with a separator.
        /// </summary>
        string _sourceDir = AppDomain.CurrentDomain.BaseDirectory;
        string _machineName = Environment.MachineName;
        /// <summary>
        /// GetTempPath already ends with a backslash, so this yields a subfolder path that also
        /// ends in a backslash. InitLog creates the same folder, and the init text file and the
        /// installer logs rely on it existing.
        /// </summary>
        string _pathTemp = System.IO.Path.GetTempPath() + "LorveMexInit\\";
        /// <summary>
        /// Starts as after, so the Install button acts as an update until InitControls stores a
        /// real comparison result.
        /// </summary>
        Utility.VersionCompareEnum _isInstalledCurrentPackage = Utility.VersionCompareEnum.after;
        string _titleWin = "LORVEMEX Arches and Vaults installer";
        /// <summary>
        /// Subscribes to Utility errors first, so that a failure during Init closes the window with
        /// a warning. InitializeComponent must run before Init because Init writes to the controls.
        /// </summary>
        public MainWindow()
        {
            Utility.ErrorEvent += Utility_ErrorEvent;
            StartSplashScreen();
            this.InitializeComponent();
            Init();
        }

        /// <summary>
        /// Shared fatal path: shows the message as a warning and closes the window. Init also calls
        /// it directly for its own failed checks.
        /// </summary>
        private void Utility_ErrorEvent(string message)
        {
            CloseSplashScreen();
            MessageBoxWindow.Show(message, _titleWin, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            this.Close();
        }

        /// <summary>
        /// Resumes installation after a restart. The RunOnce entry written by RestartAfterReboot
        /// passes "1", and an argument equal to "1" calls StartInstallation, which still shows the
        /// license dialog first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CloseSplashScreen();
            //auto step reboot -> step install
            string[] argv = Environment.GetCommandLineArgs();
            if (argv != null)
            {
                // The first element is normally the executable path, so only real arguments match
                // "1". An exception raised for one argument shows error 100, and the loop then
                // moves on to the next argument.
                for (int n = 0; n < argv.Count(); n++)
                {
                    string name = argv[n];
                    try
                    {
                        if (name == "1") StartInstallation();
                    }
                    catch
                    {
                        MessageBoxWindow.Show("Error 100 in WindowLoaded", _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }
            }
        }
        #region "INIT CONTROLS & LOG"
        /// <summary>
        /// The privilege check comes first because the installer writes under HKLM and into the
        /// system fonts folder. The log must exist before InitControls calls Log. Any failure
        /// closes the window through Utility_ErrorEvent.
        /// </summary>
        private void Init()
        {
            if (!Utility.HasAdministratorPrivileges())
            {
                Utility_ErrorEvent("In order to install Lorvemex is required administration privilages!");
                return;
            }
            
            if (!InitLog())
            {
                Utility_ErrorEvent("Error in InitLog: " + _lastError);
                return;
            }
            InitControls();
        }
        /// <summary>
        /// Expected location of the installed executable. Path.Combine throws if InstallDir is
        /// null, so this may only be read after InitControls has set it.
        /// </summary>
        string pathEXE
        {
            get
            {
                return System.IO.Path.Combine(InstallDir, "LorveMex.exe");
            }
        }
        /// <summary>
        /// Reads the version and product name from the bundled MSI and looks up the install folder.
        /// It then either shows the reboot state or checks each prerequisite and the installed
        /// version, colouring the status ellipses and labelling the Install button.
        /// </summary>
        private void InitControls()
        {
            this.Title = _titleWin;

            // The local version keeps the MSI version without the "20" prefix; this is the value
            // CompareVersion receives further down.
            string version = Utility.GetVersion(AppDomain.CurrentDomain.BaseDirectory + @"bin\LorvemexInstaller.msi");
            //"LORVEMEX" version
            _currentPackageVersion = "20" + version;

            _productName = Utility.GetProductName(AppDomain.CurrentDomain.BaseDirectory + @"bin\LorvemexInstaller.msi");

            labelRelease.Content = _currentPackageVersion;
            labelPackage.Content = "Package ver. " + _currentPackageVersion;
            labelInstalledVersion.Visibility = System.Windows.Visibility.Hidden;
            // The installed-version label and the Uninstall button stay hidden unless an installed
            // product is detected below.
            buttonUninstall.Visibility = System.Windows.Visibility.Hidden;

            InstallDir = Utility.GetTargetDir(_productName);
            txtInstallDir.Text = InstallDir;

            image1.Source = Utility.doGetImage();

            // Taken only when _error already holds NotUninstalledPackage. The prerequisite checks
            // are skipped, and for an equal version the Install button becomes a reboot button.
            if (_error == ErrorEnum.NotUninstalledPackage)
            {
                panelRequirements.Visibility = System.Windows.Visibility.Visible;
                if (_isInstalledCurrentPackage == Utility.VersionCompareEnum.equal)
                {
                    LabelStatus.Content = "A computer restart is required.";
                    buttonInstall.Content = "Reboot computer";
                }
            }
            else
            {
                // A green ellipse means the prerequisite is present and grey means it is missing.
                // UpdateUI later uses red for the step in progress.
                if (Utility.IsWindowsInstaller45Installed())
                {
                    ellipseWindowsInstaller.Fill = System.Windows.Media.Brushes.Green;
                    labelWindowsInstaller.Content = "Windows Installer 4.5 is installed";
                }
                else
                {
                    ellipseWindowsInstaller.Fill = System.Windows.Media.Brushes.Gray;
                    labelWindowsInstaller.Content = "Windows Installer 4.5 is not installed";
                }

                if (Utility.IsVisualCpp14Installed())
                {
                    ellipseCpp.Fill = System.Windows.Media.Brushes.Green;
                    labelCpp.Content = cpplibrary + " is installed";
                }
                else
                {
                    ellipseCpp.Fill = System.Windows.Media.Brushes.Gray;
                    labelCpp.Content = cpplibrary + " is not installed";
                }

                // Checked against the prefixed version. This result, or a stored version other
                // than "0.0.0", decides whether an installed product is shown.
                _isPackageAlreadyInstalled = Utility.IsLorvemexInstalled(_currentPackageVersion);
                Log("IsPackageAlreadyInstalled: " + _isPackageAlreadyInstalled.ToString(), false);

                // Returns "0.0.0" when no version is recorded, which is the sentinel tested on the
                // next line.
                string olderVersion = Utility.ReadLorvemexPackageInstalledVersion(Utility.SoftwareName);

                if (_isPackageAlreadyInstalled || olderVersion != "0.0.0")
                {
                    labelInstalledVersion.Visibility = System.Windows.Visibility.Visible;
                    // A version whose first part has one digit is shown unchanged, for example
                    // "5.2.0". Otherwise the "20" prefix is added, so "21.3.0" is shown as
                    // "2021.3.0".
                    if (olderVersion.Split('.')[0].Length == 1)
                    {
                        labelInstalledVersion.Content = "Installed ver. " + olderVersion;
                    }
                    else
                    {
                        labelInstalledVersion.Content = "Installed ver. 20" + olderVersion;
                    }
                    // The start button is offered only when the executable already exists in the
                    // folder read from the registry.
                    if (File.Exists(pathEXE))
                    {
                        buttonClose.Visibility = System.Windows.Visibility.Visible;
                        buttonClose.Content = "Start LorveMex";
                    }
                    else buttonClose.Visibility = System.Windows.Visibility.Hidden;
                    // Compares the unprefixed MSI version with the installed one. The result
                    // drives both the labels here and the action chosen in buttonInstall_Click.
                    _isInstalledCurrentPackage = Utility.CompareVersion(version);

                    switch (_isInstalledCurrentPackage)
                    {
                        case Utility.VersionCompareEnum.before:
                            {
                                ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Yellow;
                                labelLorvemexPackages.Content = "LORVEMEX package is older than installed ones";
                                buttonInstall.Content = "Install";
                                LabelStatus.Content = "This is an old version than installed one";
                                // Installing an older package leaves the uninstall-old-version
                                // option unchecked by default.
                                checkBoxUninstallOldVersion.IsChecked = false;
                            }
                            break;
                        case Utility.VersionCompareEnum.equal:
                            {
                                ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Green;
                                labelLorvemexPackages.Content = "LORVEMEX package is installed";
                                buttonInstall.Content = "Reinstall";
                                LabelStatus.Content = "LORVEMEX is installed";
                            }
                            break;
                        case Utility.VersionCompareEnum.after:
                            {
                                ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Yellow;
                                labelLorvemexPackages.Content = "LORVEMEX package is not updated";
                                buttonInstall.Content = "Update";
                                LabelStatus.Content = "Update LorveMex";
                            }
                            break;
                        // NotInstalled hides the version label again, but the Uninstall button
                        // below is still shown because this block was entered.
                        case Utility.VersionCompareEnum.NotInstalled:
                            {
                                labelInstalledVersion.Visibility = System.Windows.Visibility.Hidden;
                            }
                            break;
                    }
                    buttonUninstall.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Gray;
                    labelLorvemexPackages.Content = "LORVEMEX package is not installed";
                }
            }

        }
        /// <summary>
        /// Creates the temp log folder if needed and rewrites the log from scratch, because
        /// StreamWriter without append truncates the file. It returns false only if writing fails,
        /// and Init then aborts.
        /// </summary>
        bool InitLog()
        {
            _pathLog = (System.IO.Path.GetTempPath()) + "LorveMexInit";
            if (!Directory.Exists(_pathLog)) Directory.CreateDirectory(_pathLog);
            _pathLog += @"\HistaStarterLog.txt";
            try
            {
                using (StreamWriter sw = new StreamWriter(_pathLog))
                {
                    sw.WriteLine("-------------------PREAMBOLO-------------------");
                    sw.WriteLine("GallaFen Log File.");
                    sw.WriteLine("In questo file sono riportate tutte le operazioni più critiche eseguite dall'applicazione");
                    sw.WriteLine(sw.NewLine);

                    sw.WriteLine("------------INFORMAZIONI DI SISTEMA------------");
                    sw.WriteLine("Nome Utente:                " + Environment.UserName);
                    sw.WriteLine("Machine Name:               " + Environment.MachineName);
                    sw.WriteLine("OS Version:                 " + Environment.OSVersion.VersionString);
                    sw.WriteLine("Numero di processori:       " + Environment.ProcessorCount);
                    sw.WriteLine("Memoria per file di paging: " + Environment.SystemPageSize);
                    sw.WriteLine("CLR Version:                " + Environment.Version);
                    sw.WriteLine("Working set del processo:   " + Environment.WorkingSet);
                    sw.WriteLine("Date:                       " + DateTime.Now);
                    sw.WriteLine("-------------------INIT------------------------");
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Appends one line per call and opens and closes the file each time, so calls from both
        /// threads never keep it open. With critical set, the text is first shown in an error box.
        /// A write failure shows its own error box instead of throwing.
        /// </summary>
        void Log(string content, bool critical = false)
        {
            try
            {
                if (critical)
                {
                    CloseSplashScreen();
                    MessageBoxWindow.Show(content, _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
                using (StreamWriter sw = new StreamWriter(_pathLog, true))
                {
                    sw.WriteLine(content);
                }
            }
            catch (Exception ex)
            {
                CloseSplashScreen();
                MessageBoxWindow.Show("Error in Log: " + ex.Message, _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion ""

        #region "INSTALL & UNINSTALL BUTTONS EVENTS"

        /// <summary>
        /// Chooses the action from the comparison made in InitControls. Older and equal versions
        /// ask for confirmation first; updates and fresh installs go straight ahead unless a reboot
        /// is pending.
        /// </summary>
        private void buttonInstall_Click(object sender, RoutedEventArgs e)
        {
            switch (_isInstalledCurrentPackage)
            {
                case Utility.VersionCompareEnum.before:
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("LORVEMEX is already installed. Do you want to install an older version?", _titleWin, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            StartInstallation("Installing...");
                        }
                    }
                    break;
                case Utility.VersionCompareEnum.equal:
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to reinstall LorveMex?", _titleWin, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            StartInstallation("Reinstalling...");
                        }
                    }
                    break;
                case Utility.VersionCompareEnum.after:
                case Utility.VersionCompareEnum.NotInstalled:
                    {
                        // After a Windows Installer update the button reads "Reboot computer", so
                        // clicking it restarts the machine instead of installing.
                        if (_error == ErrorEnum.NotUninstalledPackage)
                        {
                            Reboot(); return;
                        }
                        
                        StartInstallation();                        
                    }
                    break;
            }
        }
        /// <summary>
        /// Requires the license file under __agreement. Only an explicit accept (DialogResult true)
        /// continues; null or false does nothing. The text passed in becomes the button caption and
        /// the mail content.
        /// </summary>
        void StartInstallation(string content = "Installing...")
        {
            string filepath = _sourceDir + @"__agreement\FullAgreement.mht";
            if (File.Exists(filepath))
            {
                WindowLicenseAgreement windowAgreement = new WindowLicenseAgreement(filepath);
                windowAgreement.ShowDialog();
                if (windowAgreement.DialogResult != null && (bool)windowAgreement.DialogResult)
                {
                    // Sent before any work starts, so it is sent even if the installation later
                    // fails.
                    Utility.SendMail("Installation required", content, _currentPackageVersion);

                    buttonInstall.Content = content;
                    //Please wait...
                    buttonInstall.IsEnabled = false;
                    buttonUninstall.IsEnabled = false;
                    buttonClose.IsEnabled = false;

                    // Read here on the UI thread before the worker starts, because the worker must
                    // not touch controls. Install and InstallLorvemexPackages use this copy.
                    _uninstallOldVersion = checkBoxUninstallOldVersion.IsChecked.Value;
                    System.Threading.Thread thread = new System.Threading.Thread(InstallThread);
                    // STA is required because the worker opens WPF windows such as DownloadWindow
                    // and message boxes. No reference to the thread is kept.
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start(); //Start the STA thread
                }
            }
            else
            {
                System.Windows.MessageBox.Show("File not found in " + filepath, "LORVEMEX Installer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Registers this program with argument "1" under HKLM RunOnce, which Windows runs once at
        /// the next logon and then removes. Opening the key for writing needs the administrator
        /// rights checked in Init.
        /// </summary>
        void RestartAfterReboot()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",true);
            rk.SetValue("GallaFen", AppDomain.CurrentDomain.BaseDirectory+"GallaFen.exe 1");
        }

        /// <summary>
        /// "-r -t 0" restarts immediately; the window is closed right after the command is started.
        /// </summary>
        void Reboot()
        {
            Process.Start("shutdown.exe", "-r -t 0");

            this.Close();
        }

        /// <summary>
        /// After confirmation, disables every button and runs Uninstall on a separate STA thread.
        /// Only the final step code 150 re-enables a button, and only Close.
        /// </summary>
        private void buttonUninstall_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result1 = MessageBoxWindow.Show("Do you want to uninstall LORVEMEX Arches and Vaults?", _titleWin, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (result1 == MessageBoxResult.Yes)
            {
                //Please wait...
                buttonUninstall.Content = "Uninstalling...";
                buttonInstall.IsEnabled = false;
                buttonUninstall.IsEnabled = false;
                buttonClose.IsEnabled = false;

                Thread UninstallThread = new Thread(Uninstall);
                UninstallThread.SetApartmentState(ApartmentState.STA);
                UninstallThread.Start(); //Start the STA thread
            }
        }
        #endregion
        private delegate void NoArgDelegate();
        /// <summary>
        /// Wraps UpdateUI so that it can be queued on the dispatcher with a single int argument.
        /// </summary>
        private delegate void ValueArgDelegate(int Value);

        /// <summary>
        /// Richiama UpdateUI tramite il Dispatcher, per essere chiamato da thread
        /// </summary>
        /// <param name="_value"></param>
        void UpdateUIinThread(int _value)
        {
            // BeginInvoke queues the call and returns at once, so the worker never waits for the
            // UI. Steps are handled in the order they were posted, at Normal priority. Any
            // exception from queuing is swallowed.
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ValueArgDelegate(UpdateUI), _value);
            }
            catch { }
        }

        /// <summary>
        /// ATTENZIONE: QUESTO METODO NON FA NEL METODO NULLA CHE POSSA GENERARE UN EXCEPTION, PER QUESTO I PARAMETRI DEVONO ESSERE SEMPLICI, UN INT o UNA STRINGA"
        /// </summary>
        /// <param name="Value"></param>
        void UpdateUI(int Value)
        {
            // Maps step codes to control changes: -1 is the shared failure code, 6 to 30 track
            // installation and 110 to 150 track uninstallation. Any other code does nothing.
            switch (Value)
            {
                case -1:
                    {
                        //INSTALL error
                        ProgressBar1.IsIndeterminate = false;

                        // A pending reboot after the Windows Installer update is treated as a
                        // pause rather than an error. The RunOnce entry is written first, so
                        // installation resumes after the next restart even if the user answers No
                        // here.
                        if (_error == ErrorEnum.NotUninstalledPackage)
                        {
                            LabelStatus.Content = "A reboot is required.";
                            buttonInstall.Content = "Reboot computer";
                            buttonInstall.IsEnabled = true;
                            buttonClose.IsEnabled = true;

                            //auto step reboot -> step install
                            RestartAfterReboot();                            

                            MessageBoxResult result = MessageBoxWindow.Show("In order to complete installation you have to reboot pc and restart installation procedure. Do you want to reboot pc now?", _titleWin,
                                                    MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
                            if (result == MessageBoxResult.Yes)
                            {
                                Reboot();
                            }
                        }
                        else
                        {
                            // Prefixes the current status; for example "Installing Visual C++ 14.0
                            // Redistributable" becomes "Error in Installing Visual C++ 14.0
                            // Redistributable". Only the Close button stays usable.
                            LabelStatus.Content = "Error in " + LabelStatus.Content.ToString();
                            buttonInstall.IsEnabled = false;
                            buttonUninstall.IsEnabled = false;
                            buttonClose.IsEnabled = true;
                        }
                    }
                    break;
                //Install
                case 6:
                    {
                        ProgressBar1.IsIndeterminate = true;
                        LabelStatus.Content = "Installing Windows installer 4.5...";
                        ellipseWindowsInstaller.Fill = System.Windows.Media.Brushes.Red;
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Yellow;
                    }
                    break;
                case 7:
                    {
                        labelWindowsInstaller.Content = "Windows Installer 4.5 is installed";
                        LabelStatus.Content = "Installing " + cpplibrary;
                        ellipseWindowsInstaller.Fill = System.Windows.Media.Brushes.Green;
                        ellipseCpp.Fill = System.Windows.Media.Brushes.Red;
                    }
                    break;
                case 8:
                    {
                        labelCpp.Content = cpplibrary + " is installed";
                        LabelStatus.Content = "Installing LORVEMEX GUI package...";
                        ellipseCpp.Fill = System.Windows.Media.Brushes.Green;
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Red;

                    }
                    break;
                case 9:
                    {
                        LabelStatus.Content = "Writing registry keys...";
                    }
                    break;
                case 10:
                    {
                        labelLorvemexPackages.Content = "LORVEMEX GUI package is installed";
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Green;
                    }
                    break;
                case 20:
                    {
                        LabelStatus.Content = "LORVEMEX Solver x64 package is installed";
                    }
                    break;
                // Final success code: shows the new version, re-enables every button and offers to
                // start the program if its executable exists in InstallDir.
                case 30:
                    {
                        ProgressBar1.IsIndeterminate = false;

                        //success install
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Green;
                        LabelStatus.Content = "LORVEMEX is installed";
                        labelInstalledVersion.Content = "Current ver. " + _currentPackageVersion;
                        labelInstalledVersion.Visibility = System.Windows.Visibility.Visible;
                        buttonInstall.Content = "Reinstall";
                        buttonInstall.IsEnabled = true;
                        buttonUninstall.Visibility = System.Windows.Visibility.Visible;
                        buttonUninstall.IsEnabled = true;
                        buttonClose.IsEnabled = true;
                        if (File.Exists(pathEXE))
                        {
                            buttonClose.Visibility = System.Windows.Visibility.Visible;
                            buttonClose.Content = "Start LorveMex";
                        }
                    }
                    break;
                //Uninstall
                case 110:
                    {
                        LabelStatus.Content = "Deleting RegistryKey...";

                    }
                    break;
                // Posted by UninstallLorvemexSolverX64Packages, which Uninstall calls after
                // posting 133. The ellipse therefore turns red again until 150 sets it grey.
                case 130:
                    {
                        //solver
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Red;
                        LabelStatus.Content = ("Uninstalling LORVEMEX Solver X64 package...");
                    }
                    break;
                case 131:
                    {
                        //gui
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Red;
                        LabelStatus.Content = ("Uninstalling LORVEMEX GUI package...");
                    }
                    break;
                case 132:
                    {
                        ProgressBar1.IsIndeterminate = true;
                    }
                    break;
                case 133:
                    {
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Gray;
                        labelLorvemexPackages.Content = ("Uninstalled LORVEMEX GUI package...");
                    }
                    break;
                // Last uninstall step: stops the progress animation and enables only Close. The
                // Install and Uninstall buttons stay disabled.
                case 150:
                    {
                        ellipseLorvemexPackage.Fill = System.Windows.Media.Brushes.Gray;
                        ProgressBar1.IsIndeterminate = false;
                        labelLorvemexPackages.Content = "LORVEMEX package is not installed";
                        LabelStatus.Content = "LORVEMEX is uninstalled.";
                        buttonClose.IsEnabled = true;
                        buttonClose.Content = "Close";
                    }
                    break;
                default:
                    {

                    }
                    break;
            }
        }

        /// <summary>
        /// Definire la sequeza degli eventi per questo metodo:
        /// Install()
        /// 6-InstallWindowsInstaller
        /// 7-InstallVisualCpp142Packages
        /// 8-InstallLorvemexPackages
        /// 30-UpdateUI - messaggio di completamento del processo di installazione e abilitazione dei bottoni.
        /// </summary>
        void InstallThread()
        {
            // Runs on the worker thread. After Install returns, whatever _error holds is written
            // to the init text file, for example "10" after a clean run or "-40" when a reboot is
            // pending.
            Install();
            LorvemexInitTxtWrite(Convert.ToInt32(_error).ToString());
        }
        /// <summary>
        /// Each step posts its code first. The first failure posts -1 and stops, so later steps
        /// never run, and the failing step has already set _error.
        /// </summary>
        void Install()
        {
            UpdateUIinThread(6); //manage error in updateUI
            if (!InstallWindowsInstaller())
            {
                UpdateUIinThread(-1);
                return;
            }

            UpdateUIinThread(7); //manage error in updateUI
            if (!InstallVisualCpp142Packages())
            {
                UpdateUIinThread(-1);
                return;
            }

            // While the option to remove the old version is checked, an installed solver package
            // is removed before the main package is installed. If that removal fails, the
            // installation stops.
            if (_uninstallOldVersion && Utility.IsLorvemexSolverX64Installed())
            {
                if (!UninstallLorvemexSolverX64Packages())
                {
                    UpdateUIinThread(-1);
                    return;
                }
            }

            UpdateUIinThread(8); //manage error in updateUI
            if (!InstallLorvemexPackages())
            {
                UpdateUIinThread(-1);
                return;
            }

            // Reached only when every step returned true.
            UpdateUIinThread(30); //manage error in updateUI
            //COMPLETED
            return;
        }
        /// <summary>
        /// Returns true only when Windows Installer 4.5 is already present. Otherwise it downloads
        /// and runs the update and returns false on every path; after the run it sets
        /// NotUninstalledPackage, so Install stops and UpdateUI offers a reboot. After the restart,
        /// the presence check at the top lets installation continue.
        /// </summary>
        bool InstallWindowsInstaller()
        {
            if (Utility.IsWindowsInstaller45Installed())
            {
                return true;
            }

            string setup;
            string command;
            string arguments;
            string uri = "";
            // XP gets a standalone executable. Vista uses wusa.exe with an .msu file chosen by OS
            // bitness. Any other system has no package and fails with error 4050.
            if (OSVersionInfo.IsWinXP())
            {
                uri = @"https://www.installer-host.example/LORVEMEX/WindowsInstaller45/WindowsXP-KB942288-v3-x86.exe";
                setup = _sourceDir + @"bin\WindowsXP-KB942288-v3-x86.exe";
                command = setup;
                arguments = "/passive /norestart";
            }
            else if (OSVersionInfo.IsWinVista())
            {
                command = "wusa.exe";
                setup = "";
                switch (OSVersionInfo.OSBits)
                {
                    case OSVersionInfo.SoftwareArchitecture.Bit32:
                        uri = @"https://www.installer-host.example/LORVEMEX/WindowsInstaller45/Windows6.0-KB942288-v2-x86.msu";
                        setup = _sourceDir + @"bin\Windows6.0-KB942288-v2-x86.msu";
                        break;
                    case OSVersionInfo.SoftwareArchitecture.Bit64:
                        uri = @"https://www.installer-host.example/LORVEMEX/WindowsInstaller45/Windows6.0-KB942288-v2-x64.msu";
                        setup = _sourceDir + @"bin\Windows6.0-KB942288-v2-x64.msu";
                        break;
                    default:
                        // A bitness other than 32 or 64 has no matching package.
                        MessageBoxWindow.Show("Error 4051: No package of Windows Installer is available.", _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        UpdateUIinThread(-1);
                        _error = ErrorEnum.NotInstalledWindowsInstaller;
                        return false;
                }
                // The .msu path is quoted so that a path containing spaces reaches wusa as a
                // single argument.
                arguments = "\"" + setup + "\" /quiet /norestart";
            }
            else
            {
                MessageBoxWindow.Show("Error 4050: No packages of Windows Installer are available.", _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                UpdateUIinThread(-1);
                _error = ErrorEnum.NotInstalledWindowsInstaller;
                return false;
            }
            string logFile = string.Concat(_pathTemp, "logInstallWindowsInstaller.txt");
            
            // Any existing file is deleted, so the setup is always downloaded fresh.
            if (File.Exists(setup))
            {
                File.Delete(setup);
            }

            //bin directory without bin subdirectory: if not exist download "WindowsXP-KB942288-v3-x86.exe" setup
            if (!Utility.CheckForInternetConnection())
            {
                MessageBoxWindow.Show("Error 4061: No internet connection is available: unable to download Windows Installer 4.5 setup.", _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                UpdateUIinThread(-1);
                _error = ErrorEnum.NotInstalledWindowsInstaller;
                return false;
            }

            // Repeats the modal download until it completes or the user declines a retry; a retry
            // deletes the partial file first. An exception while the dialog is shown just closes
            // it, and IsCompleted decides the outcome as usual.
            bool download = true;
            while (download)
            {
                download = false;
                DownloadWindow _window = new DownloadWindow(uri, setup);
                try
                {
                    _window.ShowDialog();
                }
                catch
                {
                    _window.Close();
                }
                if (!_window.IsCompleted)
                {
                    var result = MessageBoxWindow.Show("Error 4062: Unable to download Windows Installer 4.5. Do you want to restart download?", _titleWin, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.OK);
                    if (MessageBoxResult.Yes == result)
                    {
                        download = true;
                        File.Delete(setup);
                    }
                    else
                    {
                        UpdateUIinThread(-1);
                        _error = ErrorEnum.NotInstalledWindowsInstaller;
                        return false;
                    }
                }
            }

            // XP runs the downloaded executable through RunExe and waits for it. Vista starts wusa
            // hidden and waits for its exit code.
            if (OSVersionInfo.IsWinXP())
                RunExe(setup, true, true);
            else if (OSVersionInfo.IsWinVista())
            {
                int exitCode = 0;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = command;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    Log("FileName = " + command + ", arguments = " + arguments + ", setup = " + setup, false);
                    process.StartInfo.Arguments = arguments;
                    try
                    {
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        Log("Error 4022 in InstallWindowsInstaller: " + ex.Message, true);
                        _error = ErrorEnum.NotInstalledWindowsInstaller;
                        return false;
                    }
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                // A non-zero exit code is only logged; the method goes on to the reboot state
                // either way.
                if (exitCode != 0)
                {
                    Log("Error 4023 in InstallWindowsInstaller: exitCode = " + exitCode.ToString());
                }
            }
            // Writes the pending-reboot code to the init text file immediately, before the UI
            // receives -1.
            _error = ErrorEnum.NotUninstalledPackage;
            LorvemexInitTxtWrite(Convert.ToInt32(_error).ToString());
            UpdateUIinThread(-1);
            return false;
        }

        //not used
        bool InstallXNAPackages()
        {
            // Uses the same download-and-run pattern as InstallWindowsInstaller for the XNA
            // Framework 4.0 MSI. Here, success is confirmed by checking for the framework again
            // after RunExe returns true.
            if (Utility.IsXNAframeworkInstalled())
            {
                return true;
            }

            string setupMsi = _sourceDir + @"bin\xnafx40_redist.msi";
            string logFile = string.Concat(_pathTemp, "logInstallXNAPackages.txt");

            if (File.Exists(setupMsi))
            {
                File.Delete(setupMsi);
            }

            //bin directory without bin subdirectory: if not exist download XNA setup
            if (!Utility.CheckForInternetConnection())
            {
                MessageBoxWindow.Show("No internet connection is available: unable to download XNA Framework 4.0 setup.", _titleWin, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                UpdateUIinThread(-1);
                _error = ErrorEnum.NotInstalledXNAframework;
                return false;
            }

            string uri = "https://www.installer-host.example/LORVEMEX/XNA/xnafx40_redist.msi";
            bool download = true;
            while (download)
            {
                download = false;
                DownloadWindow _window = new DownloadWindow(uri, setupMsi);
                try
                {
                    _window.ShowDialog();
                }
                catch
                {
                    _window.Close();
                }
                if (!_window.IsCompleted)
                {
                    var result = MessageBoxWindow.Show("Error 4001: Unable to download XNA Framework 4.0 setup. Do you want to restart download?", _titleWin, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.OK);
                    if (MessageBoxResult.Yes == result)
                    {
                        download = true;
                        File.Delete(setupMsi);
                    }
                    else
                    {
                        UpdateUIinThread(-1);
                        _error = ErrorEnum.NotInstalledXNAframework;
                        return false;
                    }
                }
            }

            // esegui l'installazione se non ci sono erores
            if (!RunExe(setupMsi, true, true))
            {
                Log("Error 4002 in InstallXNAPackages", true);
                _error = ErrorEnum.NotInstalledXNAframework;
                return false;
            }
            if (Utility.IsXNAframeworkInstalled())
            {
                return true;
            }
            UpdateUIinThread(-1);
            _error = ErrorEnum.NotInstalledXNAframework;
            return false;
        }
        /// <summary>
        /// Skips the step when the runtime is already present. Otherwise it runs the bundled
        /// VC_redist.x64.exe quietly and waits. Because the exit code is only logged, success is
        /// decided by checking for the runtime again afterwards.
        /// </summary>
        bool InstallVisualCpp142Packages()
        {
            if (Utility.IsVisualCpp14Installed())
            {
                return true;
            }

            string vcexe = _sourceDir + @"bin\VC_redist.x64.exe";

            int exitCode = 0;
            using (var process = new Process())
            {
                process.StartInfo.FileName = vcexe;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;

                // Built as "/i "<path>" /q /norestart", logged, and passed to the redistributable
                // executable as its arguments.
                string command = "/i \"" + vcexe + "\" /q /norestart";
                Log(command, false);
                process.StartInfo.Arguments = command;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    Log("Error 4002 in InstallVisualCpp142Packages: " + ex.Message, true);
                    _error = ErrorEnum.NotInstalledXNAframework;
                    return false;
                }
                process.WaitForExit();
                exitCode = process.ExitCode;                
            }
            if (exitCode != 0)
            {
                Log("Error 4003 in InstallVisualCpp142Packages: exitCode = " + exitCode.ToString());
            }

            if (Utility.IsVisualCpp14Installed())
            {
                return true;
            }
            UpdateUIinThread(-1);
            _error = ErrorEnum.NotInstalledXNAframework;
            return false;
        }
        /// <summary>
        /// Optionally removes the previous product, then runs msiexec on the bundled MSI with the
        /// chosen folder and a log file. The font is installed only after msiexec returns exit code
        /// 0.
        /// </summary>
        bool InstallLorvemexPackages()
        {
            string logFile = _pathTemp + "logInstallLorvemexPackages.txt";
            
            if (File.Exists(logFile))
            {
                File.Delete(logFile);
            }

            // The old version is removed only for an update or a reinstall (comparison result
            // after or equal). When installing an older package, the old one stays even if the
            // option is checked.
            if (_uninstallOldVersion)
            {
                string[] UninstalledProgram = Utility.ReadInstalledVersionAndName(Utility.SoftwareName);
                // Element 0 is the stored version, where "0.0.0" means nothing is recorded;
                // element 1 is the display name passed to the uninstaller.
                if (UninstalledProgram[0] != "0.0.0")
                {
                    if (_isInstalledCurrentPackage == Utility.VersionCompareEnum.after || _isInstalledCurrentPackage == Utility.VersionCompareEnum.equal)
                    {
                        if (!UninstallLorvemexVersionPackage(UninstalledProgram))
                        {
                            Log("Error 3002 in InstallLorvemexPackages: uninstall old packages failed!", true);
                            return false;
                        }
                    }
                }
            }

            // Posted again because removing the old version may have posted step 131 in the
            // meantime.
            UpdateUIinThread(8);
            // GetFullPath turns a relative path typed in the text box into an absolute one,
            // resolved against the current directory, before it is put into TARGETDIR.
            string installDir = System.IO.Path.GetFullPath(InstallDir);
            int exitCode = 0;
            //ATTENZIONE TARGETDIR DEVE CORRISPONDERE AL PERCORSO DELL INSTALLATORE .WIX
            using (var process = new Process())
            {
                process.StartInfo.FileName = "msiexec.exe";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                // Example: TARGETDIR="C:\Apps\Target" /i "<base>bin\LorvemexInstaller.msi" /qb
                // /norestart /L "<temp>\logInstallLorvemexPackages.txt". /qb shows basic progress
                // UI, and /L writes the log file deleted above.
                string command = "TARGETDIR=\"" + installDir + "\" /i \"" + _sourceDir + "bin\\LorvemexInstaller.msi\" /qb /norestart /L \"" + logFile + "\"";
                Log(command, false);
                process.StartInfo.Arguments = command;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    Log("Error 3001 in InstallLorvemexPackages: " + ex.Message, true);
                    _error = ErrorEnum.NotInstalledPackage;
                    return false;
                }
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            // Any non-zero code fails the step, including codes that only ask for a restart, and
            // InstallFont is then skipped.
            if (exitCode != 0)
            {
                Log("Error 3002 in InstallLorvemexPackages: exitCode = " + exitCode.ToString());
                _error = ErrorEnum.NotInstalledPackage;
                return false;
            }

            InstallFont();

            return true;
        }


        #region "Install Font"
        /// <summary>
        /// Installs the bundled TrueType file only when the family name checked below is not found;
        /// otherwise it just logs the fact.
        /// </summary>
        void InstallFont()
        {
            //se è installato non fare nulla
            //se non è installato installa il font
            string fontName = "Wingdings3.ttf";//Lorvemex font
            if (!IsFontInstalled("Wingdings 3"))
            {
                InstallFont(fontName);
            }
            else Log("Font yet installed");
        }
        /// <summary>
        /// GDI+ substitutes a default family when the requested one is missing. The font therefore
        /// counts as installed only when the created font reports the same name, compared without
        /// case. Any exception is logged and counts as not installed.
        /// </summary>
        bool IsFontInstalled(string fontName)
        {
            try
            {
                using (var testFont = new System.Drawing.Font(fontName, 8))
                {
                    return 0 == string.Compare(fontName, testFont.Name, StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch(Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the file into the system Fonts folder, overwriting any copy, and registers it
        /// under the HKLM Fonts key, e.g. "Wingdings3 (TrueType)" set to "Wingdings3.ttf". It then
        /// loads the font for the session. Every failure is only logged, so a font problem never
        /// fails the installation.
        /// </summary>
        void InstallFont(string font)
        {
            try
            {
                Log("Install Font 100");
                string fontFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), font);
                File.Copy(_sourceDir + "fonts\\" + font, fontFile, true);
                // The 64-bit view on a 64-bit OS makes a 32-bit process write the native Fonts key
                // rather than its redirected copy.
                var platform = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklmReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, platform))
                using (RegistryKey fonts = hklmReg.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", true))
                {
                    fonts.SetValue(System.IO.Path.GetFileNameWithoutExtension(font) + " (TrueType)", font);
                }
                // The result is the number of fonts added. The Win32 error is read afterwards and,
                // when non-zero, logged as its system message.
                int res = AddFontResource(fontFile);
                Log("Install Font 200");
                int lastError = Marshal.GetLastWin32Error();
                if (lastError != 0)
                {
                    System.ComponentModel.Win32Exception win32Exception = new System.ComponentModel.Win32Exception(lastError);
                    Log(win32Exception.Message);
                }
                else
                {
                    Log(res == 0 ? "Font is already installed." : "Font installed successfully.");
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                Log(ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Replaces the init text file with a single line. File.Delete does not throw when the file
        /// is absent, but both calls need the folder that InitLog creates.
        /// </summary>
        void LorvemexInitTxtWrite(string content)
        {
            string initTxt = _pathTemp + "HistaInit.txt";

            File.Delete(initTxt);
            using (StreamWriter sw = new StreamWriter(initTxt))
            {
                sw.WriteLine(content);
            }
        }
        #region "UnistallWindowsInstaller and UninstallLorvemexPackages"

        /// <summary>
        /// Definire la sequeza degli eventi per questo metodo:
        /// Uninstall()
        /// </summary>
        void Uninstall()
        {
            // Runs the steps in this fixed order and ignores their results, so step 150 is posted
            // whatever msiexec returned.
            UpdateUIinThread(132);
            UninstallLorvemexPackage();
            UpdateUIinThread(133);
            UninstallLorvemexSolverX64Packages();
            UpdateUIinThread(150);
        }
        /// <summary>
        /// Removes the main package in two passes: first by the fixed software name when that entry
        /// is found, then by the name and version stored in the registry. Both passes can target
        /// the same product.
        /// </summary>
        void UninstallLorvemexPackage()
        {
            //COMPATIBILITA CON WEB UNINSTALLER
            //1) Web installer ha scritto un entry in RegistryKey identificata con la stringa "LORVEMEX Arches and Vaults": se troviamo la entry la disinstalliamo
            if (Utility.IsLorvemexInstalled(""))
            {
                UninstallLorvemexVersionPackage();
            }
            
            //COMPATIBILITA CON TUTTE LE ALTRE VERSIONI
            //2) Leggiamo la versione installata: se è diversa da 0.0.0 la disinstalliamo
            string[] OlderLorvemexVersion = Utility.ReadInstalledVersionAndName(Utility.SoftwareName);
            // Element 0 is the stored version; "0.0.0" means no older package is recorded, so the
            // second pass is skipped.
            if (OlderLorvemexVersion[0] != "0.0.0")
            {
                UninstallLorvemexVersionPackage(OlderLorvemexVersion);
            }
        }
        /// <summary>
        /// Without an argument, uninstalls by the fixed software name; otherwise element 1 of the
        /// array is the display name to look up. Posts step 131 first.
        /// </summary>
        bool UninstallLorvemexVersionPackage(string[] VersionToUninstall = null)
        {
            UpdateUIinThread(131);
            if (VersionToUninstall == null)
                return UninstallProgram(Utility.SoftwareName);
            else
                return UninstallProgram(VersionToUninstall[1]);
        }
        bool UninstallLorvemexSolverX64Packages()
        {
            UpdateUIinThread(130);
            return UninstallProgram(Utility.SoftwareSolverX64Name);
        }
        /// <summary>
        /// Looks up the MSI uninstall arguments by display name and runs msiexec with them. It
        /// returns false only when msiexec cannot start. A non-zero exit code or a missing registry
        /// entry is logged, and the method still returns true.
        /// </summary>
        bool UninstallProgram(string msiName)
        {
            Log("UninstallProgram: " + msiName);
            string command = GetUninstallString(msiName);
            Log("GetUninstallString: " + command);
            if (!String.IsNullOrEmpty(command))
            {
                Log("Start uninstalling");
                int exitCode = 0;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = "msiexec.exe";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    Log(command);
                    process.StartInfo.Arguments = command;
                    try
                    {
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        Log("Error 100 in UninstallProgram: " + ex.Message, true);
                        _error = ErrorEnum.NotUninstalledPackage;
                        return false;
                    }
                    process.WaitForExit();
                    exitCode = process.ExitCode;

                }
                if (exitCode != 0)
                {
                    Log("Error 101 in UninstallProgram: exitCode = " + exitCode.ToString());
                }

            }
            else
            {
                Log("Error 102 in UninstallProgram: content is empty");
            }
            return true;
        }
        #region "RW RegistryKeys"

        /// <summary>
        /// msiName is DisplayName of application
        /// </summary>
        /// <param name="msiName"></param>
        /// <returns></returns>
        string GetUninstallString(string msiName)
        {
            // Scans products installed for the LocalSystem account (S-1-5-18) under the Windows
            // Installer UserData key, matching DisplayName in InstallProperties without case. An
            // UninstallString such as "MsiExec.exe /I{product code}" becomes "/X{product code}
            // /quiet /qb". With no match, or on any exception, an empty string is returned.
            Log("Entered GetUninstallString(msiName) - Parameters: msiName = " + msiName);
            string result = string.Empty;
            try
            {
                string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
                var platform = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklmReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, platform))
                {
                    RegistryKey key = hklmReg.OpenSubKey(registry_key);
                    // The first matching product wins, so a second product with the same display
                    // name is not removed by this call.
                    foreach (string skName in key.GetSubKeyNames())// list all NameOfKeys
                    {
                        RegistryKey sk = key.OpenSubKey(skName + "\\InstallProperties");
                        if (sk != null && string.Equals(Convert.ToString(sk.GetValue("DisplayName")), msiName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            result = Convert.ToString(sk.GetValue("UninstallString"));
                            // /I is swapped for /X so that msiexec removes the product. The
                            // program name is dropped because UninstallProgram already starts
                            // msiexec.exe itself.
                            result = result.Replace("/I", "/X");
                            result = result.Replace("MsiExec.exe", "").Trim();
                            result += " /quiet /qb";
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Error 100 in GetUninstallString: " + ex.Message, true);
            }

            return result;
        }
        /// <summary>
        /// Creates or opens SOFTWARE\&lt;folder&gt;\&lt;node&gt; in the native registry view. It
        /// stores the package version, the program's base folder and a UTC timestamp, all as
        /// strings.
        /// </summary>
        void WriteLorvemexRegistryKey()
        {
            var platform = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey hklmReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, platform))
            {
                using (RegistryKey software = hklmReg.OpenSubKey("SOFTWARE", true))
                {
                    using (RegistryKey lorvemexSoftwareKey = software.CreateSubKey(Utility.RegistryKeyLorvemexFolder, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        using (RegistryKey lorvemexKey = lorvemexSoftwareKey.CreateSubKey(Utility.RegistryKeyLorvemexNode, RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            lorvemexKey.SetValue("Version", _currentPackageVersion);
                            lorvemexKey.SetValue("TempDir", AppDomain.CurrentDomain.BaseDirectory);
                            lorvemexKey.SetValue("Date", DateTime.UtcNow.ToString());
                            lorvemexKey.Close();
                        }
                        lorvemexSoftwareKey.Close();
                    }
                    software.Close();
                }
            }
        }
        /// <summary>
        /// Posts step 110, then removes the node subtree under SOFTWARE. Passing false means a
        /// missing subtree is not an error, so the method reports true whenever no exception
        /// escapes.
        /// </summary>
        bool DeleteRegistryKey()
        {
            UpdateUIinThread(110);//step==110
            Log("DeleteRegistryKey: start");

            var platform = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey hklmReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, platform))
            {
                using (RegistryKey software = hklmReg.CreateSubKey("SOFTWARE", RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (software != null)
                    {
                        software.DeleteSubKeyTree("LorvemexSoftware\\Lorvemex", false);
                    }
                    software.Close();
                }
            }

            Log("DeleteRegistryKey: end");
            return true;
        }
        #endregion



        #endregion


        #region "START BUTTONS EVENTS"
        /// <summary>
        /// Starts the installed executable without waiting for it when the file exists, and closes
        /// the installer in every case.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            //avvia LorveMex se presente
            //chiudi l'installazione
            if (File.Exists(pathEXE))
            {
                RunExe(pathEXE, false);
            }
            Close();

        }

        /// <summary>
        /// Starts a file by its path, without arguments, and when WaitForExit is set waits and
        /// checks the exit code. It returns true only for exit code 0, or for 3010 when
        /// DetectExceptionrestart is set; the calls here leave that flag false. Each failure sets
        /// _lastError and logs it, as an error box when ShowExceptionCritical is true.
        /// </summary>
        bool RunExe(string _path, bool WaitForExit = true, bool ShowExceptionCritical = true, bool DetectExceptionrestart = false)
        {
            int exitCode = 0;
            if (File.Exists(_path))
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = _path;
                    try
                    {
                        process.Start();
                    }
                    catch (System.Exception ex)
                    {
                        _lastError = ex.Message;
                        Log("Error 1101 in RunExe: " + ex.Message, ShowExceptionCritical);
                        return false;
                    }
                    // Without waiting, exitCode stays 0, so a process that starts counts as
                    // success.
                    if (WaitForExit)
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
                //3010: success, reboot required
                if (DetectExceptionrestart && exitCode == 3010)
                {
                    exitCode = 0;
                }
                if (exitCode != 0)
                {
                    _lastError = "Error 1102 in RunExe: exitCode = " + exitCode.ToString();
                    Log(_lastError, ShowExceptionCritical);
                    return false;
                }
                return true;
            }
            else
            {
                _lastError = "Error 1103 in RunExe: Unable to find file in " + _path;
                Log(_lastError, ShowExceptionCritical);
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Accepts only a folder with no files directly inside it; subfolders are not checked. A
        /// valid choice updates both InstallDir and the text box.
        /// </summary>
        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {

                dialog.Description = "Select a folder to install LORVEMEX Arches and Vaults";
                dialog.ShowNewFolderButton = true;
                dialog.SelectedPath = txtInstallDir.Text;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    if (Directory.GetFiles(dialog.SelectedPath).Length > 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Folder is not empty. Please select an other one.");
                        return;
                    }
                    InstallDir = dialog.SelectedPath;
                    txtInstallDir.Text = InstallDir;
                }
            }
        }

        /// <summary>
        /// Keeps InstallDir equal to the text box, including when code sets Text, so the path the
        /// user typed is the one InstallLorvemexPackages receives.
        /// </summary>
        private void txtInstallDir_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            InstallDir = txtInstallDir.Text;
        }
    }
}
