/*
 * Loads an assembly from a path and hooks the Resolving event of the load context that holds it,
 * so that dependencies the runtime cannot find are looked up in the assembly's dependency
 * manifest. A matching runtime library is turned into a compilation library. Its paths are then
 * probed in the assembly's directory, through reference-assembly lookup and in the package cache,
 * and the first path found is loaded. Dispose unhooks the handler.
 */
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.DependencyModel.Resolution;

namespace SyroNo
{
    /// <summary>A convenience class for properly resolving assembly dependencies.</summary>
    public sealed class AssemblyResolver : IDisposable
    {
        private readonly ICompilationAssemblyResolver m_AssemblyResolver;
        private readonly DependencyContext m_DependencyContext;
        private readonly AssemblyLoadContext m_LoadContext;

        /// <summary>The <see cref="Assembly"/> for the supplied path.</summary>
        public Assembly Assembly { get; }

        /// <summary>Constructs a <see cref="AssemblyResolver"/>.</summary>
        public AssemblyResolver(string path)
        {
            Assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
            m_DependencyContext = DependencyContext.Load(Assembly);

            // The resolvers are tried in the order listed here.
            m_AssemblyResolver = new CompositeCompilationAssemblyResolver(new ICompilationAssemblyResolver[]
            {
                new AppBaseCompilationAssemblyResolver(Path.GetDirectoryName(path)),
                new ReferenceAssemblyPathResolver(Path.GetDirectoryName(path), Array.Empty<string>()),
                new PackageCompilationAssemblyResolver()
            });

            // The assembly was loaded into the default context, so the handler fires for any
            // failed load there, not only this assembly's dependencies.
            m_LoadContext = AssemblyLoadContext.GetLoadContext(Assembly);
            m_LoadContext.Resolving += OnResolving;
        }

        /// <summary>Stops resolving dependencies through the load context of the assembly.</summary>
        public void Dispose()
        {
            // Until this runs, the handler stays attached to the load context.
            m_LoadContext.Resolving -= OnResolving;
        }

        private Assembly OnResolving(AssemblyLoadContext context, AssemblyName name)
        {
            // Only the simple name is compared, ignoring case, so the requested version plays no
            // part. With no dependency context, nothing matches.
            RuntimeLibrary? runtime = m_DependencyContext?.RuntimeLibraries
                .FirstOrDefault(runtime => string.Equals(runtime.Name, name.Name, StringComparison.OrdinalIgnoreCase));

            if (runtime != null)
            {
                // The asset paths of every runtime group are flattened into one list for the
                // resolvers to probe.
                var library = new CompilationLibrary
                (
                    runtime.Type,
                    runtime.Name,
                    runtime.Version,
                    runtime.Hash,
                    runtime.RuntimeAssemblyGroups.SelectMany(g => g.AssetPaths),
                    runtime.Dependencies,
                    runtime.Serviceable
                );

                var assemblies = new List<string>();
                m_AssemblyResolver.TryResolveAssemblyPaths(library, assemblies);

                if (assemblies.Count > 0)
                {
                    // Any further resolved paths are ignored.
                    return m_LoadContext.LoadFromAssemblyPath(assemblies[0]);
                }
            }

            // Null lets the runtime try other handlers or fail the load.
            return null;
        }
    }
}
