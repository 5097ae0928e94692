/*
 * Keeps an integer language setting as a string value in a per-user registry key. GetLanguage and
 * SetLanguage each first call InitLanguageKey, which creates the key with a default of "0" when it
 * is absent, then open the key for writing to read or write that value.
 */
using Microsoft.Win32;

namespace Braratec.Core.Helpers
{
    public class AutoStart
    {
        /// <summary>
        /// Returns false only when a registry call throws; an existing key is left as is, so a
        /// stored value is never reset to the default.
        /// </summary>
        private static bool InitLanguageKey()
        {
            try
            {
                using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Evdevex\language", true))
                {
                    if (key == null)
                    {
                        // CreateSubKey opens each level that already exists, so only the missing
                        // parts of the path are created.
                        RegistryKey all = Registry.CurrentUser.CreateSubKey("Software");
                        RegistryKey? evdevex = all.CreateSubKey("Evdevex");
                        RegistryKey lang = evdevex.CreateSubKey("language");
                        lang.SetValue("language", "0");
                        all.Dispose();
                        evdevex.Dispose();
                        lang.Dispose();
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static int GetLanguage()
        {
            if (InitLanguageKey())
            {
                string key = @"Software\Evdevex\language";
                string valueName = "language";
                using (RegistryKey? regKey = Registry.CurrentUser.OpenSubKey(key, true))
                {
                    if (regKey != null)
                    {
                        // A value that is missing, is not a string or is not an integer, such as
                        // "abc", falls through to -1, as does a failed key setup.
                        if (regKey.GetValue(valueName) is string value && int.TryParse(value, out int v))
                        {
                            return v;
                        }
                    }
                }
            }
            return -1;
        }

        public static bool SetLanguage(int v)
        {
            if (InitLanguageKey())
            {
                string key = @"Software\Evdevex\language";
                string valueName = "language";
                using (RegistryKey? regKey = Registry.CurrentUser.OpenSubKey(key, true))
                {
                    if (regKey != null)
                    {
                        // Written as text, so 3 becomes "3" and GetLanguage's string check and
                        // parse read it back.
                        regKey.SetValue(valueName, $"{v}");
                    }
                }
                return true;
            }
            return false;
        }
    }
}
