using System;
using System.IO;

namespace ICanAnimate2.Model
{
    // tries to parse system paths like $(MyDocuments)\Blah, substituting in real absolute paths for them 
    public static class DocumentPathParser
    {
        public static string GetAbsolutePath(string path)
        {
            path = path.Replace("$(MyDocuments)", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            path = path.Replace("$(UserName)", Environment.UserName);
            path = Path.GetFullPath(path);
            return path;
        }
    }
}
