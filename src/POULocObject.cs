/*
 * Defines a project object that stores a list of POU code location tree nodes whose location was
 * changed. It is created without arguments and takes the shared POULocObjectHelper instance.
 * SetLocationChangedNodes replaces the stored list contents, and GetLocationChangedNodes hands out
 * that same list; both record the device guid passed in. Helper.GetPOUCodeLocMOSByAppGuid finds
 * such an object by this type's name as a direct child of a device. The object cannot be renamed,
 * offers no embedded objects or text content, and delegates parent, child and relationship checks
 * to Common.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    /// <summary>
    /// Make interface valid for heterogen code, except IObject, which is a hybrid and dual interface,
    /// its implemented GenericObject2.
    /// </summary>
    public interface IPOULocObject
    {
    }

    [TypeGuid("{69DFD166-C412-4F19-840E-2B34023B2A75}"),
    StorageVersion("3.5.11.0")]
    internal class POULocObject : GenericObject2, IPOULocObject
    {
        private IMetaObject _metaObject;
        private POULocObjectHelper _Helper;
        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
        /// <summary>
        /// The node list is the field that carries the serialization and duplication attributes,
        /// with the same storage version as the class.
        /// </summary>
        [DefaultSerialization("_liCodeLocationChangedNodes"), 
            StorageVersion("3.5.11.0"),
            DefaultDuplication(DuplicationMethod.Shallow)]
        private LList<POUCodeLocTreeTableNode> _liCodeLocationChangedNodes = new LList<POUCodeLocTreeTableNode>();
        private Guid _DeviceGuid = Guid.Empty;

        /// <summary>
        /// Fixed namespace returned by Namespace and shared by all instances.
        /// </summary>
        private static readonly Guid GUID_POUNAMESPACE = new Guid("{296941E6-0478-460D-91AB-DC7A64B5EB2A}");

        public POULocObject()
        {
            _Helper = POULocObjectHelper.Singleton;
        }

        #region GenericObject2 Members
        public IMetaObject MetaObject
        {
            get
            {
                return _metaObject;
            }
            set
            {
                _metaObject = value;
            }
        }

        public Guid Namespace
        {
            get
            {
                return GUID_POUNAMESPACE;
            }
        }

        public bool CheckName(string stName)
        {
            return Common.CheckIdentifier(stName);
        }

        public bool CanRename
        {
            get 
            {
                // CheckName still validates identifiers through Common, but renaming itself is
                // refused.
                return false;
            }
        }

        public void HandleRenamed()
        {
        }

        public string GetPositionText(long nPosition)
        {
            // No text positions or searchable content are offered, so both lookups return null.
            return null;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return null;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get 
            {
                // A new empty array is returned on each call, never null.
                return new IEmbeddedObject[0];
            }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get 
            { 
                // Each instance has its own generator, created with the object.
                return _idGen;
            }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return Common.AcceptsParentObject(parentObject);
        }

        public bool AcceptsChildObject(Type childObjectType)
        {
            return Common.AcceptsChildObject(childObjectType);
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationships(parentObject, childObjects);
        }

        public void SetLocationChangedNodes(Guid DeviceGuid, LList<POUCodeLocTreeTableNode> liNodes)
        {
            // Replaces the stored list contents rather than the list instance, so earlier
            // references see the new contents. The nodes are copied first, because liNodes may be that list.
            POUCodeLocTreeTableNode[] aNodes = liNodes.ToArray();
            _liCodeLocationChangedNodes.Clear();
            _liCodeLocationChangedNodes.AddRange(aNodes);
            _DeviceGuid = DeviceGuid;
            return;
        }

        /// <summary>
        /// Liefert eine Liste von POUCodeLocTreeTableNode-Objekten
        /// </summary>
        public LList<POUCodeLocTreeTableNode> GetLocationChangedNodes(Guid DeviceGuid)
        {
            _DeviceGuid = DeviceGuid;
            // Returns the stored list itself, not a copy, so any change the caller makes alters
            // this object's content directly; calling it also overwrites the remembered device
            // guid.
            return _liCodeLocationChangedNodes;
        }

        #endregion
    }
}
