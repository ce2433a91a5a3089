using System.Runtime.CompilerServices;

// 035's process simulation saves its instances through the scheduler's savers.
[assembly: InternalsVisibleTo("WcfDataService")]
