// Stand-in for the host environment: the target settings of each device and the registered
// settings that read them by path.
using System;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceDatabase;

namespace PELTELOR.ElreVia.DeviceDatabase
{
    public interface IDeviceIdentification
    {
        int Type { get; }

        string Id { get; }

        string Version { get; }
    }

    public class DeviceIdentification : IDeviceIdentification
    {
        public DeviceIdentification(int nType, string stId, string stVersion)
        {
            Type = nType;
            Id = stId;
            Version = stVersion;
        }

        public int Type { get; private set; }

        public string Id { get; private set; }

        public string Version { get; private set; }

        public override bool Equals(object obj)
        {
            IDeviceIdentification other = obj as IDeviceIdentification;
            return other != null && other.Type == Type && other.Id == Id && other.Version == Version;
        }

        public override int GetHashCode()
        {
            return Type ^ Id.GetHashCode() ^ Version.GetHashCode();
        }
    }
}

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public interface ITargetSettingsUser
    {
    }

    public interface ITargetSettings
    {
    }

    public interface IRegisteredTargetSetting
    {
        string GetStringValue(ITargetSettings targetSettings);

        int GetIntValue(ITargetSettings targetSettings);
    }

    public interface ITargetSettingsProvider
    {
        IRegisteredTargetSetting GetSetting(string stPath);
    }

    public interface ITargetSettingsRepository
    {
        ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsRepository Settings { get; }
    }

    public interface ITargetSettingsManager2 : ITargetSettingsManager
    {
    }

    /// <summary>
    /// The values of one device's target settings, by path ("memory-layout\code-segment-header-size").
    /// </summary>
    public class TargetSettings : ITargetSettings
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
    }

    [TypeGuid("{B2C3D4E5-F607-4829-93A4-B5C6D7E8F90A}")]
    public class TargetSettingsManager : ITargetSettingsManager2, ITargetSettingsRepository, ITargetSettingsProvider
    {
        private readonly Dictionary<IDeviceIdentification, TargetSettings> _dictSettings = new Dictionary<IDeviceIdentification, TargetSettings>();

        public ITargetSettingsRepository Settings
        {
            get { return this; }
        }

        public void SetTargetSettings(IDeviceIdentification deviceId, TargetSettings targetSettings)
        {
            _dictSettings[deviceId] = targetSettings;
        }

        public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId)
        {
            TargetSettings targetSettings;
            if (!_dictSettings.TryGetValue(deviceId, out targetSettings))
            {
                throw new ArgumentException("No target settings for device " + deviceId.Id);
            }
            return targetSettings;
        }

        public IRegisteredTargetSetting GetSetting(string stPath)
        {
            return new RegisteredTargetSetting(stPath);
        }

        private class RegisteredTargetSetting : IRegisteredTargetSetting
        {
            private readonly string _stPath;

            public RegisteredTargetSetting(string stPath)
            {
                _stPath = stPath;
            }

            public string GetStringValue(ITargetSettings targetSettings)
            {
                return ((TargetSettings)targetSettings).Values[_stPath];
            }

            public int GetIntValue(ITargetSettings targetSettings)
            {
                return int.Parse(GetStringValue(targetSettings), CultureInfo.InvariantCulture);
            }
        }
    }
}
