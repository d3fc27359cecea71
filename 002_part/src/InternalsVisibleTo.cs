[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
