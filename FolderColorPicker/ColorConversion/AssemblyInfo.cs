using System.Reflection;
using System.Runtime.CompilerServices;
using ColorConversion;

[assembly: AssemblyProduct(AppConstants.ApplicationName)]
[assembly: AssemblyCompany(AppConstants.CompanyName)]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
