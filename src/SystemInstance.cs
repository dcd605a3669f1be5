/*
 * Registers the embedded runtime extension as a system instance under the
 * IEmbeddedRuntimeExtension system interface name. Its initialization callback runs once all
 * system instances are available and does nothing.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;


namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    #region System Instance
    [TypeGuid("{4C0A186D-55EB-4288-841D-DB88E3F46230}"), SystemInterface("PELTELOR.ElreVia.EmbeddedRuntimeExtension.IEmbeddedRuntimeExtension")]
    /// <summary>
    /// Erweiterung um embedded runtime
    /// </summary>
    public class SystemInstance : ISystemInstanceRequiresInitialization
    {
        /// <summary>
        /// The body is empty, so this callback sets up no state.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
        }
    }
    #endregion
}
