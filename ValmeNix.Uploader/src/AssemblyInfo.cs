using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ValmeNix.Uploader")]
[assembly: AssemblyDescription("ValmeNix Uploader")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Dalmemex Discovery")]
[assembly: AssemblyProduct("ValmeNix")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: AssemblyVersion("2026.5.1807.0")]
