/*
 * Runs the exporter as a separate process under mono against the sample project and checks the
 * index.xml it writes and the files the index names. DemoExport is an xUnit class fixture, so one
 * export is made before ExportTests' tests run, and every test then reads the same Output folder,
 * Index and Messages. Unit and FileOf turn index entries into checks on files: Unit finds an entry
 * by device and name, and FileOf rebuilds its path from the Name attributes of its ancestors.
 * ErrorPaths does not use the shared export; it runs its own exports into a fresh temporary
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace V15_1Exporter.Tests
{
    /// <summary>
    /// One export of the sample project, shared by the tests that only read its output.
    /// </summary>
    public class DemoExport
    {
        /// <summary>
        /// Resolved next to the test assembly, so the sample project must be copied to the build
        /// output; ErrorPaths also reads it to derive its broken copies.
        /// </summary>
        public static readonly String Demo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Demo", "Demo.ap15_1");

        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists by the time Run
        /// writes into it.
        /// </summary>
        public readonly String Output = NewFolder();
        public readonly int ExitCode;
        public readonly String Messages;
        public readonly XElement Index;

        public DemoExport()
        {
            ExitCode = Run(out Messages, Demo, Output);
            // If the export writes no index.xml, this throws, the fixture fails, and every test in
            // ExportTests fails with it.
            Index = XElement.Load(Path.Combine(Output, "index.xml"));
        }

        public static String NewFolder()
        {
            // GetRandomFileName gives a fresh name for each call, so runs never share a folder;
            // nothing here deletes the folders afterwards.
            String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs V15_1Exporter.exe under mono, as a user does.
        /// </summary>
        /// <returns>Its exit code; messages gets what it wrote to standard output and error.</returns>
        public static int Run(out String messages, params String[] args)
        {
            String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "V15_1Exporter.exe");
            // Each argument, the exe path included, is wrapped in double quotes, so a path
            // containing spaces reaches the exporter as one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", String.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")));

            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;

            using (Process process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither redirected pipe can fill up and stall the child process.
                Task<String> errors = process.StandardError.ReadToEndAsync();

                // Messages holds all of standard output followed by all of standard error, not the
                // two interleaved in the order they were written.
                messages = process.StandardOutput.ReadToEnd() + errors.Result;
                // Both streams are at end here; waiting for exit makes ExitCode readable.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The unit of that name in the device of that name.
        /// </summary>
        public XElement Unit(String device, String name)
        {
            // Single throws when no entry, or more than one, matches, so a missing or duplicated
            // device or unit fails the calling test.
            return Index.Elements("Device").Single(d => (String)d.Attribute("Name") == device)
                        .Descendants("Unit").Single(u => (String)u.Attribute("Name") == name);
        }

        /// <summary>
        /// The full path of a file that the index names beside the entry.
        /// </summary>
        public String FileOf(XElement entry, String file)
        {
            // Ancestors starts at the nearest parent; Reverse puts the root first and Skip(1)
            // drops it, so for a unit under Device PLC_1 and Folder "Program blocks" the path is
            // Output/PLC_1/Program blocks/file.
            String[] folders = entry.Ancestors().Reverse().Skip(1).Select(e => (String)e.Attribute("Name")).ToArray();

            return Path.Combine(Output, Path.Combine(folders), file);
        }
    }

    public class ExportTests : IClassFixture<DemoExport>
    {
        private readonly DemoExport Export;

        public ExportTests(DemoExport export)
        {
            Export = export;
        }

        [Fact]
        public void ExportsEveryPlcWithItsFoldersAndFiles()
        {
            Assert.Equal(0, Export.ExitCode);
            // Device names are sorted before comparing, so the check does not depend on the order
            // of devices in the index.
            Assert.Equal(new[] { "PLC_1", "PLC_2" }, Export.Index.Elements("Device").Select(d => (String)d.Attribute("Name")).OrderBy(n => n));

            XElement plc = Export.Index.Elements("Device").Single(d => (String)d.Attribute("Name") == "PLC_1");

            Assert.Equal("ZAP15_1", (String)plc.Attribute("CPUType"));
            // Folder names are compared in order, so the exporter must list them in exactly this
            // sequence.
            Assert.Equal(new[] { "Program blocks", "PLC tags", "PLC data types", "Siemens ZAP15 Export" },
                         plc.Elements("Folder").Select(f => (String)f.Attribute("Name")));

            foreach (XElement unit in Export.Index.Descendants("Unit"))
            {
                // Every unit must name an XMLFile that exists; an SCLFile is optional but must
                // exist where it is named.
                Assert.True(File.Exists(Export.FileOf(unit, (String)unit.Attribute("XMLFile"))), unit.ToString());

                if (unit.Attribute("SCLFile") != null)
                    Assert.True(File.Exists(Export.FileOf(unit, (String)unit.Attribute("SCLFile"))), unit.ToString());
            }
        }

        [Fact]
        public void BlocksGetTheirTypeLanguageAndSource()
        {
            // Each row gives a unit name, its expected Type and its expected Language in the
            // index.
            String[,] blocks =
            {
                { "Main", "OB", "LAD" },
                { "Scale", "FC", "CFC" },
                { "Settings", "DataBlock", "DB" },
                { "Motor_DB", "DataBlock", "DB" },
                { "Motor", "FB", "SCL" },
                { "Sequence", "FB", "SFC" },
            };

            for (int i = 0; i < blocks.GetLength(0); i++)
            {
                XElement unit = Export.Unit("PLC_1", blocks[i, 0]);

                Assert.Equal(blocks[i, 1], (String)unit.Attribute("Type"));
                Assert.Equal(blocks[i, 2], (String)unit.Attribute("Language"));
            }

            XElement motor = Export.Unit("PLC_1", "Motor");

            Assert.Equal("false", (String)motor.Attribute("Protected"));
            // The SCL file of an unprotected block is expected to start with its FUNCTION_BLOCK
            // header.
            Assert.StartsWith("FUNCTION_BLOCK \"Motor\"", File.ReadAllText(Export.FileOf(motor, (String)motor.Attribute("SCLFile"))));

            XElement vendor = Export.Unit("PLC_1", "Vendor");

            Assert.Equal("true", (String)vendor.Attribute("Protected"));
            // A know-how protected block is expected to get no SCL file at all.
            Assert.Null(vendor.Attribute("SCLFile"));
        }

        [Fact]
        public void TagTablesAndTypesAreExportedWithTheirContent()
        {
            XElement outputs = Export.Unit("PLC_1", "Outputs");
            XElement motorData = Export.Unit("PLC_1", "MotorData");

            Assert.Equal("RawData", (String)outputs.Attribute("Type"));
            Assert.Equal("RawData", (String)outputs.Attribute("Language"));
            Assert.Contains("Motor_On", File.ReadAllText(Export.FileOf(outputs, (String)outputs.Attribute("XMLFile"))));
            Assert.Equal("TypeDefinition", (String)motorData.Attribute("Type"));
            Assert.Equal("TypeDefinition", (String)motorData.Attribute("Language"));
            Assert.Equal("false", (String)motorData.Attribute("Protected"));
            Assert.Contains("Speed", File.ReadAllText(Export.FileOf(motorData, (String)motorData.Attribute("XMLFile"))));
            // A protected type is expected to be reported through the same Protected attribute as
            // a block.
            Assert.Equal("true", (String)Export.Unit("PLC_1", "LibraryData").Attribute("Protected"));
        }

        [Fact]
        public void FirstPlcHoldsTheProjectArchive()
        {
            // Only the first device in index order is expected to hold the archive folder.
            XElement device = Export.Index.Elements("Device").First();
            XElement archive = device.Elements("Folder").Single(f => (String)f.Attribute("Name") == "Siemens ZAP15 Export").Element("Unit");

            Assert.Equal("Hardware", (String)archive.Attribute("Type"));
            Assert.Equal("Demo.zap15_1", (String)archive.Attribute("XMLFile"));

            using (ZipArchive zip = ZipFile.OpenRead(Export.FileOf(archive, "Demo.zap15_1")))
            {
                // Entry names are sorted before comparing, so the order in which the archive
                // stores them does not matter.
                Assert.Equal(new[] { "Demo.ap15_1", "System/ProjectSettings.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }

            // Any exception reported during the shared export fails this test, even one that did
            // not change the exit code.
            Assert.DoesNotContain("Exception:", Export.Messages);
        }

        [Fact]
        public void ErrorPaths()
        {
            String folder = DemoExport.NewFolder();
            String messages;
            String older = Path.Combine(folder, "Older.ap15_1");
            String renamed = Path.Combine(folder, "Demo.xml");

            // Changing only the Version attribute to 14.1 makes the project one that must be
            // refused, with exit code 1 and a fatal error.
            File.WriteAllText(older, File.ReadAllText(DemoExport.Demo).Replace("Version=\"15.1\"", "Version=\"14.1\""));
            Assert.Equal(1, DemoExport.Run(out messages, older, Path.Combine(folder, "older")));
            Assert.Contains("Fatal error: Your project is not saved", messages);

            File.Copy(DemoExport.Demo, renamed);
            // A project file with the wrong extension still exits with 0, yet an exception is
            // reported and the index has no Hardware unit.
            Assert.Equal(0, DemoExport.Run(out messages, renamed, Path.Combine(folder, "renamed")));
            Assert.Contains("Exception: Invalid path: " + renamed, messages);
            Assert.DoesNotContain("Hardware", File.ReadAllText(Path.Combine(folder, "renamed", "index.xml")));

            // A single argument is rejected, because the entry point accepts exactly two.
            Assert.Equal(1, DemoExport.Run(out messages, DemoExport.Demo));
            Assert.Contains("Fatal error: Usage:", messages);

            String again = Path.Combine(folder, "again");

            Assert.Equal(0, DemoExport.Run(out messages, DemoExport.Demo, again));
            // The second export into a folder that already holds the first one's files must still
            // succeed.
            Assert.Equal(0, DemoExport.Run(out messages, DemoExport.Demo, again));
            // After exporting twice into the same folder, the first unit's file is expected as
            // Main_1.xml, not Main.xml.
            Assert.Equal("Main_1.xml", (String)XElement.Load(Path.Combine(again, "index.xml")).Descendants("Unit").First().Attribute("XMLFile"));
        }
    }
}
