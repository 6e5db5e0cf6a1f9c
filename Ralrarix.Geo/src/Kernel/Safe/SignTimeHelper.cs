/*
 * Formats a date as the year followed by two-digit month and day; SignHelper uses it to stamp
 * tokens.
 */
using System;
using System.Windows;

namespace Ralrarix.Kernel.Safe
{
    class SignTimeHelper
    {
        public static string GetDateString(DateTime date)
        {
            return date.Year.ToString() + string.Format("{0:d2}", date.Month) + string.Format("{0:d2}", date.Day);
        }
    }
}
