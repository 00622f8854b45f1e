/*
 * Scans a directory's files for an assembly whose full display name equals the requested one and
 * loads the first match. Unreadable files and files that are not assemblies count as no match.
 */
using System.IO;
using System.Reflection;

namespace RUIANSearchAddin.Helpers
{
    static class AssemblyResolver
    {
        public static Assembly FindAssembliesInDirectory(string assemblyName, string directory)
        {
            foreach (string file in Directory.GetFiles(directory))
                if (TryLoadAssemblyFromFile(file, assemblyName, out Assembly assm)) return assm;

            return null;
        }

        public static bool TryLoadAssemblyFromFile(string file, string assemblyName, out Assembly assm)
        {
            try
            {
                file = new FileInfo(file).FullName;
                // The full name is compared exactly, so a differing version, culture or public key
                // token means no match.
                if (AssemblyName.GetAssemblyName(file).FullName == assemblyName)
                {
                    assm = Assembly.LoadFile(file);
                    return true;
                }
            }
            catch
            {
            }
            assm = null;
            return false;
        }
    }
}
