// The library's tests reach its internal classes (the root parsers and analysers).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
