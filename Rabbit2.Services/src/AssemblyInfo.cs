[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Rabbit2.Tests")]
