// Stand-in for TIA Portal V15.1 Openness (Siemens.Engineering.dll): devices, device groups and device items.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Siemens.Engineering.HW.Features;
using Siemens.Engineering.SW;

namespace Siemens.Engineering.HW
{
    /// <summary>
    /// In this stub every collection is a plain List, so its IsReadOnly is always false whatever
    /// the collection.
    /// </summary>
    public class DeviceComposition : Composition<Device>
    {
        public DeviceComposition(IEnumerable<Device> devices) : base(devices)
        {
        }
    }

    public abstract class DeviceGroup : EngineeringObject
    {
        protected DeviceGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Devices = new DeviceComposition(Children("Device", e => new Device(e, this)));
        }

        public DeviceComposition Devices { get; private set; }
    }

    public class DeviceUserGroup : DeviceGroup
    {
        internal DeviceUserGroup(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Groups = Children("DeviceGroup", e => new DeviceUserGroup(e, this));
        }

        public Composition<DeviceUserGroup> Groups { get; private set; }
    }

    public class Device : EngineeringObject
    {
        internal Device(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Items = Children("DeviceItem", e => new DeviceItem(e, this));
        }

        public Composition<DeviceItem> Items { get; private set; }

        public Composition<DeviceItem> DeviceItems { get { return Items; } }
    }

    public class DeviceItem : EngineeringObject
    {
        private readonly PlcSoftware Software;

        internal DeviceItem(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
            Items = Children("DeviceItem", e => new DeviceItem(e, this));

            if (element.Element("PlcSoftware") != null)
                Software = new PlcSoftware(element.Element("PlcSoftware"), this);
        }

        public Composition<DeviceItem> Items { get; private set; }

        /// <summary>
        /// The item's SoftwareContainer, or null where the item holds no software.
        /// </summary>
        public T GetService<T>() where T : class
        {
            // Any T other than SoftwareContainer gives null here, and each call builds a new
            // container; Openness also serves other features through GetService, such as
            // NetworkInterface.
            return Software == null ? null : new SoftwareContainer(Software) as T;
        }
    }

    public abstract class Software : EngineeringObject
    {
        protected Software(XElement element, IEngineeringInstance parent) : base(element, parent)
        {
        }
    }
}

namespace Siemens.Engineering.HW.Features
{
    public class SoftwareContainer
    {
        internal SoftwareContainer(Software software)
        {
            Software = software;
        }

        public Software Software { get; private set; }
    }
}
