/*
 * Main takes the target file path, key and log path from its arguments, requires an administrator,
 * then has Save write the key as XML. Once the log is open, every exit goes through DoExit, and an
 * exception from Save ends with code 1.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Principal;

namespace RegisterProduct
{
	public class Program
	{
		private static StreamWriter log;
		/// <summary>
		/// Closing the log first flushes buffered log text before the process ends.
		/// </summary>
		private static void DoExit(int exitCode)
		{
			log.Close();
			Environment.Exit(exitCode);
		}
		private static void Main(string[] args)
		{
			// With fewer than three arguments the process exits before the log exists, so nothing
			// is logged.
			if (args.Length < 3)
				Environment.Exit(1);
			
			string filename = args[0];
			string key = args[1];
			
			log = new StreamWriter(args[2]);
			
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			if (principal == null)
				log.WriteLine("Warning: Could not check permissions. Registration may fail.");
			else if (!principal.IsInRole(WindowsBuiltInRole.Administrator)) {
				log.WriteLine ("Registration requires administrator privileges");
				DoExit (1);
			} 
			
			log.WriteLine("RegisterProduct started with filename {0}", filename);
			try {
				Save(filename, key);
				log.WriteLine("RegisterProduct completed successfully");
			} catch(Exception e) {
				log.WriteLine("Error registering product. Exception:\n" + e.ToString());
				DoExit(1);
			}
			
			DoExit(0);
		}
		
		private static void Save(string filename, string key)
		{
			string dirname = Path.GetDirectoryName(filename);
			
			// A bare file name gives an empty directory part, which logs "Directory exists".
			if (!string.IsNullOrEmpty(dirname) && !Directory.Exists(dirname)) {
				log.WriteLine("Creating directory {0}", dirname);
				Directory.CreateDirectory(dirname);
			} else {
				log.WriteLine("Directory exists");
			}
			
			log.WriteLine("Opening xml file");
			// The output is <Registration><ProductKey>key</ProductKey></Registration>, with markup
			// characters in the key escaped.
			XmlTextWriter writer = new XmlTextWriter(filename, Encoding.ASCII);
			writer.WriteStartElement("Registration");
			writer.WriteStartElement("ProductKey");
			writer.WriteString(key);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Close();	
		}
  }
}
