/*
 * Reads and writes config.ini beside the executable, through ini-parser. Each call reads the file
 * anew, so a value written by SetString is what the next Get returns.
 */
using System;
using System.Globalization;
using System.IO;
using IniParser;

namespace EvlaNia.Data
{
    public static class Config
    {
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
        private static readonly FileIniDataParser Parser = new FileIniDataParser();

        public static string GetString(string section, string key)
        {
            return Parser.ReadFile(FilePath)[section][key];
        }

        public static ushort GetUshort(string section, string key)
        {
            return ushort.Parse(GetString(section, key), CultureInfo.InvariantCulture);
        }

        public static double GetDouble(string section, string key)
        {
            return double.Parse(GetString(section, key), CultureInfo.InvariantCulture);
        }

        public static void SetString(string section, string key, string value)
        {
            var data = Parser.ReadFile(FilePath);
            data[section][key] = value;
            Parser.WriteFile(FilePath, data);
        }
    }
}
