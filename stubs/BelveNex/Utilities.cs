// Stand-in for the outside library BelveNex.Utilities.v10 (not available here): the paths, system
// facts, error reporting and string encryption that the operation manager asks of it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace BelveNex.Utilities.v10
{
    public enum OSType
    {
        Other = 0,
        WindowsXP,
        WindowsVista,
        Windows7
    }

    /// <summary>
    /// Paths and facts of this machine.
    /// </summary>
    public static class InfoManager
    {
        /// <summary>
        /// The folder the running program was loaded from.
        /// </summary>
        public static string GetExePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetUsersTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The preferences folder under the user's application data, ending in a directory separator.
        /// </summary>
        public static string GetDefaultAMTADesktopUserPrefsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelveNex", "AMTA") + Path.DirectorySeparatorChar;
        }

        public static string GetDefaultAMTADesktopUserPrefsName()
        {
            return "AMTADesktopUserPrefs.xml";
        }

        public static string GetDefaultAMTADesktopUserPrefsPathAndName()
        {
            return GetDefaultAMTADesktopUserPrefsPath() + GetDefaultAMTADesktopUserPrefsName();
        }

        public static OSType GetOSVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return OSType.Other;
            if (os.Version.Major == 5 && os.Version.Minor == 1)
                return OSType.WindowsXP;
            if (os.Version.Major == 6 && os.Version.Minor == 0)
                return OSType.WindowsVista;
            if (os.Version.Major == 6 && os.Version.Minor == 1)
                return OSType.Windows7;
            return OSType.Other;
        }

        /// <summary>
        /// This machine's own IPv4 address, or the loopback address when it has none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            try
            {
                IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                    return address.ToString();
            }
            catch (SocketException)
            {
            }
            return IPAddress.Loopback.ToString();
        }
    }

    /// <summary>
    /// Reports exceptions on the standard error stream; it never shows a window.
    /// </summary>
    public static class ExceptionManager
    {
        public static void HandleException(string title, Exception exception)
        {
            Console.Error.WriteLine("{0}: {1}", title, exception);
        }

        public static void HandleException(string title, Exception exception, bool notifyUser)
        {
            HandleException(title, exception);
        }

        public static void HandleServerException(string title, Exception exception)
        {
            HandleException(title, exception);
        }
    }

    /// <summary>
    /// TripleDES encryption with a random salt kept in front of the cipher text, as base64.
    /// </summary>
    public static class StringManager
    {
        private const string m_Passphrase = "BelveNex.Stubs.StringManager";

        public static string EncryptTripleDESSalted(string plainText)
        {
            byte[] salt = new byte[8];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (TripleDES des = CreateCipher(salt))
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(salt.Concat(cipher).ToArray());
            }
        }

        public static string DecryptTripleDESSalted(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (TripleDES des = CreateCipher(data.Take(8).ToArray()))
            using (ICryptoTransform decryptor = des.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 8, data.Length - 8));
            }
        }

        private static TripleDES CreateCipher(byte[] salt)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(m_Passphrase, salt, 1000))
            {
                TripleDES des = TripleDES.Create();
                des.Key = derive.GetBytes(24);
                des.IV = derive.GetBytes(8);
                return des;
            }
        }
    }

    public static class PInvokeMethods
    {
        /// <summary>
        /// True when the process runs as root.
        /// </summary>
        public static bool IsUserAnAdmin()
        {
            return Environment.UserName == "root";
        }
    }
}
