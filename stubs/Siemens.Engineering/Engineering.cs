// Stand-in for TIA Portal V15.1 Openness (Siemens.Engineering.dll), which can't be had here.
// It opens the stand-in's own XML project file (see README.md) and builds the object tree from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Siemens.Engineering.HW;

namespace Siemens.Engineering
{
    public enum TiaPortalMode
    {
        WithoutUserInterface
    }

    public enum ExportOptions
    {
        WithDefaults
    }

    public class NonRecoverableException : Exception
    {
    }

    public class TiaPortal : IDisposable
    {
        public TiaPortal(TiaPortalMode mode)
        {
            Projects = new ProjectComposition();
        }

        public ProjectComposition Projects { get; private set; }

        /// <summary>
        /// This stub's Dispose does nothing, unlike Openness, where disposing TiaPortal ends the
        /// portal instance.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ProjectComposition
    {
        /// <summary>
        /// Reads the project file; only a project saved in version 15.1 opens.
        /// </summary>
        public Project Open(FileInfo path)
        {
            XElement root = XDocument.Load(path.FullName).Root;

            if ((String)root.Attribute("Version") != "15.1")
                throw new InvalidOperationException("The project " + path.FullName + " must be upgraded to V15.1 before it can be opened");

            return new Project(root);
        }
    }

    public interface IEngineeringInstance
    {
        IEngineeringInstance Parent { get; }
    }

    public interface IEngineeringObject : IEngineeringInstance
    {
        Object GetAttribute(String name);

        Object Invoke(String name, Dictionary<Type, Object> parameters);
    }

    /// <summary>
    /// A collection of the project tree.
    /// </summary>
    public class Composition<T> : List<T>
    {
        public Composition(IEnumerable<T> items) : base(items)
        {
        }

        public bool IsReadOnly { get { return false; } }
    }

    /// <summary>
    /// An object of the project tree, made from its element in the project file.
    /// </summary>
    public abstract class EngineeringObject : IEngineeringObject
    {
        internal readonly XElement Element;

        protected EngineeringObject(XElement element, IEngineeringInstance parent)
        {
            Element = element;
            Parent = parent;
            Name = (String)element.Attribute("Name");
        }

        public String Name { get; protected set; }

        public IEngineeringInstance Parent { get; private set; }

        public Object GetAttribute(String name)
        {
            return GetType().GetProperty(name).GetValue(this);
        }

        /// <summary>
        /// Calls the public method of that name whose parameter types are the keys of parameters.
        /// </summary>
        public Object Invoke(String name, Dictionary<Type, Object> parameters)
        {
            MethodInfo method = GetType().GetMethods().First(m => m.Name == name
                && m.GetParameters().Length == parameters.Count
                && m.GetParameters().All(p => parameters.ContainsKey(p.ParameterType)));

            return method.Invoke(this, method.GetParameters().Select(p => parameters[p.ParameterType]).ToArray());
        }

        /// <summary>
        /// Writes the object's element, content included, into a new file.
        /// </summary>
        public void Export(FileInfo path, ExportOptions options)
        {
            using (FileStream output = new FileStream(path.FullName, FileMode.CreateNew))
            {
                new XDocument(new XElement("Document", Element)).Save(output);
            }
        }

        internal Composition<T> Children<T>(String elementName, Func<XElement, T> create)
        {
            return new Composition<T>(Element.Elements(elementName).Select(create));
        }
    }

    public class Project : EngineeringObject
    {
        internal Project(XElement element) : base(element, null)
        {
            Devices = new DeviceComposition(Children("Device", e => new Device(e, this)));
            DeviceGroups = Children("DeviceGroup", e => new DeviceUserGroup(e, this));
        }

        public DeviceComposition Devices { get; private set; }

        public Composition<DeviceUserGroup> DeviceGroups { get; private set; }

        /// <summary>
        /// This stub's Close does nothing, unlike Openness, which closes the opened project.
        /// </summary>
        public void Close()
        {
        }
    }
}
