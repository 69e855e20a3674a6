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
        /// Maps a full assembly name to its loaded assembly. The entry is set to null once the
        /// assembly has been handed out.
        /// </summary>
        static Dictionary<string, Assembly> Dlls = new Dictionary<string, Assembly>();
        /// <summary>
        /// Used as a set of caller assemblies that are already registered.
        /// </summary>
        static Dictionary<string, object> Assemblies = new Dictionary<string, object>();

        static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly;
            string key = new AssemblyName(args.Name).FullName;
            if (Dlls.TryGetValue(key, out assembly) && assembly != null)
            {
                // Each embedded assembly is returned only once. A later request for the same name,
                // or for any name not embedded, throws DllNotFoundException instead of returning
                // null.
                Dlls[key] = null;
                return assembly;
            }
            else
                throw new DllNotFoundException(key);
        }

        public static void RegistDLL()
        {
            // Frame 1 is the method that called RegistDLL, so that caller's assembly is the one
            // scanned.
            Assembly nowAssembly = new StackTrace(0).GetFrame(1).GetMethod().Module.Assembly;
            // Repeat calls from the same assembly do nothing. Each new calling assembly adds one
            // more handler.
            if (Assemblies.ContainsKey(nowAssembly.FullName))
            {
                return;
            }
            Assemblies.Add(nowAssembly.FullName, null);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolve);

            foreach (string resourceName in nowAssembly.GetManifestResourceNames())
            {
                if (resourceName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        Stream stream = nowAssembly.GetManifestResourceStream(resourceName);
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, (int)stream.Length);
                        // Resources that fail to load are skipped silently. When two share a full
                        // name, the first one loaded wins.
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
