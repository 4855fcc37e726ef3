using System;

namespace GenericUnits.Utils
{
    /// <summary>
    /// Writes the program's messages: information to standard output, errors to standard error.
    /// </summary>
    public static class OutputFormatter
    {
        public static void OutputInformation(String text)
        {
            // The tests match these prefixes, such as "Fatal error:" and "Exception:".
            Console.WriteLine("Information: " + text);
        }

        public static void OutputFatalError(String text)
        {
            Console.Error.WriteLine("Fatal error: " + text);
        }

        public static void OutputException(Exception e)
        {
            // This writes the message only. ReportFailure adds the stack trace.
            Console.Error.WriteLine("Exception: " + e.Message);
        }
    }
}
