using System.Runtime.CompilerServices;

// The tests reach the program's internal classes.
[assembly: InternalsVisibleTo("BeldeLor.Tests")]
