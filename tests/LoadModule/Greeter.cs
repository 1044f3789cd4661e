namespace LoadModule
{
    /// <summary>
    /// A small module for the loader tests; Greet needs LoadModuleDependency.
    /// </summary>
    public static class Greeter
    {
        public static string Greet() => LoadModuleDependency.Greeting.Text;
    }
}
