/*
 * Makes assemblies embedded as .dll resources loadable. RegistDLL loads every such resource of its
 * calling assembly into Dlls and hooks AppDomain.AssemblyResolve, and AssemblyResolve then answers
 * requests by exact full name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.IO;

namespace FlushingConfigs
{
    public static class LoadResourceDll
    {
        private static Dictionary<string, Assembly> Dlls = new Dictionary<string, Assembly>();
        /// <summary>
        /// Used as a set of caller assemblies already registered, so each one is scanned and hooked
        /// once.
        /// </summary>
        private static Dictionary<string, object> Assemblies = new Dictionary<string, object>();

        static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Normalizing through AssemblyName gives the same full-name form used as the Dlls key,
            // so version, culture and public key token must all match.
            var assemblyName = new AssemblyName(args.Name).FullName;
            // Each embedded assembly is handed out on every request, since the runtime does not
            // cache assemblies loaded from bytes. Other names are left to the other resolvers.
            if (Dlls.TryGetValue(assemblyName, out var assembly) && assembly != null)
            {
                return assembly;
            }

            return null;
        }

        public static void RegistDLL()
        {
            // Frame 1 is the method that called RegistDLL, so the resources come from the caller's
            // assembly, not this one.
            Assembly assembly = new StackTrace(0).GetFrame(1).GetMethod().Module.Assembly;
            if (Assemblies.ContainsKey(assembly.FullName))
                return;
            Assemblies.Add(assembly.FullName, null);
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;
            try
            {
                assembly.GetManifestResourceNames()
                    .Where(s => s.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)).ToList()
                    .ForEach(r =>
                    {
                        // A resource that fails to load is skipped; the others still load.
                        try
                        {
                            using (BinaryReader br = new BinaryReader(assembly.GetManifestResourceStream(r)))
                            {
                                var ass = Assembly.Load(br.ReadBytes((Int32)br.BaseStream.Length));
                                // When two resources load assemblies with the same full name, the
                                // first one kept answers every request.
                                if (!Dlls.ContainsKey(ass.FullName))
                                    Dlls[ass.FullName] = ass;
                            }
                        }
                        catch
                        {
                        }
                    });
            }
            catch
            {

            }
        }
    }
}
