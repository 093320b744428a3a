/*
 * Stores and reads named string and integer values under one fixed key in HKEY_LOCAL_MACHINE. Each
 * method opens the key, does one read or write and closes it. Failures never throw: setters report
 * false and getters return the caller's default.
 */
namespace belriNix
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using Microsoft.Win32;

    // Reads and writes settings in the registry
    internal class Settings
    {
        static string subKey = @"SOFTWARE\fentaTec Medical\fentaTec\XMPP";


        public static bool SetString(string name, string value)
        {
            try
            {

                RegistryKey lm = Registry.LocalMachine;
                // OpenSubKey returns null when the key does not exist, and opening HKLM for
                // writing can be denied. Both cases end in the catch with a false result, since
                // the key is never created here.
                lm = lm.OpenSubKey(subKey, true);
                lm.SetValue(name, value);
                lm.Close();
                return true;
            }
            catch (Exception) { return false; }
        }

        public static string GetString(string name, string defaultValue)
        {
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                lm = lm.OpenSubKey(subKey);
                // A missing key, or a value stored with another type that fails the cast, yields
                // defaultValue.
                string value = (string)lm.GetValue(name, defaultValue);
                lm.Close();
                return value;
            }
            catch (Exception) { return defaultValue; }
        }

        public static bool SetDWORD(string name, int value)
        {
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                lm = lm.OpenSubKey(subKey, true);
                // Passing an int makes the registry store the value as a DWORD.
                lm.SetValue(name, value);
                lm.Close();
                return true;
            }
            catch (Exception) { return false; }
        }

        public static int GetDWORD(string name, int defaultValue)
        {
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                lm = lm.OpenSubKey(subKey);
                // A missing key, or a stored value that is not an int such as a string, makes the
                // call or cast throw and returns defaultValue.
                int value = (int)lm.GetValue(name, defaultValue);
                lm.Close();
                return value;
            }
            catch (Exception) { return defaultValue; }
        }
    }    
}
