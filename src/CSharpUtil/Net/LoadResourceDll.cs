/*
 * Lets an assembly carry its dependencies as embedded .dll resources. Calling RegistDLL loads
 * every embedded DLL of the calling assembly from bytes into Dlls and hooks AssemblyResolve, which
 * then answers the runtime's failed lookups from that table by full assembly name. RegistDLL has
 * to run before the runtime first needs one of those DLLs. All state is static and shared by every
 * assembly that registers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CSharpUtil.Net
{
    public static class LoadResourceDll
    {
        /// <summary>
        /// Maps a full assembly name to its loaded assembly, kept for every later request, since
        /// the runtime does not cache assemblies loaded from bytes.
        /// </summary>
        static Dictionary<string, Assembly> Dlls = new Dictionary<string, Assembly>();
        /// <summary>
        /// Holds the full names of assemblies that have already called RegistDLL, with every value
        /// null; only the keys are used, to skip repeat registration.
        /// </summary>
        static Dictionary<string, object> Assemblies = new Dictionary<string, object>();

        static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly;
            // Normalises the requested name through AssemblyName so it matches the FullName keys
            // stored by RegistDLL.
            string key = new AssemblyName(args.Name).FullName;
            if (Dlls.TryGetValue(key, out assembly) && assembly != null)
            {
                return assembly;
            }
            else
                // A name not embedded is left to the runtime and the other resolvers.
                return null;
        }

        public static void RegistDLL()
        {
            // Frame 1 is the method that called RegistDLL, so the resources scanned are those of
            // the calling assembly, not this one.
            Assembly nowAssembly = new StackTrace(0).GetFrame(1).GetMethod().Module.Assembly;
            if (Assemblies.ContainsKey(nowAssembly.FullName))
            {
                return;
            }
            Assemblies.Add(nowAssembly.FullName, null);
            // The handler is added once for each distinct calling assembly, and each copy reads
            // the same Dlls table.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolve);

            foreach (string resourceName in nowAssembly.GetManifestResourceNames())
            {
                if (resourceName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        byte[] data;
                        using (Stream stream = nowAssembly.GetManifestResourceStream(resourceName))
                        {
                            data = new byte[stream.Length];
                            stream.Read(data, 0, (int)stream.Length);
                        }
                        // Each DLL is loaded at registration. A resource that fails to read or
                        // load is skipped silently, and when two resources share a full name the
                        // first one loaded is kept.
                        Assembly assembly = Assembly.Load(data);
                        if (Dlls.ContainsKey(assembly.FullName))
                        {
                            continue;
                        }
                        Dlls[assembly.FullName] = assembly;
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
