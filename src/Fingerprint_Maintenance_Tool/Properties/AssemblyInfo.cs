using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Fingerprint_Maintenance_Tool.Tests")]
