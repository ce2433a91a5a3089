using System.Runtime.CompilerServices;

// The tests export and import tables through the internal TableSerializer.
[assembly: InternalsVisibleTo("Insight.Tests")]
