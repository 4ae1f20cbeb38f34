/*
 * Reads and writes per-user registry values: a timestamp stored as a tick count under the current
 * user's Winlogon key, plus a detail-log flag and an install language under the application's own
 * key. Each method catches exceptions and returns a fallback (DateTime.MaxValue, false or an empty
 * string) instead of throwing. SetLogonTime writes the value that GetLogonTime reads back.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;


namespace IxveTor
{
    class RegistryHelper
    {
        /// <summary>
        /// 获取PrireVel程序安装时间注册表中的键值
        /// </summary>
        /// <returns>返回PrireVel程序安装时间注册表中的程序安装时间;获取失败则返回DateTime.MaxValue</returns>
        public static DateTime GetLogonTime()
        {
            try
            {
                // If the key is missing, OpenSubKey returns null, and the next line then throws;
                // the catch turns that into DateTime.MaxValue.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
                object regValue = regKey.GetValue("FirstUseSR");
                if (regValue == null)
                {
                    return DateTime.MaxValue;
                }
                // The value holds DateTime ticks written by SetLogonTime; a value that is not
                // numeric or is out of DateTime's range throws and also yields MaxValue.
                return new DateTime(Convert.ToInt64(regValue));
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex, "Exception");
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// 设置PrireVel程序安装时间注册表中的键值
        /// </summary>
        public static bool SetLogonTime(DateTime time)
        {
            try
            {
                // The key must be opened writable for SetValue to succeed; a missing key makes the
                // result false.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
                regKey.SetValue("FirstUseSR", time.Ticks);
                return true;
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex, "Exception");
                return false;
            }
        }

        /// <summary>
        /// 是否启用详细Log模式
        /// </summary>
        public static bool IsDetailLogMode()
        {
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\PrireVel Screen Recorder", false))
                {
                    object regValue = regKey.GetValue("DetailLog");
                    // Convert.ToInt32(null) gives 0, so an absent value means false; only exactly
                    // 1 enables the mode.
                    return (Convert.ToInt32(regValue) == 1);
                }
            }
            catch
            {
                return false;
            }
        }

        public static String GetInstallLanguage()
        {
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\PrireVel Screen Recorder", false))
                {
                    // The null-conditional operator makes a missing key and a missing value both
                    // fall back to "en-US", while any exception returns an empty string.
                    object regValue = regKey?.GetValue("InstallLanguage");
                    if (regValue == null)
                    {
                        return "en-US";
                    }
                    // Turns an underscore-separated culture name such as "zh_CN" into "zh-CN".
                    return regValue.ToString().Replace('_', '-');
                }
            }
            catch
            {
                return string.Empty;
            }
        }

    }
}
