using System.Globalization;
using Microsoft.Win32;

namespace SimplesNet
{
    /// <summary>
    /// Values kept in the current user's registry, one key per section under HKCU\Software.
    /// </summary>
    public static class RegHelpers
    {
        private static string SectionKey(string section)
        {
            return @"Software\" + section;
        }

        /// <summary>
        /// Reads a number; leaves value as it is when the section or the name is absent or holds no number.
        /// </summary>
        public static void ReadRegistryDouble(string section, string name, ref double value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SectionKey(section)))
            {
                double read;
                if (double.TryParse(key?.GetValue(name) as string, NumberStyles.Float, CultureInfo.InvariantCulture, out read))
                {
                    value = read;
                }
            }
        }

        public static void SaveRegistryString(string section, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SectionKey(section)))
            {
                key.SetValue(name, value);
            }
        }
    }
}
