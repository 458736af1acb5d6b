/*
 * Adds a Contains overload that takes a StringComparison; a null source yields false.
 */
using System;

namespace WelroLia
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
