namespace LoadModuleDependency
{
    /// <summary>
    /// Lies only beside LoadModule, not in the test's own folder.
    /// </summary>
    public static class Greeting
    {
        public static string Text => "resolved";
    }
}
