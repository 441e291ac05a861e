/*
 * Orders directory paths newest first by creation time: it compares y against x, so an older x
 * gets a positive result and sorts after y.
 */
using System.Collections.Generic;
using System.IO;

namespace Pridabex.LIMS
{
    public class Comparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            DirectoryInfo dix = new DirectoryInfo(x);
            DirectoryInfo diy = new DirectoryInfo(y);
            return diy.CreationTime.CompareTo(dix.CreationTime);
        }
    }

}
