using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.DependencyModel.Resolution;
using System.Reflection;
using System.Runtime.Loader;

namespace SyroNo
{
    public sealed class CustomLoadContext : AssemblyLoadContext
    {
        /// <summary>
        /// Kept for the context to resolve the module's dependencies.
        /// </summary>
        private readonly string _modulePath;

        /// <summary>
        /// Passing isCollectible false means assemblies loaded here stay in memory until the
        /// process exits.
        /// </summary>
        public CustomLoadContext(string modulePath) : base(isCollectible: false)
        {
            _modulePath = modulePath;
        }

        /// <summary>
        /// The module's .deps.json and folder tell where its dependencies lie; null leaves the
        /// rest, such as the framework, to the default context.
        /// </summary>
        protected override Assembly? Load(AssemblyName assemblyName)
        {
            string? path = new AssemblyDependencyResolver(_modulePath).ResolveAssemblyToPath(assemblyName);
            return path != null ? LoadFromAssemblyPath(path) : null;
        }
    }
}
