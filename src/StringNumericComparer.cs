/*
 * Natural-order comparer for sorting labels that contain numbers.
 */
using System;
using System.Collections.Generic;

namespace PRITAVIO
{
    /// <summary>
    /// Orders strings so that runs of digits compare as numbers, "class 2" before "class 10";
    /// other characters compare one by one, ignoring case.
    /// </summary>
    public class StringNumericComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (IsDigit(x[i]) && IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && IsDigit(x[i])) i++;
                    while (j < y.Length && IsDigit(y[j])) j++;
                    // Leading zeros are dropped. The longer digit run is then the larger number,
                    // and runs of equal length compare character by character. For example, "a10"
                    // sorts after "a9" because its run has 2 digits against 1, and "07" ties with
                    // "7".
                    string a = x.Substring(si, i - si).TrimStart('0');
                    string b = y.Substring(sj, j - sj).TrimStart('0');
                    int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                }
                else
                {
                    int c = string.Compare(x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            // When one string runs out, the one with characters left sorts later, so "ab" comes
            // before "abc". Null arguments throw.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
