// Stand-in for the host environment: the host's own objects of a project (device, folder,
// application with its info property, project info object).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceDatabase;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>
    /// Base of the host's objects; any name that is not empty is valid.
    /// </summary>
    public abstract class HostObject : IObject
    {
        public bool CheckName(string stName)
        {
            return !string.IsNullOrEmpty(stName);
        }
    }

    public class FolderObject : HostObject
    {
    }

    /// <summary>
    /// A version value, as the project info object holds it.
    /// </summary>
    public class VersionValue : IVersion
    {
        private readonly Version _version;

        public VersionValue(Version version)
        {
            _version = version;
        }

        public override string ToString()
        {
            return _version.ToString();
        }
    }
}

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject
    {
        IDeviceIdentification DeviceIdentification { get; }
    }

    public class DeviceObject : HostObject, IDeviceObject
    {
        public DeviceObject(IDeviceIdentification deviceIdentification)
        {
            DeviceIdentification = deviceIdentification;
        }

        public IDeviceIdentification DeviceIdentification { get; private set; }
    }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject
    {
    }

    public interface IApplicationInfoObjectProperty
    {
        bool ContainsValue(string stName);

        object GetValue(string stName);
    }

    public class ApplicationObject : HostObject, IApplicationObject
    {
    }

    public class ApplicationInfoProperty : IApplicationInfoObjectProperty
    {
        /// <summary>
        /// The property of the application's stub that holds this.
        /// </summary>
        public static readonly Guid GUID_PROPERTY = new Guid("{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}");

        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsValue(string stName)
        {
            return Values.ContainsKey(stName);
        }

        public object GetValue(string stName)
        {
            return Values[stName];
        }
    }
}

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    public interface IProjectInfoObject
    {
        bool ContainsValue(string stName);

        object GetValue(string stName);
    }

    public class ProjectInfoObject : HostObject, IProjectInfoObject
    {
        /// <summary>
        /// The fixed guid of the project's info object.
        /// </summary>
        public static readonly Guid GUID_OBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsValue(string stName)
        {
            return Values.ContainsKey(stName);
        }

        public object GetValue(string stName)
        {
            return Values[stName];
        }
    }
}
