using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using GenericUnits.Utils;

namespace GenericUnits.CodeExporters
{
    /// <summary>
    /// Drives the export of a project: its devices, their folders and units, and index.xml, which lists them.
    /// </summary>
    public abstract class GenericExporter
    {
        /// <summary>
        /// The folder GetUniqFilePath resolves names against. It holds only while ExportFolder's
        /// unit loop runs: exporting a sub-folder leaves it pointing at the last descendant folder.
        /// </summary>
        private String CurrentFolder;

        /// <summary>
        /// The full path of the project being exported.
        /// </summary>
        protected String ProjectSourcePath { get; private set; }

        /// <summary>
        /// Null means Openness was not found; Export then fails before opening the project or
        /// creating the output folder.
        /// </summary>
        protected abstract String GetOpennessSetupFolderImplementation();

        /// <summary>
        /// Null makes Export return false with no index.xml and no close call.
        /// </summary>
        protected abstract Object OpenProjectImplementation(String ProjectPath);

        protected abstract Boolean CloseProjectImplementation(Object projectInstance);

        protected abstract String GetProjectNameImplementation(Object projectInstance);

        protected abstract String[] ListDevicesImplementation(Object projectInstance);

        protected abstract Object GetDeviceImplementation(String name, int position, Object projectInstance);

        protected abstract String GetDeviceNameImplementation(Object deviceInstance);

        protected abstract String GetDeviceSubtypeImplementation(Object deviceInstance);

        protected abstract CPUType GetDeviceCPUTypeImplementation(Object deviceInstance);

        protected abstract Dictionary<String, Object> EnumerateFoldersImplementation(Object unknowKindParentFolder);

        protected abstract Dictionary<String, Object> EnumerateExportablePOUImplementation(Object unknowKindParentFolder);

        protected abstract bool ExportPOUImplementation(Object POUEntity,
                                                        Object POUParent,
                                                        String targetFolder,
                                                        out String POUName,
                                                        out UnitType POUType,
                                                        out UnitLanguage POULangage,
                                                        out bool POUProtected,
                                                        out String POUXMLFile,
                                                        out String POUSCLFile);

        /// <summary>
        /// The full path of the file name in the folder being exported, made unique with _1, _2, ... before the extension.
        /// </summary>
        protected String GetUniqFilePath(String fileName)
        {
            String path = Path.Combine(CurrentFolder, fileName);

            // Example: with Main.xml and Main_1.xml present, Main.xml gives Main_2.xml. The number
            // goes before the last extension only.
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(CurrentFolder, Path.GetFileNameWithoutExtension(fileName) + "_" + i + Path.GetExtension(fileName));

            return path;
        }

        /// <summary>
        /// Exports the project into the output folder and writes its index.xml there.
        /// </summary>
        /// <returns>Whether the export succeeded.</returns>
        public bool Export(String projectPath, String outputFolder)
        {
            String setupFolder = GetOpennessSetupFolderImplementation();

            if (setupFolder == null)
            {
                OutputFormatter.OutputFatalError("TIA Portal Openness is not installed");
                return false;
            }

            OutputFormatter.OutputInformation("TIA Portal Openness found in " + setupFolder);

            ProjectSourcePath = Path.GetFullPath(projectPath);
            // The folder is created before the project opens, so it exists even when opening
            // fails.
            Directory.CreateDirectory(outputFolder);

            Object project = OpenProjectImplementation(ProjectSourcePath);

            if (project == null)
                return false;

            // The finally closes the project on every way out: success, a failed device, or an
            // exception. Close's result is ignored.
            try
            {
                XElement index = new XElement("Project",
                                              new XAttribute("Name", GetProjectNameImplementation(project)),
                                              new XAttribute("Source", ProjectSourcePath));
                String[] devices = ListDevicesImplementation(project);

                for (int i = 0; i < devices.Length; i++)
                {
                    // A device is fetched by both its listed name and its index in that list.
                    Object device = GetDeviceImplementation(devices[i], i, project);
                    String name = GetDeviceNameImplementation(device);
                    String subtype = GetDeviceSubtypeImplementation(device);
                    XElement entry = new XElement("Device",
                                                  new XAttribute("Name", name),
                                                  subtype == null ? null : new XAttribute("Subtype", subtype),
                                                  new XAttribute("CPUType", GetDeviceCPUTypeImplementation(device)));

                    // One failing device stops the whole export with no index.xml. Files already
                    // written stay on disk.
                    if (!ExportFolder(device, Path.Combine(outputFolder, name), entry))
                        return false;

                    index.Add(entry);
                }

                // index.xml is written only once every device has exported.
                index.Save(Path.Combine(outputFolder, "index.xml"));
                return true;
            }
            finally
            {
                CloseProjectImplementation(project);
            }
        }

        /// <summary>
        /// Exports the units of the folder into diskFolder, then each of its sub-folders, adding them to its index entry.
        /// </summary>
        /// <returns>false when an enumeration returned null.</returns>
        private bool ExportFolder(Object folder, String diskFolder, XElement entry)
        {
            Directory.CreateDirectory(diskFolder);

            Dictionary<String, Object> units = EnumerateExportablePOUImplementation(folder);

            if (units == null)
                return false;

            // This is set only after the enumeration succeeds and before any
            // ExportPOUImplementation call that may use GetUniqFilePath.
            CurrentFolder = diskFolder;

            foreach (KeyValuePair<String, Object> unit in units)
            {
                String name, xmlFile, sclFile;
                UnitType type;
                UnitLanguage language;
                bool isProtected;

                // A unit that returns false or throws is reported and skipped, and the export goes
                // on. A run can therefore exit with 0 while units are missing.
                try
                {
                    if (ExportPOUImplementation(unit.Value, folder, diskFolder, out name, out type, out language, out isProtected, out xmlFile, out sclFile))
                    {
                        entry.Add(new XElement("Unit",
                                               new XAttribute("Name", name),
                                               new XAttribute("Type", type),
                                               new XAttribute("Language", language),
                                               new XAttribute("Protected", isProtected),
                                               new XAttribute("XMLFile", xmlFile),
                                               sclFile == null ? null : new XAttribute("SCLFile", sclFile)));
                        continue;
                    }
                }
                catch (Exception e)
                {
                    OutputFormatter.OutputException(e);
                }

                OutputFormatter.OutputInformation(unit.Key + " was not exported");
            }

            // Sub-folders come after units, so an entry lists its Unit elements before its Folder
            // elements.
            Dictionary<String, Object> folders = EnumerateFoldersImplementation(folder);

            if (folders == null)
                return false;

            foreach (KeyValuePair<String, Object> child in folders)
            {
                XElement childEntry = new XElement("Folder", new XAttribute("Name", child.Key));

                // The folder's key is used unchanged as the disk folder name and as the index's
                // Folder name. The index path and the disk path must agree.
                if (!ExportFolder(child.Value, Path.Combine(diskFolder, child.Key), childEntry))
                    return false;

                entry.Add(childEntry);
            }

            return true;
        }
    }
}
