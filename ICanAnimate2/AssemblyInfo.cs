/*
 * The program's version, which About shows and the update check sends.
 */
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
