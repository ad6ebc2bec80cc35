using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2.0.5205.58")]
