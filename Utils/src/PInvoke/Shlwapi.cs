/*
 * Exposes StrCmpLogicalW through P/Invoke; it compares UTF-16 strings and treats runs of digits as
 * numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils.PInvoke
{
    public class Shlwapi
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(String psz1, String psz2);
    }
}
