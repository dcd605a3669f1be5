/*
 * Caches, per device, the POU code location nodes taken from that device's location object, and
 * reads the cache during compilation to choose the data segment flags for a unit's code. The cache
 * is filled when a location object is loaded, refreshed just before each compile, and emptied when
 * the primary project changes. All three hooks are registered by the private constructor, so they
 * only exist once the singleton has been requested. The flag lookup reads only the cache, so a
 * device without a cached entry keeps the default flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    [TypeGuid("{EDBDB41F-B4A6-4669-99FE-3DDD1AA3173E}")]
    internal class POULocObjectHelper
    {
        private static POULocObjectHelper _Helper;
        public static POULocObjectHelper Singleton
        {
            get
            {
                // Created on first access; the constructor's event subscriptions are made at that
                // moment.
                if (_Helper == null)
                {
                    _Helper = new POULocObjectHelper();
                }
                return _Helper;
            }
        }

        /// <summary>
        /// Keyed by device guid; each value is the node list most recently reported for that
        /// device.
        /// </summary>
        private Dictionary<Guid, LList<POULocation.POUCodeLocTreeTableNode>> _dictDevicePOULocObject = new Dictionary<Guid, LList<POULocation.POUCodeLocTreeTableNode>>();

        private POULocObjectHelper()
        {
            APEnvironment.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(Projects_PrimaryProjectSwitched);
            APEnvironment.ObjectMgr.ObjectLoaded += new Core.Objects.ObjectEventHandler(ObjectMgr_ObjectLoaded);
            APEnvironment.LanguageModelMgr.BeforeCompile += new CompileEventHandler(LanguageModelMgr_BeforeCompile);
        }
        private void ObjectMgr_ObjectLoaded(object sender, Core.Objects.ObjectEventArgs e)
        {
            // Any failure while reading or casting the loaded object is swallowed, leaving the
            // cache unchanged.
            try
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                // Only location objects trigger a refresh; the device is resolved from the loaded
                // object's own guid.
                if (mo.Object is IPOULocObject)
                {
                    Guid guidDevice = Helper.GetDeviceGuid(e.ProjectHandle, e.ObjectGuid);
                    UpdateCodeLocationNodes(guidDevice, (mo.Object as POULocObject).GetLocationChangedNodes(guidDevice));
                }
            }
            catch
            {
            }
        }
        private void Projects_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // The cached nodes belong to the old project, so they are dropped rather than reused.
            _dictDevicePOULocObject.Clear();
        }
        private void LanguageModelMgr_BeforeCompile(object sender, CompileEventArgs e)
        {
            try
            {
                // If any step fails, for example when the compiled application has no location
                // object, the exception is swallowed and the earlier cache entry stays in use.
                int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                Guid guidDevice = Helper.GetDeviceGuid(nProjectHandle, e.ApplicationGuid);
                IMetaObjectStub pouLocObjectMOS = Helper.GetPOUCodeLocMOSByAppGuid(e.ApplicationGuid);
                Core.Objects.IMetaObject mo     = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, pouLocObjectMOS.ObjectGuid);
                UpdateCodeLocationNodes(guidDevice, (mo.Object as POULocObject).GetLocationChangedNodes(guidDevice));
            }
            catch
            {
            }
        }

        internal void UpdateCodeLocationNodes(Guid DeviceGuid, LList<POULocation.POUCodeLocTreeTableNode> liCodeLocationChangedNodes)
        {

            // An empty device guid is ignored, so nodes are never stored without a device.
            if (DeviceGuid == Guid.Empty)
            {
                return;
            }

            // An existing entry is overwritten, so each device holds only its latest list.
            if (_dictDevicePOULocObject.Keys.Contains(DeviceGuid))
            {
                _dictDevicePOULocObject[DeviceGuid] = liCodeLocationChangedNodes;
            }
            else
            {
                _dictDevicePOULocObject.Add(DeviceGuid, liCodeLocationChangedNodes);
            }
        }

        public DataSegmentFlags GetDataSegmentFlagForCode(ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            DataSegmentFlags retValue = dsDefault;
            IDataManager2 dataManager = null;
            // The data manager that lists the memory areas is only reachable through the newer
            // context interface; without it the default is returned.
            if (comcon is ICompileContext12)
            {
                dataManager = (comcon as ICompileContext12).GetDataManager();
            }
            if (dataManager == null)
            {
                return retValue;
            }
           
            #region Determin the code area for the code of the signature.
            // Four candidate results, each with its own found flag, ranked after the loop:
            // explicit match, system POU, implicit parent, implicit library.
            bool bAreaFound = false;
            DataSegmentFlags tempFlags = 0;
            bool bImplicitAreaFound = false;
            DataSegmentFlags tempImplicitFlags = 0;
            bool bLibImplicitAreaFound = false;
            DataSegmentFlags tempLibImplicitFlags = 0;
            bool bSystemPOUAreaFound = false;
            DataSegmentFlags tempSystemPOUFlags = 0;

            bool compiledSignatureIsSystemPOU = POULocation.POUCodeLocTreeTableNode.IsSystemPOUSignature(sign);

            ISignature parentSign = null;

            string compiledSignatureInterfaceLibraryPath = "";

            Guid guidDevice = Helper.GetDeviceGuid(APEnvironment.Engine.Projects.PrimaryProject.Handle, comcon.ApplicationGuid);

            // Without cached nodes for the device of the compiled application, the default flags
            // are kept.
            if (_dictDevicePOULocObject == null ||
                _dictDevicePOULocObject.Count == 0 ||
                !_dictDevicePOULocObject.Keys.Contains(guidDevice))
            {
                return retValue;
            }

            

            // Code nested under a parent unit can inherit the area that was configured
            // implicitly for that parent.
            parentSign = comcon.GetSignatureById(sign.ParentSignatureId);

            // Every node is scanned; within one category a later matching node overwrites the
            // flags of an earlier one.
            foreach (POULocation.POUCodeLocTreeTableNode node in _dictDevicePOULocObject[guidDevice])
            {
                // Reset for each node because an implicit parent match below may replace an empty
                // library path with the parent's, and that path then drives the library and system
                // POU checks of the same node.
                compiledSignatureInterfaceLibraryPath = sign.LibraryPath;
                // Nodes of other applications and nodes set to use the default location take no
                // part.
                if (comcon.ApplicationGuid == node.AppGuid && !node.UseDefaultLocation)
                {
                    // Direct match on the signature itself, accepted only for an area index from 0
                    // to AreaCount minus one.
                    if (node.MatchesSignatureId(sign) &&
                        node.ConfiguredAreaIndex >= 0 && node.ConfiguredAreaIndex < dataManager.AreaCount)   
                    {
                        bAreaFound = true;
                        tempFlags = dataManager.Areas[(int)node.ConfiguredAreaIndex].Flags;
                    }
                    // A unit nested in a parent inherits the implicit area configured for that
                    // parent, if the parent's node is not a library node.
                    if (parentSign != null && node.Implicit && !node.IsLibrary && node.MatchesSignatureId(parentSign) &&
                        node.ConfiguredAreaIndex < dataManager.AreaCount)
                    {
                        if (string.IsNullOrEmpty(compiledSignatureInterfaceLibraryPath))
                        {
                            compiledSignatureInterfaceLibraryPath = parentSign.LibraryPath;
                        }
                        bImplicitAreaFound = true;
                        tempImplicitFlags = dataManager.Areas[(int)node.ConfiguredAreaIndex].Flags;
                    }
                    // Library nodes match by library path, either the signature's own or the one
                    // borrowed from its parent.
                    if (!string.IsNullOrEmpty(compiledSignatureInterfaceLibraryPath) && node.Implicit && node.IsLibrary && compiledSignatureInterfaceLibraryPath == node.SignatureLibraryPath &&
                        node.ConfiguredAreaIndex < dataManager.AreaCount)
                    {
                        bLibImplicitAreaFound = true;
                        tempLibImplicitFlags = dataManager.Areas[(int)node.ConfiguredAreaIndex].Flags;
                    }
                    // System POU nodes apply only to system POU signatures with the same library
                    // path.
                    if (node.IsSystemPOU & compiledSignatureIsSystemPOU & compiledSignatureInterfaceLibraryPath == node.SignatureLibraryPath &&
                        node.ConfiguredAreaIndex < dataManager.AreaCount)
                    {
                        bSystemPOUAreaFound = true;
                        tempSystemPOUFlags = dataManager.Areas[(int)node.ConfiguredAreaIndex].Flags;
                    }
                }
            }

            // Priority runs explicit, then system POU, then implicit parent, then implicit
            // library; for example an explicit node for area 2 wins over a system POU node for
            // area 0, giving the flags of area 2.
            if (bAreaFound)
            {
                retValue = tempFlags;
            }
            else if (bSystemPOUAreaFound)
            {
                retValue = tempSystemPOUFlags;
            }
            else if (bImplicitAreaFound)
            {
                retValue = tempImplicitFlags;
            }
            else if (bLibImplicitAreaFound)
            {
                retValue = tempLibImplicitFlags;
            }
            #endregion
            return retValue;
        }
    }
}
