using System;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    public class POULocObjectTests
    {
        [Fact]
        public void FactoryOffersTheObjectUnderADeviceOnly()
        {
            HostProject host = new HostProject();
            IObjectFactory factory = HostProject.Objects.GetObjectFactories(host.Project.Handle, host.DeviceGuid).Single();
            Assert.Empty(HostProject.Objects.GetObjectFactories(host.Project.Handle, host.ApplicationGuid));

            Guid guid = HostProject.Objects.AddObject(host.Project.Handle, host.DeviceGuid, factory);
            Assert.Equal("Device.POULocation", HostProject.Objects.GetFullName(host.Project.Handle, guid));
            Assert.Throws<ArgumentException>(() => HostProject.Objects.AddObject(host.Project.Handle, host.DeviceGuid, Guid.Empty, factory.Create(), "POU Location"));
        }
    }
}
