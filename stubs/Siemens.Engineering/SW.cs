// Stand-in for TIA Portal V15.1 Openness (Siemens.Engineering.dll): PLC software, blocks, tag tables, types and sources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Siemens.Engineering.HW;
using Siemens.Engineering.SW.Blocks;
using Siemens.Engineering.SW.ExternalSources;
using Siemens.Engineering.SW.Tags;
using Siemens.Engineering.SW.Types;

namespace Siemens.Engineering.SW
{
    public class PlcSoftware : Software
    {
        internal PlcSoftware(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            BlockGroup = new PlcBlockSystemGroup(element.Element("Blocks") ?? new XElement("Blocks"), this);
            TagTableGroup = new PlcTagTableSystemGroup(element.Element("TagTables") ?? new XElement("TagTables"), this);
            TypeGroup = new PlcTypeSystemGroup(element.Element("Types") ?? new XElement("Types"), this);
            ExternalSourceGroup = new PlcExternalSourceSystemGroup();
        }

        public PlcBlockSystemGroup BlockGroup { get; private set; }

        public PlcTagTableSystemGroup TagTableGroup { get; private set; }

        public PlcTypeSystemGroup TypeGroup { get; private set; }

        public PlcExternalSourceSystemGroup ExternalSourceGroup { get; private set; }
    }
}

namespace Siemens.Engineering.SW.Blocks
{
    /// <summary>
    /// Only seven languages are defined here, while the Openness enum names more, such as CFC; a
    /// numeric Language attribute outside them, for example "7", still parses, to an unnamed value.
    /// </summary>
    public enum ProgrammingLanguage
    {
        Undef = 0,
        STL = 1,
        LAD = 2,
        FBD = 3,
        SCL = 4,
        DB = 5,
        GRAPH = 6
    }

    public abstract class PlcBlock : EngineeringObject
    {
        protected PlcBlock(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }

        /// <summary>
        /// The Language attribute, by name or by number.
        /// </summary>
        public ProgrammingLanguage ProgrammingLanguage
        {
            get { return (ProgrammingLanguage)Enum.Parse(typeof(ProgrammingLanguage), (String)Element.Attribute("Language") ?? "Undef"); }
        }

        public bool IsKnowHowProtected
        {
            get { return (bool?)Element.Attribute("KnowHowProtected") ?? false; }
        }

        /// <summary>
        /// The block of the element's kind (OB, FB, FC, InstanceDB, GlobalDB), or null for any other element.
        /// </summary>
        internal static PlcBlock Create(XElement element, IEngineeringInstance parent)
        {
            switch (element.Name.LocalName)
            {
                case "OB":
                    return new OB(element, parent);
                case "FB":
                    return new FB(element, parent);
                case "FC":
                    return new FC(element, parent);
                case "InstanceDB":
                    return new InstanceDB(element, parent);
                case "GlobalDB":
                    return new GlobalDB(element, parent);
                default:
                    return null;
            }
        }
    }

    public class OB : PlcBlock
    {
        internal OB(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public class FB : PlcBlock
    {
        internal FB(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public class FC : PlcBlock
    {
        internal FC(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public class InstanceDB : PlcBlock
    {
        internal InstanceDB(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public class GlobalDB : PlcBlock
    {
        internal GlobalDB(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public abstract class PlcBlockGroup : EngineeringObject
    {
        protected PlcBlockGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Groups = Children("Group", e => new PlcBlockUserGroup(e, this));
            Blocks = new Composition<PlcBlock>(element.Elements().Select(e => PlcBlock.Create(e, this)).Where(b => b != null));
        }

        public Composition<PlcBlockUserGroup> Groups { get; private set; }

        public Composition<PlcBlock> Blocks { get; private set; }
    }

    public class PlcBlockSystemGroup : PlcBlockGroup
    {
        internal PlcBlockSystemGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Name = "Program blocks";
        }
    }

    public class PlcBlockUserGroup : PlcBlockGroup
    {
        internal PlcBlockUserGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    /// <summary>
    /// The system blocks' group; the stand-in's projects have none.
    /// </summary>
    public abstract class PlcSystemBlockGroup
    {
        public String Name { get; }

        public Composition<PlcSystemBlockGroup> Groups { get; }

        public Composition<PlcBlock> Blocks { get; }
    }
}

namespace Siemens.Engineering.SW.ExternalSources
{
    public class PlcExternalSourceSystemGroup
    {
        internal PlcExternalSourceSystemGroup()
        {
        }

        /// <summary>
        /// Writes the source of the blocks, the text of their elements, to the file.
        /// </summary>
        public void GenerateSource(IEnumerable<PlcBlock> blocks, FileInfo sourceFile)
        {
            // Unlike Openness, which generates source text from the blocks, this stub writes the
            // concatenated text content of each block's element, joined by newlines, and needs no
            // compiled or consistent block.
            File.WriteAllText(sourceFile.FullName, String.Join(Environment.NewLine, blocks.Select(b => b.Element.Value)));
        }
    }
}

namespace Siemens.Engineering.SW.Tags
{
    public class PlcTagTable : EngineeringObject
    {
        internal PlcTagTable(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }

    public abstract class PlcTagTableGroup : EngineeringObject
    {
        protected PlcTagTableGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Groups = Children("Group", e => new PlcTagTableUserGroup(e, this));
            TagTables = Children("TagTable", e => new PlcTagTable(e, this));
        }

        public Composition<PlcTagTableUserGroup> Groups { get; private set; }

        public Composition<PlcTagTable> TagTables { get; private set; }
    }

    public class PlcTagTableSystemGroup : PlcTagTableGroup
    {
        internal PlcTagTableSystemGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Name = "PLC tags";
        }
    }

    public class PlcTagTableUserGroup : PlcTagTableGroup
    {
        internal PlcTagTableUserGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }
}

namespace Siemens.Engineering.SW.Types
{
    public class PlcType : EngineeringObject
    {
        internal PlcType(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }

        public bool IsKnowHowProtected
        {
            get { return (bool?)Element.Attribute("KnowHowProtected") ?? false; }
        }
    }

    public abstract class PlcTypeGroup : EngineeringObject
    {
        protected PlcTypeGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Groups = Children("Group", e => new PlcTypeUserGroup(e, this));
            Types = Children("Type", e => new PlcType(e, this));
        }

        public Composition<PlcTypeUserGroup> Groups { get; private set; }

        public Composition<PlcType> Types { get; private set; }
    }

    public class PlcTypeSystemGroup : PlcTypeGroup
    {
        internal PlcTypeSystemGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Name = "PLC data types";
        }
    }

    public class PlcTypeUserGroup : PlcTypeGroup
    {
        internal PlcTypeUserGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }
}
