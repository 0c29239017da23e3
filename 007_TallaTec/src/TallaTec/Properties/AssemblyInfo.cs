using System.Runtime.CompilerServices;

// The tests read and write the program's settings (Properties.Settings is internal).
[assembly: InternalsVisibleTo("TallaTec.Tests")]
