/*
 * Reads section names and key names from an INI file through the Win32 GetPrivateProfileString
 * call, using the path given at construction. Both lookups pass null names, so Windows returns a
 * list of names rather than a single value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TallaTec.Imports
{
    class IniFile
    {

        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "GetPrivateProfileStringW")]
        static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        [DllImport("KERNEL32.DLL", SetLastError = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "WritePrivateProfileStringW")]
        static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        public IniFile(string path)
        {
            _path = path;
        }

        public List<string> GetCategories()
        {
            var returnString = new string(' ', 65536);
            GetPrivateProfileString(null, null, null, returnString, 65536, _path);

            // The buffer comes back as names each ended by a null character, a second null after
            // the last name, then the untouched padding. Example: 'a', null, 'b', null, null, then
            // spaces splits into a, b, an empty piece and the padding. Removing the last two
            // pieces leaves a and b, and fewer than two pieces would make RemoveRange throw.
            var categories = new List<string>(returnString.Split('\0'));
            categories.RemoveRange(categories.Count - 2, 2);

            return categories;
        }

        public List<string> GetKeys(string category)
        {
            var returnString = new string(' ', 32768);
            // A null key asks for every key in the given section, and the result is cut the same
            // way as the section list.
            GetPrivateProfileString(category, null, null, returnString, 32768, _path);

            List<string> result = new List<string>(returnString.Split('\0'));
            result.RemoveRange(result.Count - 2, 2);

            return result;
        }

        string GetIniFileString(string category, string key, string defaultValue)
        {
            var stringBuilder = new string(' ', 1024);

            GetPrivateProfileString(category, key, defaultValue, stringBuilder, 1024, _path);
            return stringBuilder.Split('\0')[0];
        }


        public string _path;
    }
}
