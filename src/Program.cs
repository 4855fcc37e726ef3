/*
 * Starts the exporter. It hooks assembly resolution so that Openness assemblies load from paths
 * recorded in the registry, turns off crash reports, and then hands the arguments and a new
 * Exporter to the shared entry point.
 */
using System;

using System.IO;
using Microsoft.Win32;
using Siemens.Engineering;
using GenericUnits.CodeExporters;
using GenericUnits;

namespace V15_1Exporter
{
    class Program
    {
        static void Main(string[] args)
        {
            // Registered before any exporter work starts, so that later loads of Openness
            // assemblies can be resolved.
            AppDomain.CurrentDomain.AssemblyResolve += OpennessV15Resolver;
            GenericDefaultEntryPoint.NoCrashReportOnFailure();
            DefaultEntryPoint.Main(args, new Exporter());
        }

        /// <summary>
        /// Uses the text before the first comma of the requested name as a registry value name, and
        /// loads the assembly from the path stored there. It returns null when there is no comma,
        /// key, value or file, which lets normal resolution failure proceed.
        /// </summary>
        static System.Reflection.Assembly
        OpennessV15Resolver(object sender, ResolveEventArgs args)
        {
            var commaPosition = args.Name.IndexOf(',');

            if (commaPosition == -1)
                return null;

            var shortName = args.Name.Substring(0, commaPosition);

            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Siemens\Automation\Openness\15.1\PublicAPI\14.0.1.0");
            var assemblyLocation = registryKey != null ? registryKey.GetValue(shortName) : null;

            if (assemblyLocation != null)
            {
                var assemblyPath = Path.GetFullPath(assemblyLocation.ToString());

                if (File.Exists(assemblyPath))
                {
                    return System.Reflection.Assembly.LoadFrom(assemblyPath);
                }
            }

            return null;
        }
    }
}
