/*
 * Static helpers for an installer. They detect installed products and prerequisites through the
 * Windows registry, the Windows Installer API and file versions. They also read MSI package
 * properties, compare the installed package version with a new one, resolve Program Files and
 * install folders, launch processes, probe internet access through a test page's title and send
 * diagnostic mail. CompareVersion builds on ReadInstalledVersionAndName, which scans the
 * per-machine Windows Installer product data and keeps the highest version. Most failures become
 * sentinel results such as "0.0.0", an empty string, null or false. Several are also reported
 * through the static ErrorEvent, which a caller must subscribe to before calling if it wants to
 * see them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;
using WindowsInstaller;
using System.Security.Principal;
using System.Collections;
using Microsoft.Win32;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using System.Configuration;

namespace GallaFen
{
    /// <summary>
    /// All members are static; the class keeps no instance state, only constants and the static
    /// error event.
    /// </summary>
    public class Utility
    {
        // funzioni esterne di libreria
        [DllImport("msi.dll")]
        internal static extern int MsiQueryProductState(string szProduct);

        /// <summary>
        /// Raw return values of MsiQueryProductState, cast by IsInstalledByProductCode; a value not
        /// named here still casts without error and counts as not installed.
        /// </summary>
        internal enum ProductStateEnum
        {
            INSTALLSTATE_INVALIDARG = -2, // An invalid parameter was passed to the function.
            INSTALLSTATE_UNKNOWN = -1, // The product is neither advertised or installed.
            INSTALLSTATE_ADVERTISED = 1, // The product is advertised but not installed.
            INSTALLSTATE_ABSENT = 2,	// The product is installed for a different user.
            INSTALLSTATE_DEFAULT = 5 // The product is installed for the current user.
        }

        /// <summary>
        /// Caption passed to message dialogs, including the license window's exit confirmation.
        /// </summary>
        internal const string _titleWin = "LORVEMEX Arches and Vaults installer";

        // Nome di LORVEMEX Arches and Vaults
        internal const string SoftwareName = "LORVEMEX Arches and Vaults";
        /// <summary>
        /// Differs from SoftwareName only in letter case; because IsInstalledByName lowercases both
        /// sides, registry lookups treat the two names alike.
        /// </summary>
        internal const string SoftwareNameOld = "LorveMex Arches and Vaults";

        // Questo starter evita di usare file di configurazione per accedere ai dati delle versioni dei software
        internal const string filenameLorvemexInstaller = "LorvemexInstaller.msi";

        // per il solutore Lorvemex
        internal const string SoftwareSolverX64Name = "LORVEMEX Arches and Vaults Solver x64";
        internal const string filenameLorvemexSolverX64Installer = "LorvemexSolverInstaller.msi";

        // per la memorizzazione dei dati di installazione nel computer
        internal const string RegistryKeyLorvemexNode = "Lorvemex";
        /// <summary>
        /// Path relative to the vendor folder: the node name, a backslash, then SolverX64.
        /// </summary>
        internal const string RegistryKeyLorvemexSolverX64Node = RegistryKeyLorvemexNode + "\\" + "SolverX64";
        /// <summary>
        /// Splash image file name, resolved inside the WpfStyle assembly by doGetImage.
        /// </summary>
        private const string filenameImage = "splash-lorvemex-arches-vaults.png";

        // per memorizzare i dati di installazione in versioni successive

        //HKEY_LOCAL_MACHINE\SOFTWARE\LorvemexSoftware\Lorvemex
        internal const string RegistryKeyLorvemexFolder = "LorvemexSoftware";
        internal const string RegistryKeyLorvemex = "SOFTWARE\\" + RegistryKeyLorvemexFolder + "\\" + RegistryKeyLorvemexNode;
        internal const string RegistryKeyLorvemexSolver = RegistryKeyLorvemex + "\\" + "SolverX64";
        // HKEY_LOCAL_MACHINE\SOFTWARE\LorvemexSoftware\Lorvemex\SolverX64 
        public delegate void ErrorEventHandler(string message);
        /// <summary>
        /// Static event, so handlers stay attached for the life of the process unless removed.
        /// </summary>
        public static event ErrorEventHandler ErrorEvent;
        private static void SendError(string message)
        {
            // With no subscriber the message is dropped, so failures in GetProperty,
            // IsInstalledByName, GetInstalledVersion and GetInstallLocation go unseen unless a
            // handler was attached first.
            if (ErrorEvent != null) ErrorEvent(message);
        }
        #region SEND E-MAIL
        /// <summary>
        /// Invio di una e-mail per gli errori
        /// </summary>
        internal static void SendMail(string title, string content, string _currentPackageVersion)
        {
            // Wraps the plain text so both overloads share one message-building and sending path.
            StringBuilder bld = new StringBuilder();
            bld.Append(content);
            SendMail(title, bld, _currentPackageVersion);
        }

        /// <summary>
        /// Invio di una e-mail per gli errori
        /// </summary>
        internal static void SendMail(string title, StringBuilder content, string _currentPackageVersion)
        {
            // Any failure while building or queuing the mail is swallowed, so error reporting
            // never throws into the caller.
            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                client.SendCompleted += new System.Net.Mail.SendCompletedEventHandler(client_SendCompleted);
                client.Port = 25;
                client.Host = "smtp.vendor.example";
                client.EnableSsl = true;
                client.Timeout = 20000;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;
                // Credentials come from the SmtpUser and SmtpPassword application settings; a
                // missing key yields null.
                client.Credentials = new System.Net.NetworkCredential(ConfigurationManager.AppSettings["SmtpUser"], ConfigurationManager.AppSettings["SmtpPassword"]);
                // The body is a fixed preamble with user, machine and runtime details, followed by
                // the caller's content.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("-------------------PREAMBOLO-------------------");
                sb.AppendLine("GallaFen Ver. " + _currentPackageVersion + " Log File.");
                sb.AppendLine("In questo file sono riportate tutte le operazioni più critiche eseguite dall'applicazione");
                sb.AppendLine("------------INFORMAZIONI DI SISTEMA------------");
                sb.AppendLine("Nome Utente:                " + Environment.UserName);
                sb.AppendLine("Machine Name:               " + Environment.MachineName);
                sb.AppendLine("OS Version:                 " + Environment.OSVersion.VersionString);
                sb.AppendLine("Numero di processori:       " + Environment.ProcessorCount.ToString());
                sb.AppendLine("Memoria per file di paging: " + Environment.SystemPageSize.ToString());
                sb.AppendLine("CLR Version:                " + Environment.Version.ToString());
                sb.AppendLine("Working set del processo:   " + Environment.WorkingSet.ToString());
                // Time is taken in UTC and formatted with the current culture.
                sb.AppendLine("Date:                       " + DateTime.UtcNow.ToString());
                sb.AppendLine("-------------------INIT------------------------");
                sb.AppendLine(content.ToString());
                System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage(
                    "postmaster@vendor.example"
                    , "postmaster@vendor.example"
                    , "GallaFenLog " + title,
                    sb.ToString());
                mm.BodyEncoding = System.Text.Encoding.UTF8;
                mm.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure;
                // Queues the send and returns at once; the token true is handed to
                // client_SendCompleted, whose empty body ignores both result and error, so
                // delivery failures are not reported.
                client.SendAsync(mm, true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Attached in SendMail; it does nothing, so the outcome of every send is discarded.
        /// </summary>
        private static void client_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
        }
        /// <summary>
        /// Verifica della Connessione ad internet
        /// </summary>
        internal static bool CheckForInternetConnection_old()
        {
            // Counts the connection as up if the test page opens at all, whatever it contains; any
            // exception means down.
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    using (client.OpenRead("http://www.vendor.example/test.html"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        public static bool CheckForInternetConnection()
        {
            // Needs both an available network interface and a test page, fetched within 2000 ms,
            // whose title is exactly TEST INFO; any other title or an empty result gives false.
            if (NetworkInterface.GetIsNetworkAvailable())
                if (GetWebPageTitle("http://www.vendor.example/test.html", 2000) == "TEST INFO")
                    return true;
            return false;
        }

        public static string GetWebPageTitle(string url, int timeout)
        {
            System.Net.WebResponse response = null;
            // Starts empty, so a failed request returns an empty string.
            string title = string.Empty;

            try
            {
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                // Timeout is in milliseconds and applies to GetResponse.
                request.Timeout = timeout;
                response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                var sr = new StreamReader(stream, Encoding.UTF8);
                // Reads line by line and overwrites title on every line, so if no line holds
                // <title> the method returns the last line read.
                while (!sr.EndOfStream)
                {
                    title = sr.ReadLine();
                    if (title.Contains("<title>"))
                    {
                        // Splitting on both angle brackets puts the title text in slot 2: "
                        // <title>TEST INFO</title>" gives "  ", "title", "TEST INFO", "/title",
                        // "". Only a title that opens and closes on the same line is returned
                        // whole.
                        title = title.Split(new[] { '<', '>' })[2];
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing the response releases the connection even when reading failed.
                if (response != null)
                    response.Close();
            }
            return title;
        }

        public static string GetVersion(string msi)
        {
            // A missing file yields the text "file not found: " followed by the path, not a
            // version.
            if (File.Exists(msi))
                return GetProperty(msi, "ProductVersion");
            return "file not found: " + msi;
        }
        public static string GetProductName(string msi)
        {
            if (File.Exists(msi))
                return GetProperty(msi, "ProductName");
            return "file not found: " + msi;
        }
        private static string GetProperty(string msi, string name)
        {
            // Returned when the query fails, including when no Property row matches and Fetch
            // returns nothing, so record[1] throws.
            string result = "0.0.0";
            try
            {
                // Creates the Windows Installer automation object by its ProgID through COM.
                Installer installer = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
                // Open mode 0 opens the package database read-only.
                Database database = installer.OpenDatabase(msi, 0);
                View view = database.OpenView("SELECT `Value` FROM `Property` WHERE `Property`='" + name + "'");
                view.Execute();
                Record record = view.Fetch();
                // Record fields are 1-based, so index 1 is the selected Value column.
                result = record[1].ToString();
            }
            catch (Exception ex)
            {
                SendError("Error 300 GetVersion(): " + ex.Message);
            }
            return result;
        }

        internal static bool IsInstalledByName(string c_name)
        {
            try
            {
                // The target is lowercased once here and each DisplayName below, giving a
                // case-insensitive but otherwise exact match.
                c_name = c_name.ToLower();
                string name;
                // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads
                // the native keys rather than redirected ones.
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                {
                    string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key = hklm.OpenSubKey(registryKey))
                    {
                        if (key != null)
                            foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                            {
                                name = subkey.GetValue("DisplayName") as string;
                                if (name != null && name.ToLower().Equals(c_name))
                                    return true;
                            }
                    }
                    // Second pass over the 32-bit uninstall list, where 32-bit products register
                    // on 64-bit Windows.
                    registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key = hklm.OpenSubKey(registryKey))
                    {
                        if (key != null)
                            foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                            {
                                name = subkey.GetValue("DisplayName") as string;
                                if (name != null && name.ToLower().Equals(c_name))
                                    return true;
                            }
                    }
                    // Third pass over per-machine Windows Installer products registered under the
                    // LocalSystem SID; there the name sits one level deeper, in InstallProperties.
                    registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
                    using (RegistryKey key = hklm.OpenSubKey(registryKey))
                    {
                        if (key != null)
                            foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                            {
                                RegistryKey installProperties = subkey.OpenSubKey("InstallProperties");
                                if (installProperties != null)
                                {
                                    name = installProperties.GetValue("DisplayName") as string;
                                    if (name != null && name.ToLower().Equals(c_name))
                                        return true;
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry failure ends the whole search, is reported and counts as not
                // installed.
                SendError("Error 400 IsInstalledByName(): " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Tries three names in turn: current name plus version, the bare current name, then the
        /// old name plus version. With the default empty version, the first lookup is the name
        /// followed by a single space.
        /// </summary>
        internal static bool IsLorvemexInstalled(string _currentPackageVersion = "")
        {
            bool installed = IsInstalledByName(SoftwareName + " " + _currentPackageVersion);
            if (!installed && !String.IsNullOrEmpty(SoftwareName))
                installed = Utility.IsInstalledByName(SoftwareName);
            if (!installed && !String.IsNullOrEmpty(SoftwareNameOld))
                installed = Utility.IsInstalledByName(SoftwareNameOld + " " + _currentPackageVersion);
            return installed;
        }
        internal static bool IsLorvemexSolverX64Installed()
        {
            return IsInstalledByName(SoftwareSolverX64Name);
        }

        internal static ImageSource doGetImage()
        {
            return doGetImageSourceFromResource("WpfStyle", @"Images/" + filenameImage);
        }

        private static ImageSource doGetImageSourceFromResource(string psAssemblyName, string psResourceName)
        {
            try
            {
                // A missing assembly or resource throws and is mapped to null, so callers must
                // handle a null image.
                return BitmapFrame.Create(new Uri("pack://application:,,,/" + psAssemblyName + ";component/" + psResourceName, UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Verifica nel registro l'esistenza dell'istanza SQL Server HISTRASQLSERVER
        /// per aver conferma dell'avvenuta installazione
        /// </summary>
        internal static bool IsSqlServerInstalled()
        {
            // Uses the same explicit view as IsInstalledByName, so a 32-bit process sees the
            // native SQL Server keys.
            RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
            {
                string registryKey = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";
                RegistryKey key = hklm.OpenSubKey(registryKey, false);
                if (key != null)
                    foreach (string ss in key.GetValueNames())
                    {
                        // Exact, case-sensitive match of one instance name among the value names;
                        // there is no try/catch here, so registry errors reach the caller.
                        if (ss.Equals("HISTRASQLSERVER"))
                            return true;
                    }
            }
            return false;
        }

        internal static bool IsWindowsInstaller45Installed()
        {
            // On a 64-Bit OS a 32-bit application cannot read the correct files e.g. in c:\windows\system32
            // because the operating system redirects the accesses as follows:
            // For 32-bit applications
            // Physical locations of: C:\Windows\System32  -- C:\Windows\SysWOW64
            // For 64-bit applications
            // Physical locations of: C:\Windows\System32  -- C:\Windows\Sysnative
            string sysFolder = Environment.SystemDirectory;
            // A 64-bit process or a 32-bit OS keeps SystemDirectory, since sysnative exists only
            // for 32-bit processes on 64-bit Windows.
            if (OSVersionInfo.Is32BitProcessOn64BitProcessor())
                sysFolder = Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), "sysnative");

            string dllName = Path.Combine(sysFolder, "msi.dll");
            FileVersionInfo fileVersion;
            try
            {
                // Only a missing file counts as not installed; other exceptions propagate.
                fileVersion = FileVersionInfo.GetVersionInfo(dllName);
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            // Passes when major is above 4, or major is 4 with minor at least 5: 5.0 and 4.5 pass,
            // while 4.0 and 3.1 fail.
            if (fileVersion.FileMajorPart > 4)
                return true;
            else
                return ((fileVersion.FileMajorPart == 4) && (fileVersion.FileMinorPart >= 5));
        }

        internal static bool IsXNAframeworkInstalled()
        {
            // Checked by Windows Installer product code rather than by display name.
            return IsInstalledByProductCode("{2BFC7AA0-544C-4E3A-8796-67F3BE655BE9}");
        }
        internal static bool IsMADE2010Installed()
        {
            string registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Office\14.0\Access Connectivity Engine\InstallRoot";
            // Presence of the InstallRoot key is enough; the 32-bit node path is tried first, then
            // the plain path, both through the process's default registry view.
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey) != null)
                return true;
            registryKey = @"SOFTWARE\Microsoft\Office\14.0\Access Connectivity Engine\InstallRoot";
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey) != null)
                return true;
            return false;
        }
        internal static bool IsVisualCpp14Installed()
        {
            // Only the key's existence under the 32-bit node is checked; no version value is read.
            string registryKey = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey) != null)
                return true;
            return false;
        }
        internal static bool IsInstalledByProductCode(string ProdCode)
        {
            bool installed = false;
            try
            {
                // A failure of the native call itself, such as a missing DLL, falls to the empty
                // catch and leaves the result false.
                ProductStateEnum check = (ProductStateEnum)MsiQueryProductState(ProdCode);
                // Installed for another user and installed for the current user both count;
                // advertised, unknown and invalid argument do not.
                if (check == ProductStateEnum.INSTALLSTATE_ABSENT || check == ProductStateEnum.INSTALLSTATE_DEFAULT)
                    installed = true;
            }
            catch
            {
            }
            return installed;
        }

        /// <summary>
        /// Unlike IsInstalledByName, the match here is case-sensitive, goes through the process's
        /// default registry view and skips the Installer UserData location.
        /// </summary>
        internal static string GetInstalledVersion(string c_name)
        {
            try
            {
                string name;
                // search in: LocalMachine
                string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey);
                if (key != null)
                {
                    foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        name = subkey.GetValue("DisplayName") as string;
                        // Returns the first matching entry's DisplayVersion, which is null if that
                        // value is absent.
                        if (name != null && name.Equals(c_name))
                            return subkey.GetValue("DisplayVersion") as string;
                    }
                    key.Close();
                }
                // search in: LocalMachine_32
                registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                key = Registry.LocalMachine.OpenSubKey(registryKey);
                if (key != null)
                {
                    foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        name = subkey.GetValue("DisplayName") as string;
                        if (name != null && name.Equals(c_name))
                            return subkey.GetValue("DisplayVersion") as string;
                    }
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                SendError("Error 200 GetInstalledVersion(): " + ex.Message);
            }
            // Same not-found sentinel that ReadInstalledVersionAndName uses.
            return "0.0.0";
        }

        /// <summary>
        /// Returns only the version half of the pair, "0.0.0" when no product matched.
        /// </summary>
        internal static string ReadLorvemexPackageInstalledVersion(string name)
        {
            string[] list = ReadInstalledVersionAndName(name);
            return list[0];
        }

        /// <summary>
        /// before means the installed version is newer, equal means the three compared parts match,
        /// after means the new package is newer.
        /// </summary>
        internal enum VersionCompareEnum
        {
            before,
            equal,
            after,
            NotInstalled
        };

        internal static VersionCompareEnum CompareVersion(string NewPackageVersion)
        {
            // after is kept when the new package is higher at the first part that differs.
            VersionCompareEnum result = VersionCompareEnum.after;

            string InstalledPackageVersion = ReadLorvemexPackageInstalledVersion(SoftwareName);
            // NotInstalled is only a starting value: the comparison below still runs on "0.0.0".
            // Against new 1.2.3, 0 < 1 leaves NotInstalled; against new 0.0.0 the result becomes
            // equal.
            if (InstalledPackageVersion == "0.0.0")
                result = VersionCompareEnum.NotInstalled;

            string[] verCurPackage = InstalledPackageVersion.Split(new char[] { '.' });
            string[] verNextPackage = NewPackageVersion.Split(new char[] { '.' });

            // Both sides need at least three numeric dot-separated parts; otherwise the index or
            // Convert.ToInt32 throws, and nothing here catches it.
            int v = Convert.ToInt32(verNextPackage[0]);
            int vc = Convert.ToInt32(verCurPackage[0]);

            // Parts are compared left to right and stop at the first difference. Installed 2.1.5
            // against new 2.3.0 ties on 2, then 1 < 3 gives after; a fourth part is never looked
            // at.
            if (vc > v)
                result = VersionCompareEnum.before;
            else if (vc == v)
            {
                v = Convert.ToInt32(verNextPackage[1]);
                vc = Convert.ToInt32(verCurPackage[1]);
                if (vc > v)
                    result = VersionCompareEnum.before;
                else if (vc == v)
                {
                    v = Convert.ToInt32(verNextPackage[2]);
                    vc = Convert.ToInt32(verCurPackage[2]);
                    if (vc > v)
                        result = VersionCompareEnum.before;
                    else if (vc == v)
                        result = VersionCompareEnum.equal;
                }
            }
            return result;
        }

        /// <summary>
        /// Same search as GetInstalledVersion, but returns InstallLocation, or an empty string when
        /// nothing matches or the lookup fails.
        /// </summary>
        internal static string GetInstallLocation(string c_name)
        {
            try
            {
                string name;
                // search in: LocalMachine
                string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey);
                if (key != null)
                {
                    foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        name = subkey.GetValue("DisplayName") as string;
                        if (name != null && name.Equals(c_name))
                            return subkey.GetValue("InstallLocation") as string;
                    }
                    key.Close();
                }
                // search in: LocalMachine_32
                registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                key = Registry.LocalMachine.OpenSubKey(registryKey);
                if (key != null)
                {
                    foreach (RegistryKey subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        name = subkey.GetValue("DisplayName") as string;
                        if (name != null && name.Equals(c_name))
                            return subkey.GetValue("InstallLocation") as string;
                    }
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                SendError("Error 500 GetInstallLocation(): " + ex.Message);
            }
            return string.Empty;
        }
        internal static string ProgramFilesx86()
        {
            // An 8-byte pointer means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
            // 32-bit process on 64-bit Windows; either way ProgramFiles(x86) exists, otherwise
            // ProgramFiles is the only folder.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        internal static string ProgramFiles()
        {
            // ProgramW6432 holds the native folder on 64-bit Windows for both process kinds; when
            // it is empty, the special folder is used instead.
            string ProgramFiles = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrEmpty(ProgramFiles))
            {
                ProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            return ProgramFiles;
        }
        public static string ReadProgramFilesX64()
        {
            string value = null;
            try
            {
                // The 64-bit view on a 64-bit OS makes a 32-bit process read the native Program
                // Files path, not the redirected one.
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                using (RegistryKey currentVersion = hklm.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion"))
                {
                    // The default passed is null, so a missing value leaves the result null; a
                    // missing CurrentVersion key throws, is swallowed and also returns null.
                    if (currentVersion.GetValue("ProgramFilesDir", value) != null)
                        value = currentVersion.GetValue("ProgramFilesDir", value).ToString();
                }
            }
            catch (Exception)
            {
            }
            return value;
        }
        public static string ReadProgramFilesX86()
        {
            string value = null;
            try
            {
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                using (RegistryKey currentVersion = hklm.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion"))
                {
                    // This value exists only on 64-bit Windows, so on a 32-bit OS the method
                    // returns null.
                    if (currentVersion.GetValue("ProgramFilesDir (x86)", value) != null)
                        value = currentVersion.GetValue("ProgramFilesDir (x86)", value).ToString();
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Legge e restituisce la directory di installazione di Lorvemex
        /// </summary>
        internal static string GetTargetDir(string _productName)
        {
            string TargetDir;
            // On 64-bit Windows the native Program Files comes from the registry; otherwise
            // ProgramFilesx86 supplies the ProgramFiles environment variable.
            if (Environment.Is64BitOperatingSystem)
                TargetDir = ReadProgramFilesX64();
            else
                TargetDir = ProgramFilesx86();
            // Appends a fixed vendor folder and the product name; a null base concatenates as
            // empty, leaving a rooted path that GetFullPath resolves against the current drive.
            TargetDir = TargetDir + @"\Example Vendor\" + _productName;
            TargetDir = Path.GetFullPath(TargetDir);
            return TargetDir;
        }

        /// <summary>
        /// Legge una chiave per verificare la directory in cui è stato installato Lorvemex
        /// </summary>
        internal static string ReadLorvemexDir(string _currentPackageVersion)
        {
            string value = "";
            try
            {
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                using (RegistryKey key = hklm.OpenSubKey(RegistryKeyLorvemex))
                {
                    // InstallDir is read from the vendor key in the native view; a missing key or
                    // value returns an empty string.
                    if (key != null && key.GetValue("InstallDir") != null)
                        value = key.GetValue("InstallDir", value).ToString();
                }
            }
            catch (Exception)
            {
                // solo se il valore del registro non esiste ignora             
            }
            return value;
        }
        /// <summary>
        /// Removes the InstallDir value that ReadLorvemexDir reads. Opening the key writable needs
        /// write rights on HKLM, and a refusal is swallowed. The returned string is always empty.
        /// </summary>
        internal static string DeleteLorvemexDir()
        {
            string value = "";
            try
            {
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                using (RegistryKey key = hklm.OpenSubKey(RegistryKeyLorvemex, true))
                {
                    if (key != null && key.GetValue("InstallDir") != null)
                        key.DeleteValue("InstallDir");
                }
            }
            catch (Exception)
            {
                // solo se il valore del registro non esiste ignora
            }
            return value;
        }
        /// <summary>
        /// Verifica se l'utente corrente appartiene al gruppo Administrator
        /// </summary>
        /// <returns>ritorna true se l'utente è in gruppo administrator</returns>
        internal static bool HasAdministratorPrivileges()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            // Under UAC, a non-elevated token of an administrator reports false, because the
            // Administrators group is filtered out of it.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Data una stringa contenente un path effettua l'avvio del programma
        /// </summary>
        /// <param name="fileName"></param>
        internal static string StartProgram(string fileName, string WorkingDirectory, bool WaitForExit = true, string args = "")
        {
            // Empty on success; error texts accumulate here, so callers test for an empty result.
            string str = "";
            int exitCode = 0;
            try
            {
                // The existence test combines folder and name, while the process starts with the
                // bare name and that working directory. A missing file starts nothing and returns
                // an empty string.
                if (File.Exists(Path.Combine(WorkingDirectory, fileName)))
                {
                    // Prepare the process to run
                    using (Process launchProcess = new Process())
                    {
                        // Enter in the command line arguments
                        launchProcess.StartInfo.FileName = fileName;
                        launchProcess.StartInfo.WorkingDirectory = WorkingDirectory;
                        launchProcess.StartInfo.Arguments = args;
                        launchProcess.Start();
                        // Without waiting, the exit code stays 0, so only launch failures are
                        // reported.
                        if (WaitForExit)
                        {
                            launchProcess.WaitForExit();
                            exitCode = launchProcess.ExitCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception text first, then the file, folder, arguments and the exit code read so
                // far.
                str += ex.ToString() + " Error 200 in StartProgram: "
                    + fileName
                    + ", WorkingDirectory = " + WorkingDirectory
                    + ", Arguments = " + args
                    + ", exitCode = " + exitCode.ToString();
            }
            // A non-zero exit of a waited process adds its own message; exit code 2, for example,
            // yields Error 100 ending with exitCode = 2.
            if (exitCode != 0)
            {
                str += "Error 100 in StartProgram: "
                    + fileName
                    + ", WorkingDirectory = " + WorkingDirectory
                    + ", Arguments = " + args
                    + ", exitCode = " + exitCode.ToString();
            }
            return str;
        }

        /// <summary>
        /// Funzione di interrogazione del registro di Windows sulla versione installata
        /// </summary>
        internal static string[] ReadInstalledVersionAndName(string c_name)
        {
            // Matching is a case-insensitive substring test, so a display name with a version
            // appended also matches.
            c_name = c_name.ToLower();
            string[] list = new string[2];
            list[0] = "0.0.0";
            list[1] = "NoName";
            // Keyed by DisplayVersion, so each version appears once and the first name found for
            // it is kept; keys sort as strings, not numbers.
            SortedList<string, string> versionNames = new SortedList<string, string>();
            try
            {
                string name;
                string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
                RegistryView regview = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regview))
                {
                    RegistryKey key = hklm.OpenSubKey(registryKey);
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        RegistryKey installProperties = key.OpenSubKey(subKeyName + "\\InstallProperties");
                        if (installProperties != null)
                        {
                            name = installProperties.GetValue("DisplayName") as string;
                            // The solver's display name begins with the main name and would pass
                            // the substring test, so it is excluded explicitly.
                            if (name != null && name.ToLower().Contains(c_name) && !name.Equals(SoftwareSolverX64Name, StringComparison.OrdinalIgnoreCase))
                                if (!versionNames.ContainsKey(installProperties.GetValue("DisplayVersion") as string))
                                    versionNames.Add(installProperties.GetValue("DisplayVersion") as string, name);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            if (versionNames.Count > 0)
            {
                // Picks the highest version by weight: major times 10^10, minor times 10^5, build
                // times 1, any further part times 0. For 2.3.14 the weight is 20000000000 + 300000
                // + 14 = 20000300014.
                long highestWeight = 0;
                int highestIndex = -1;
                for (int i = 0; i < versionNames.Count; i++)
                {
                    string[] numbers = versionNames.Keys[i].Split(new char[] { '.' });
                    long weight = 0;
                    for (int ii = 0; ii < numbers.Length; ii++)
                    {
                        int v;
                        // A non-numeric part parses as 0 instead of throwing.
                        Int32.TryParse(numbers[ii], out v);
                        long multiplier = 0;
                        if (ii == 0)
                            multiplier = 10000000000;
                        else if (ii == 1)
                            multiplier = 100000;
                        else if (ii == 2)
                            multiplier = 1;
                        // The long multiplier widens v, so even a large major part does not
                        // overflow.
                        weight = weight + (v * multiplier);
                    }
                    if (highestWeight < weight)
                    {
                        highestIndex = i;
                        highestWeight = weight;
                    }
                }
                // The winner's version and display name fill the two-slot result; with no match,
                // the defaults "0.0.0" and "NoName" remain.
                list[0] = versionNames.Keys[highestIndex];
                list[1] = versionNames.Values[highestIndex];                
                return list;
            }
            return list;
        }
        #endregion
    }
}
