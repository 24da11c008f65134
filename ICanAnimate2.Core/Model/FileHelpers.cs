/*
 * Picks a lowercase filename that clashes with no file already in the directory, comparing names
 * without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ICanAnimate2.Model
{
    public static class FileHelpers
    {
        public static string MakeUniqueFilename(string directory, string filename)
        {
            filename = filename.ToLowerInvariant();
            List<string> existingFilenames = Directory.GetFiles(directory).Select(file => Path.GetFileName(file).ToLowerInvariant()).ToList();
            string candidate = filename;
            int number = 2;
            // The number is always appended to the original base name, so if photo.png and
            // photo2.png exist the result is photo3.png, not photo22.png.
            while (existingFilenames.Contains(candidate))
            {
                candidate = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(filename), number, Path.GetExtension(filename));
                ++number;
            }

            return candidate;
        }
    }
}
