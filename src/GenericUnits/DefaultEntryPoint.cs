using System;
using GenericUnits.Utils;

namespace GenericUnits.CodeExporters
{
    public static class DefaultEntryPoint
    {
        /// <summary>
        /// Exports the project named by the arguments, &lt;project file&gt; &lt;output folder&gt;, and sets the exit code.
        /// </summary>
        public static void Main(String[] args, GenericExporter exporter)
        {
            // Any count but exactly two prints the usage and exits with 1; the exporter is never
            // called.
            if (args.Length != 2)
            {
                OutputFormatter.OutputFatalError("Usage: " + AppDomain.CurrentDomain.FriendlyName + " <project file> <output folder>");
                Environment.ExitCode = 1;
                return;
            }

            try
            {
                Environment.ExitCode = exporter.Export(args[0], args[1]) ? 0 : 1;
            }
            catch (Exception e)
            {
                // An exception out of the export ends the run with exit code 1 instead of an
                // unhandled crash.
                GenericDefaultEntryPoint.ReportFailure(e);
                Environment.ExitCode = 1;
            }
        }
    }
}
