using System.Reflection;
using System.Runtime.CompilerServices;

// The program's version: the update check, the About dialog and the rate prompt read it.
[assembly: AssemblyVersion("1.0.0.0")]

// The tests read and write the program's settings (Properties.Settings is internal).
[assembly: InternalsVisibleTo("TallaTec.Tests")]
