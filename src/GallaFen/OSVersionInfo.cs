using System;

namespace GallaFen
{
    /// <summary>
    /// Informazioni sulla versione e sull'architettura del sistema operativo
    /// </summary>
    public static class OSVersionInfo
    {
        public enum SoftwareArchitecture
        {
            Bit32,
            Bit64
        }

        public static SoftwareArchitecture OSBits
        {
            get
            {
                return Environment.Is64BitOperatingSystem ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32;
            }
        }

        /// <summary>
        /// Windows XP: Windows NT 5.1
        /// </summary>
        public static bool IsWinXP()
        {
            return IsWindowsNT(5, 1);
        }

        /// <summary>
        /// Windows Vista: Windows NT 6.0
        /// </summary>
        public static bool IsWinVista()
        {
            return IsWindowsNT(6, 0);
        }

        /// <summary>
        /// Processo a 32 bit su un sistema operativo a 64 bit (WOW64)
        /// </summary>
        public static bool Is32BitProcessOn64BitProcessor()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        private static bool IsWindowsNT(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && os.Version.Minor == minor;
        }
    }
}
