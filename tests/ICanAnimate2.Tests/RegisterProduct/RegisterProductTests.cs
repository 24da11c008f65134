using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace ICanAnimate2.Tests.RegisterProduct
{
    public class RegisterProductTests
    {
        static int Run(params string[] args)
        {
            string exe = typeof(global::RegisterProduct.Program).Assembly.Location;
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void WritesKeyIntoNewFolderAndLogs()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(root, "sub", "reg.xml");
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            try
            {
                Assert.Equal(0, Run(file, "AB<&>CD", log));
                string text = File.ReadAllText(file);
                Assert.Contains("AB&lt;&amp;&gt;CD", text);
                var doc = new XmlDocument();
                doc.LoadXml(text);
                Assert.Equal("AB<&>CD", doc.SelectSingleNode("/Registration/ProductKey").InnerText);
                Assert.EndsWith("RegisterProduct completed successfully", File.ReadAllText(log).TrimEnd());
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
                File.Delete(log);
            }
        }

        [Fact]
        public void TooFewArgumentsExitsWithOneAndWritesNothing()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            Assert.Equal(1, Run(file, "KEY"));
            Assert.False(File.Exists(file));
        }
    }
}
