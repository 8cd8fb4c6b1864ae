using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Trowl")]
[assembly: AssemblyDescription("Twitter notifications through Growl")]
[assembly: AssemblyProduct("Trowl")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Trowl.Tests")]
