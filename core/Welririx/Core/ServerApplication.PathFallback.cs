namespace Welririx.Core
{
    // Stand-in for the application folder until ServerApplication.cs provides Path.
    public static partial class ServerApplication
    {
        public static string Path { get; set; } = System.AppDomain.CurrentDomain.BaseDirectory;
    }
}
