using System;
using System.IO;
using System.IO.Compression;

namespace V15_1Exporter
{
    /// <summary>
    /// Packs the project file and a fixed set of folders beside it into one zip archive.
    /// </summary>
    public class ZAP15_1Builder
    {
        /// <summary>
        /// The path where the root project is.
        /// </summary>
        public String ProjectPath { get; private set; }

        /// <summary>
        /// The base locaiton where the project file is.
        /// </summary>
        public String ProjectBaseDir { get { return Path.GetDirectoryName(ProjectPath); } }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="ProjectPath">The storage location of the project.</param>
        public ZAP15_1Builder(String ProjectPath)
        {
            // Accepts only an existing file whose name ends in ".ap15_1", compared
            // case-insensitively.
            if (!File.Exists(ProjectPath) || !ProjectPath.ToLower().EndsWith(".ap15_1"))
                throw new InvalidOperationException("Invalid path: " + ProjectPath);

            this.ProjectPath = ProjectPath;
        }

        private void RecursivelyAppendToZipFile(ZipArchive ZipFile, String DirLocation)
        {
            if (!Directory.Exists(DirLocation))
                return;

            foreach (String file in Directory.GetFiles(DirLocation))
            {
                // Entry names are relative to the project folder. For example, "<base>\IM\a.db" is
                // stored as "IM\a.db".
                ZipFile.CreateEntryFromFile(file, file.Replace(ProjectBaseDir + Path.DirectorySeparatorChar, ""));
            }

            foreach (String dir in Directory.GetDirectories(DirLocation))
                RecursivelyAppendToZipFile(ZipFile, dir);
        }

        /// <summary>
        /// Builds the ZAP15_1 file and list the result at the provided output location.
        /// </summary>
        /// <param name="location">The output location for the ZAP15_1 file, it can be the 
        /// final file location or a directory location where the file will be created.</param>
        /// <returns>The final location of the output file.</returns>
        public String Build(String location)
        {
            // When a directory is given, the archive is named after the project file inside it.
            if (Directory.Exists(location))
                location = location + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(ProjectPath) + ".zap15_1";

            if (File.Exists(location))
                File.Delete(location);

            using (FileStream output = new FileStream(location, FileMode.Create))
            {
                // leaveOpen is true, so disposing the archive writes the zip directory without
                // closing the stream. The outer using then closes the stream.
                using (ZipArchive file = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    file.CreateEntryFromFile(ProjectPath, Path.GetFileName(ProjectPath));

                    // Only these folders are included. Any that do not exist are skipped by
                    // RecursivelyAppendToZipFile.
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "AdditionalFiles");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "IM");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "System");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "Logs");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "TMP");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "UserFiles");
                    RecursivelyAppendToZipFile(file, ProjectBaseDir + Path.DirectorySeparatorChar + "XRef");
                }
            }

            return location;
        }
    }
}
