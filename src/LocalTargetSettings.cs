/*
 * Exposes three code generator target settings by key: runtime version, Motorola byte order and
 * code segment header size. Each property looks the setting up again on every access, so nothing
 * is cached and the value follows the provider's current state.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    /// <summary>
    /// Provides special code generator target settings of build options extensions.
    /// </summary>
    [TypeGuid("{34FAC4E7-0D1B-47D4-BA09-C2A8681E4F8D}")]
    class LocalTargetSettings : ITargetSettingsUser
    {
        // Runtime identification.
        internal static IRegisteredTargetSetting RuntimeVersion
        {
            get
            {
                return TargetSettingsProvider.GetSetting("runtime_identification\\version");
            }
        }
        internal static IRegisteredTargetSetting MotorolaByteOrder
        {
            get
            {
                return TargetSettingsProvider.GetSetting(CGConstants.TRG_MOTOROLABYTEORDER);
            }
        }
        // Memory layout.
        internal static IRegisteredTargetSetting CodeSegmentHeaderSize
        {
            get
            {
                // Reads the provider directly instead of through TargetSettingsProvider; both
                // return APEnvironment.TargetSettingsProvider, so the result is the same.
                return APEnvironment.TargetSettingsProvider.GetSetting("memory-layout\\code-segment-header-size");
            }
        }
        internal static ITargetSettingsProvider TargetSettingsProvider
        {
            get
            {
                return APEnvironment.TargetSettingsProvider;
            }
        }
    }
}
