/*
 * Adapts the generic exporter to a TIA Portal project through Openness. It runs in a TiaPortal
 * instance with no user interface, lists each PLC software found in the project's devices and
 * device groups, and walks the folders and exportable items of a chosen device. Each block, tag
 * table or type is written to an XML file, and SCL source is also generated for unprotected SCL
 * blocks. Before the project opens, the project directory is packed into an archive in a temporary
 * file, which a synthetic folder later exposes as one exportable unit. Fields carry state between
 * calls: devices must be listed before one is fetched by position, and once Openness reports a
 * non-recoverable error every enumeration and export returns null or false.
 */
using Siemens.Engineering;
using Siemens.Engineering.HW;
using Siemens.Engineering.HW.Features;
using Siemens.Engineering.SW;
using Siemens.Engineering.SW.Blocks;
using Siemens.Engineering.SW.ExternalSources;
using Siemens.Engineering.SW.Tags;
using Siemens.Engineering.SW.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GenericUnits;
using GenericUnits.CodeExporters;
using GenericUnits.Utils;
using Microsoft.Win32;

namespace V15_1Exporter
{
    /// <summary>
    /// Implements the Implementation hooks of GenericExporter for this project format; the base
    /// class decides when each hook is called.
    /// </summary>
    class Exporter : GenericExporter
    {
        /// <summary>
        /// Temporary archive path set in OpenProjectImplementation; it is null when building failed
        /// or after the single export that moves the file, so a later export of the ZAP15 folder
        /// returns false.
        /// </summary>
        private String Zap15Location;
        /// <summary>
        /// Openness session opened with the project and disposed and cleared in
        /// CloseProjectImplementation.
        /// </summary>
        private TiaPortal TiaInstance;
        /// <summary>
        /// Set only by AnalyzeLowLevelException on a NonRecoverableException, and no member clears
        /// it, so it stops every later enumeration and export of this instance.
        /// </summary>
        private bool DontProceed;
        /// <summary>
        /// Filled by ListDevicesImplementation; the index of each entry is the position that
        /// GetDeviceImplementation later receives.
        /// </summary>
        private List<PlcSoftware> RealDevices;

        public Exporter()
        {
            TiaInstance = null;
            DontProceed = false;
            Zap15Location = null;
        }

        /// <summary>
        /// The as-cast yields null for a non-Project argument, so reading Name then throws
        /// NullReferenceException.
        /// </summary>
        protected override string GetProjectNameImplementation(object projectInstance)
        {
            return (projectInstance as Project).Name;
        }

        protected override string
        GetDeviceNameImplementation(object deviceInstance)
        {
            return (deviceInstance as PlcSoftware).Name;
        }

        /// <summary>
        /// No subtype is reported for any device.
        /// </summary>
        protected override string
        GetDeviceSubtypeImplementation(object deviceInstance)
        {
            return null;
        }

        /// <summary>
        /// Every device reports the same CPU type, whatever instance is passed.
        /// </summary>
        protected override CPUType
        GetDeviceCPUTypeImplementation(object deviceInstance)
        {
            return CPUType.ZAP15_1;
        }

        /// <summary>
        /// On a NonRecoverableException it prints a fatal message, naming exceptionCause when one
        /// is given, and sets DontProceed. With reraise true (the default) the exception is then
        /// thrown again to the caller; with false it is only logged and the method returns
        /// normally.
        /// </summary>
        protected void
        AnalyzeLowLevelException(Exception e,
                                 String exceptionCause = null,
                                 bool reraise = true)
        {
            if (e is Siemens.Engineering.NonRecoverableException)
            {
                OutputFormatter.OutputFatalError("Siemens' Openness enters into a non-recoverable state, this prevents the exportation process from ending correctly. You can try removing the last element that was being exported from your project" + (String.IsNullOrEmpty(exceptionCause) ? "" : " (" + exceptionCause + ")") + " and run a new exportation process.");
                DontProceed = true;
            }

            if (reraise)
                throw e;
            else
            {
                OutputFormatter.OutputException(e);
            }
        }

        /// <summary>
        /// Stateless marker: an instance stands for the project archive in the folder tree, and the
        /// enumeration and export methods recognise it by its type alone.
        /// </summary>
        protected class ZAP15Folder
        {
            public ZAP15Folder()
            {

            }
        }

