using System.Runtime.CompilerServices;

// The plug-in's sculpt scene (Clayoo) and the tests drive the internal sculpt tools.
[assembly: InternalsVisibleTo("Clayoo")]
[assembly: InternalsVisibleTo("Clayoo.Tests")]
