using System;
using System.IO;

namespace ICanAnimate2
{
    public static class PathHelper
    {
        /// <summary>
        /// The path of a file beside the running program. The base directory of the application
        /// domain is used, since the entry assembly is null under some hosts.
        /// </summary>
        public static string ExeRelative(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }
}