        /// <summary>
        /// Maps one Openness container to its child folders, keyed by name, choosing the first type
        /// test that matches; an unrecognised type gives an empty dictionary. Two children with the
        /// same name make Dictionary.Add throw ArgumentException, which
        /// EnumerateFoldersImplementation rethrows.
        /// </summary>
        protected Dictionary<String, Object>
        UnsafelyEnumerateFoldersImplementation(Object unknowKindParentFolder)
        {
            Dictionary<String, Object> result = new
                                           Dictionary<String, Object>();

            // Devices and device items expose their children through Items, and each child becomes
            // a folder.
            if (unknowKindParentFolder is Device)  // Device Folder
            {
                Device deviceParent = unknowKindParentFolder as Device;

                foreach (DeviceItem item in deviceParent.Items)
                {
                    result.Add(item.Name, item);
                }
            }
            else if (unknowKindParentFolder is PlcSoftware) // PLC Software Folder
            {
                PlcSoftware softParent = unknowKindParentFolder as PlcSoftware;

                // A PLC software shows its block, tag table and type roots, plus a new ZAP15Folder
                // under a fixed key, so the archive appears once per PLC software.
                result.Add(softParent.BlockGroup.Name, softParent.BlockGroup);
                result.Add(softParent.TagTableGroup.Name, softParent.TagTableGroup);
                result.Add(softParent.TypeGroup.Name, softParent.TypeGroup);
                result.Add("Siemens ZAP15 Export", new ZAP15Folder());
            }
            else if (unknowKindParentFolder is DeviceItem) // Device Item Folder
            {
                DeviceItem deviceItem = unknowKindParentFolder as DeviceItem;

                foreach (DeviceItem item in deviceItem.Items)
                {
                    result.Add(item.Name, item);
                }
            }
            else if (unknowKindParentFolder is PlcBlockSystemGroup) // Blocks System Group
            {
                PlcBlockSystemGroup blockGroup = unknowKindParentFolder as PlcBlockSystemGroup;

                foreach (PlcBlockUserGroup child in blockGroup.Groups)
                {
                    result.Add(child.Name, child);
                }
            }
            else if (unknowKindParentFolder is PlcBlockGroup) // Blocks Group
            {
                PlcBlockGroup blockGroup = unknowKindParentFolder as PlcBlockGroup;

                // When the Groups collection is read-only its children are skipped, and the group
                // lists no subfolders.
                if (!blockGroup.Groups.IsReadOnly)
                {
                    foreach (PlcBlockUserGroup child in blockGroup.Groups)
                    {
                        result.Add(child.Name, child);
                    }
                }
            }
            else if (unknowKindParentFolder is PlcSystemBlockGroup) // System Blocks Group
            {
                PlcSystemBlockGroup blockGroup = unknowKindParentFolder as PlcSystemBlockGroup;

                foreach (PlcSystemBlockGroup child in blockGroup.Groups)
                {
                    result.Add(child.Name, child);
                }
            }
            else if (unknowKindParentFolder is PlcTagTableGroup) // Plc Tag Tables
            {
                PlcTagTableGroup tagTableGroup = unknowKindParentFolder as PlcTagTableGroup;

                if (!tagTableGroup.Groups.IsReadOnly)
                {
                    foreach (PlcTagTableUserGroup child in tagTableGroup.Groups)
                    {
                        result.Add(child.Name, child);
                    }
                }
            }
            else if (unknowKindParentFolder is PlcTagTableSystemGroup) // System Plc Tag Tables
            {
                PlcTagTableSystemGroup tagTableGroup = unknowKindParentFolder as PlcTagTableSystemGroup;

                foreach (PlcTagTableGroup child in tagTableGroup.Groups)
                {
                    result.Add(child.Name, child);
                }
            }
            else if (unknowKindParentFolder is PlcTypeGroup) // Types Group
            {
                PlcTypeGroup typesGroup = unknowKindParentFolder as PlcTypeGroup;

                if (!typesGroup.Groups.IsReadOnly)
                {
                    foreach (PlcTypeUserGroup child in typesGroup.Groups)
                    {
                        result.Add(child.Name, child);
                    }
                }
            }
            else if (unknowKindParentFolder is PlcTypeSystemGroup) // System Types Group
            {
                PlcTypeSystemGroup typesGroup = unknowKindParentFolder as PlcTypeSystemGroup;

                foreach (PlcTypeGroup child in typesGroup.Groups)
                {
                    result.Add(child.Name, child);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null once DontProceed is set. Otherwise any exception goes through
        /// AnalyzeLowLevelException with reraise, so it reaches the caller after a non-recoverable
        /// error has been flagged.
        /// </summary>
        protected override Dictionary<String, Object>
        EnumerateFoldersImplementation(Object unknowKindParentFolder)
        {
            if (DontProceed)
                return null;

            try
            {
                return UnsafelyEnumerateFoldersImplementation(unknowKindParentFolder);
            }
            catch (Exception e)
            {
                AnalyzeLowLevelException(e);
            }

            return null;  // to make the compiler happy
        }

        /// <summary>
        /// Lists the exportable items of one folder, keyed by name: blocks, tag tables or types,
        /// depending on the folder's type. A ZAP15Folder yields a single entry mapped to the marker
        /// itself, which is how ExportPOUImplementation later receives it. Any other folder type
        /// gives an empty dictionary, and duplicate names throw from Dictionary.Add.
        /// </summary>
        private Dictionary<String, Object>
        UnsafelyEnumerateExportablePOUImplementation(Object unknowKindParentFolder)
        {
            Dictionary<String, Object> result = new
                                           Dictionary<String, Object>();

            if (unknowKindParentFolder is ZAP15Folder)  // ZAP15 folder
            {
                result.Add("Siemens ZAP15_1", unknowKindParentFolder);
            }
            else if (unknowKindParentFolder is PlcBlockSystemGroup) // Block System Group
            {
                PlcBlockSystemGroup blocks = unknowKindParentFolder as PlcBlockSystemGroup;

                foreach (PlcBlock block in blocks.Blocks)
                {
                    result.Add(block.Name, block);
                }
            }
            else if (unknowKindParentFolder is PlcBlockGroup) // Block Group
            {
                PlcBlockGroup blocks = unknowKindParentFolder as PlcBlockGroup;

                foreach (PlcBlock block in blocks.Blocks)
                {
                    result.Add(block.Name, block);
                }
            }
            else if (unknowKindParentFolder is PlcSystemBlockGroup) // System Block Group
            {
                PlcSystemBlockGroup blocks = unknowKindParentFolder as PlcSystemBlockGroup;

                foreach (PlcBlock block in blocks.Blocks)
                {
                    result.Add(block.Name, block);
                }
            }
            else if (unknowKindParentFolder is Siemens.Engineering.SW.Tags.PlcTagTableGroup) // TagTableGroup
            {
                Siemens.Engineering.SW.Tags.PlcTagTableGroup tables = unknowKindParentFolder as Siemens.Engineering.SW.Tags.PlcTagTableGroup;

                foreach (Siemens.Engineering.SW.Tags.PlcTagTable table in tables.TagTables)
                {
                    result.Add(table.Name, table);
                }
            }
            else if (unknowKindParentFolder is Siemens.Engineering.SW.Tags.PlcTagTableSystemGroup) // TagTableSystemGroup
            {
                Siemens.Engineering.SW.Tags.PlcTagTableSystemGroup tables = unknowKindParentFolder as Siemens.Engineering.SW.Tags.PlcTagTableSystemGroup;

                foreach (Siemens.Engineering.SW.Tags.PlcTagTable table in tables.TagTables)
                {
                    result.Add(table.Name, table);
                }
            }
            else if (unknowKindParentFolder is Siemens.Engineering.SW.Types.PlcTypeGroup)
            {
                Siemens.Engineering.SW.Types.PlcTypeGroup types = unknowKindParentFolder as Siemens.Engineering.SW.Types.PlcTypeGroup;

                foreach (Siemens.Engineering.SW.Types.PlcType type in types.Types)
                {
                    result.Add(type.Name, type);
                }
            }
            else if (unknowKindParentFolder is Siemens.Engineering.SW.Types.PlcTypeSystemGroup)
            {
                Siemens.Engineering.SW.Types.PlcTypeSystemGroup types = unknowKindParentFolder as Siemens.Engineering.SW.Types.PlcTypeSystemGroup;

                foreach (Siemens.Engineering.SW.Types.PlcType type in types.Types)
                {
                    result.Add(type.Name, type);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same guard and rethrow pattern as EnumerateFoldersImplementation.
        /// </summary>
        protected override Dictionary<string, object>
        EnumerateExportablePOUImplementation(object unknowKindParentFolder)
        {
            if (DontProceed)
                return null;

            try
            {
                return UnsafelyEnumerateExportablePOUImplementation(unknowKindParentFolder);
            }
            catch (Exception e)
            {
                AnalyzeLowLevelException(e);
            }

            return null;  // to make the compiler happy
        }

        /// <summary>
        /// Translates an Openness programming language into the generic UnitLanguage. Named members
        /// map directly, and the cast numeric values are matched as they stand. Undef and any value
        /// not listed give Unknown. For example, ProgrammingLanguage.SCL gives UnitLanguage.SCL.
        /// </summary>
        private UnitLanguage
        GetStandardLanguage(ProgrammingLanguage language)
        {
            switch (language)
            {
                case (ProgrammingLanguage)8:
                    return UnitLanguage.CFC;

                case ProgrammingLanguage.DB:
                case (ProgrammingLanguage)7:
                case (ProgrammingLanguage)12:
                case (ProgrammingLanguage)18:
                case (ProgrammingLanguage)25:
                    return UnitLanguage.DB;

                case ProgrammingLanguage.SCL:
                    return UnitLanguage.SCL;

                case (ProgrammingLanguage)9:
                    return UnitLanguage.HiGraph;

                case ProgrammingLanguage.STL:
                case (ProgrammingLanguage)15:
                    return UnitLanguage.STL;

                case ProgrammingLanguage.Undef:
                    return UnitLanguage.Unknown;

                case ProgrammingLanguage.FBD:
                case (ProgrammingLanguage)10:
                case (ProgrammingLanguage)17:
                case (ProgrammingLanguage)20:
                    return UnitLanguage.FBD;

                case ProgrammingLanguage.LAD:
                case (ProgrammingLanguage)11:
                case (ProgrammingLanguage)16:
                case (ProgrammingLanguage)19:
                    return UnitLanguage.LAD;

                case (ProgrammingLanguage)21:
                    return UnitLanguage.PLCopen;

                case (ProgrammingLanguage)22:
                    return UnitLanguage.ASUB;

                case ProgrammingLanguage.GRAPH:
                    return UnitLanguage.SFC;

                case (ProgrammingLanguage)14:
                    return UnitLanguage.Include;

                default:
                    return UnitLanguage.Unknown;
            }
        }

        /// <summary>
        /// Classifies a block by its runtime type, tested in order. Instance and global data blocks
        /// both become DataBlock, and any other block kind becomes Unknown.
        /// </summary>
        private UnitType GetStandardBlockType(PlcBlock block)
        {
            if (block is OB)
                return UnitType.OB;

            if (block is FB)
                return UnitType.FB;

            if (block is FC)
                return UnitType.FC;

            if (block is InstanceDB || block is GlobalDB)
                return UnitType.DataBlock;

            return UnitType.Unknown;
        }

        /// <summary>
        /// Exports one item and reports its metadata through the out parameters, which are set
        /// first so every return path, including the DontProceed exit, leaves defined values. It
        /// returns false for an unrecognised entity, a missing archive or a caught Openness
        /// failure. The returned XML and SCL names carry no directory part.
        /// </summary>
        protected override bool ExportPOUImplementation(object POUEntity,
                                                        Object POUParent,
                                                        string targetFolder,
                                                        out string POUName,
                                                        out UnitType POUType,
                                                        out UnitLanguage POULangage,
                                                        out bool POUProtected,
                                                        out string POUXMLFile,
                                                        out string POUSCLFile)
        {
            POUName = null;
            POUType = UnitType.Unknown;
            POULangage = UnitLanguage.Unknown;
            POUProtected = false;
            POUSCLFile = null;
            POUXMLFile = null;

            if (DontProceed)
                return false;

            bool Result = true;

            // The archive is moved, not copied, from its temporary path to a unique name built
            // from the project source name with a .zap15_1 extension. This move is outside any
            // try, so an IO failure propagates to the caller.
            if (POUEntity is ZAP15Folder) // ZAP15
            {
                if (!String.IsNullOrEmpty(Zap15Location))
                {
                    POUName = "Siemens ZAP15_1";
                    POUType = UnitType.Hardware;
                    POULangage = UnitLanguage.Neutral;
                    POUProtected = false;
                    POUXMLFile = GetUniqFilePath(Path.GetFileNameWithoutExtension(ProjectSourcePath) + ".zap15_1");

                    File.Move(Zap15Location, POUXMLFile);
                    // Clearing the path makes any second export of the marker take the else branch
                    // and return false.
                    Zap15Location = null;
                    POUXMLFile = Path.GetFileName(POUXMLFile);
                }
                else
                {
                    Result = false;
                }
            }
            else if (POUEntity is PlcBlock) // Block Export
            {
                PlcBlock blockPOU = POUEntity as PlcBlock;
                // Name, type, language and protection are filled before the export runs, so they
                // are still reported when the export fails and Result is false.
                String POUXMLPath = GetUniqFilePath(blockPOU.Name + ".xml");

                POUName = blockPOU.Name;
                POUType = GetStandardBlockType(blockPOU);
                POULangage = GetStandardLanguage(blockPOU.ProgrammingLanguage);
                POUXMLFile = Path.GetFileName(POUXMLPath);
                POUProtected = blockPOU.IsKnowHowProtected;

                try
                {
                    blockPOU.Export(new FileInfo(POUXMLPath), ExportOptions.WithDefaults);
                }
                catch (Exception e)
                {
                    // Passing false logs the failure instead of rethrowing it, so only this item
                    // fails; a non-recoverable error still sets DontProceed and stops the items
                    // that follow.
                    AnalyzeLowLevelException(e, POUName, false);
                    Result = false;
                }

                // Source generation runs only for SCL blocks that exported successfully and are
                // not know-how protected.
                if (Result
                    && blockPOU.ProgrammingLanguage == ProgrammingLanguage.SCL /* SCL */
                    && !blockPOU.IsKnowHowProtected)
                {
                    String sclFile = GetUniqFilePath(blockPOU.Name + ".scl");
                    IEngineeringInstance parent = blockPOU;

                    // Walks up the Parent chain to the PLC software that owns the block, because
                    // its ExternalSourceGroup generates the source file.
                    while (parent != null && !(parent is PlcSoftware))
                        parent = parent.Parent;

                    // The source generation is outside the try, so its exceptions propagate to the
                    // caller. When no PLC software is found, only information is logged:
                    // POUSCLFile stays null while Result stays true.
                    if (parent != null)
                    {
                        (parent as PlcSoftware).ExternalSourceGroup.GenerateSource(new PlcBlock[] { blockPOU }, new FileInfo(sclFile));

                        POUSCLFile = Path.GetFileName(sclFile);
                    }
                    else
                    {
                        OutputFormatter.OutputInformation("Failed to retrieve the exporter for block " + blockPOU.Name);

                    }
                }
            }
            else if (POUEntity is PlcTagTable || POUEntity is PlcType) // Tag table or type export
            {
                // Tag tables and types are handled through the generic IEngineeringObject API. The
                // name is read with GetAttribute, and Export is invoked by name with its arguments
                // keyed by parameter type.
                IEngineeringObject POU = POUEntity as IEngineeringObject;

                POUName = POU.GetAttribute("Name") as String;

                String POUXMLPath = GetUniqFilePath(POUName + ".xml");
                // Tag tables become RawData in both type and language, and types become
                // TypeDefinition; tag tables are never reported as protected.
                POUType = POU is PlcTagTable ? UnitType.RawData : UnitType.TypeDefinition;
                POULangage = POU is PlcTagTable ? UnitLanguage.RawData : UnitLanguage.TypeDefinition;
                POUXMLFile = Path.GetFileName(POUXMLPath);
                POUProtected = (POU is PlcTagTable) ? false : (POU as PlcType).IsKnowHowProtected;

                var parameters = new Dictionary<Type, object>();

                parameters.Add(typeof(FileInfo), new FileInfo(POUXMLPath));
                parameters.Add(typeof(ExportOptions), ExportOptions.WithDefaults);

                try
                {
                    POU.Invoke("Export", parameters);
                }
                catch (Exception e)
                {
                    AnalyzeLowLevelException(e, POUName, false);
                    Result = false;
                }
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Builds the archive from ProjectSourcePath, then opens the project given by ProjectPath.
        /// The builder throws unless the source is an existing .ap15_1 file; that failure is only
        /// logged and leaves Zap15Location null, so opening still continues. Build deletes the
        /// empty file made by GetTempFileName and writes the archive in its place.
        /// </summary>
        protected override object OpenProjectImplementation(String ProjectPath)
        {
            try
            {
                Zap15Location = Path.GetTempFileName();
                ZAP15_1Builder builder = new ZAP15_1Builder(ProjectSourcePath);

                builder.Build(Zap15Location);
            }
            catch (Exception e)
            {
                OutputFormatter.OutputException(e);

                Zap15Location = null;
            }

            // The portal is created outside the try, so it exists even when opening the project
            // fails.
            TiaInstance = new TiaPortal(TiaPortalMode.WithoutUserInterface);

            try
            {
                // Returns the opened Project, or null on failure. The exception message is
                // lower-cased and checked for three known phrases to print a fatal hint; any other
                // message is only shown as information.
                return TiaInstance.Projects.Open(new FileInfo(ProjectPath));
            }
            catch (Exception e)
            {
                OutputFormatter.OutputInformation("Openness tells: " + e.Message);

                if (e.Message.ToLower().Contains("must be upgraded")) // must be updated
                {
                    OutputFormatter.OutputFatalError("Your project is not saved in the TIA Portal V14 SP1 format, Openness requires you to update the project before export");
                }
                else if (e.Message.ToLower().Contains("file locked"))
                {
                    OutputFormatter.OutputFatalError("Your project is already open in another application, please close it before export");
                }
                else if (e.Message.ToLower().Contains("is not member of"))
                {
                    OutputFormatter.OutputFatalError("Your account is not part of the Openness users group, please add it and reboot in order to be able to run Openness");
                }

                return null;
            }
        }

        /// <summary>
        /// Closes the project, then disposes the portal. Any exception, including the
        /// NullReferenceException from a non-Project argument, makes it return false.
        /// </summary>
        protected override Boolean CloseProjectImplementation(object projectInstance)
        {
            try
            {
                (projectInstance as Project).Close();
                TiaInstance.Dispose();
                TiaInstance = null;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively adds every PlcSoftware reachable from a project or device group to
        /// RealDevices. For a project, the nested groups are recursed into before the root devices
        /// are added, so group devices come first in the list. Only the top-level DeviceItems of
        /// each device are asked for a SoftwareContainer, and software that is not PlcSoftware is
        /// skipped.
        /// </summary>
        void ListExportableDevices(object container)
        {
            DeviceComposition listing = null;

            if (container is Project)
            {
                Project projectFolder = container as Project;
                listing = projectFolder.Devices;

                foreach (Siemens.Engineering.HW.DeviceGroup child in projectFolder.DeviceGroups)
                {
                    ListExportableDevices(child);
                }
            }
            else if (container is DeviceUserGroup)
            {
                DeviceUserGroup deviceGroup = container as DeviceUserGroup;
                listing = deviceGroup.Devices;

                foreach (var child in deviceGroup.Groups)
                {
                    ListExportableDevices(child);
                }
            }
            else if (container is Siemens.Engineering.HW.DeviceGroup)
            {
                Siemens.Engineering.HW.DeviceGroup deviceGroup = container as Siemens.Engineering.HW.DeviceGroup;

                listing = deviceGroup.Devices;
            }

            if (listing != null)
            {
                foreach (Device device in listing)
                {
                    foreach (DeviceItem item in device.DeviceItems)
                    {
                        SoftwareContainer software = item.GetService<SoftwareContainer>();

                        if (software != null && (software.Software as PlcSoftware) != null)
                        {
                            RealDevices.Add(software.Software as PlcSoftware);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Rebuilds RealDevices on each call and returns the names in the same order, so result[i]
        /// names RealDevices[i].
        /// </summary>
        protected override String[]
        ListDevicesImplementation(object projectInstance)
        {
            RealDevices = new List<PlcSoftware>();

            ListExportableDevices(projectInstance);

            String[] result = new String[RealDevices.Count];

            for (int i = 0; i < RealDevices.Count; i++)
            {
                result[i] = RealDevices[i].Name;
            }

            return result;
        }

        /// <summary>
        /// Only position is used; name and projectInstance are ignored. An index outside the list
        /// throws ArgumentOutOfRangeException, and calling this before ListDevicesImplementation
        /// throws NullReferenceException.
        /// </summary>
        protected override object GetDeviceImplementation(String name,
                                                          int position,
                                                          object projectInstance)
        {
            // Assume same order
            return RealDevices[position];
        }

        /// <summary>
        /// Reads the Openness registry key on the local machine and returns the directory of the
        /// path stored under its Siemens.Engineering value, or null when the key is absent.
        /// </summary>
        public static String GetOpennessSetupFolder()
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Siemens\Automation\Openness\15.1\PublicAPI\14.0.1.0");
            if (registryKey == null)
                return null;

            return Path.GetDirectoryName(registryKey.GetValue("Siemens.Engineering").ToString());
        }

        /// <summary>
        /// Delegates to the static lookup so the folder can also be found without an instance.
        /// </summary>
        protected override String GetOpennessSetupFolderImplementation()
        {
            return GetOpennessSetupFolder();
        }
    }
}
