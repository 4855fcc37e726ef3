using System;
using GenericUnits.Utils;

namespace GenericUnits
{
    public enum CPUType
    {
        ZAP15_1
    }

    /// <summary>
    /// Members are written by name into index.xml's Type and Language attributes. Renaming one
    /// changes the output.
    /// </summary>
    public enum UnitType
    {
        Unknown,
        OB,
        FB,
        FC,
        DataBlock,
        Hardware,
        RawData,
        TypeDefinition
    }

    public enum UnitLanguage
    {
        Unknown,
        CFC,
        DB,
        SCL,
        HiGraph,
        STL,
        FBD,
        LAD,
        PLCopen,
        ASUB,
        SFC,
        Include,
        Neutral,
        RawData,
        TypeDefinition
    }

    public static class GenericDefaultEntryPoint
    {
        /// <summary>
        /// This is static and on by default: every failing run writes the full exception text to
        /// standard error until it is turned off.
        /// </summary>
        private static bool CrashReport = true;

        /// <summary>
        /// Turns off the crash report: a failing run reports its exception without the stack trace.
        /// </summary>
        public static void NoCrashReportOnFailure()
        {
            CrashReport = false;
        }

        /// <summary>
        /// Reports the exception that made a run fail, with its stack trace while the crash report is on.
        /// </summary>
        internal static void ReportFailure(Exception e)
        {
            OutputFormatter.OutputException(e);

            if (CrashReport)
                Console.Error.WriteLine(e.ToString());
        }
    }
}
