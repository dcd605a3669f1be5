/*
 * Describes the POU location object type to the object framework: it supplies display texts, icons
 * and the type to instantiate, and creates new instances that need no arguments. Name, description
 * and base name all come from one resource string, and the large icon reuses the small one. No
 * wizard page, name control or embedded types are offered. Placement under a parent is delegated
 * to the shared rule, so the object can only be added beneath a device.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    [TypeGuid("{94683793-648F-4414-B4B7-3DEFCAE8E700}")]
    internal class POULocObjectFactory : IObjectFactory
    {

        /// <summary>
        /// Fixed namespace identifier, handed out unchanged by the Namespace property.
        /// </summary>
        private static readonly Guid GUID_POUNAMESPACE = new Guid("{296941E6-0478-460D-91AB-DC7A64B5EB2A}");

        public Guid Namespace
        {
            get
            {
                return GUID_POUNAMESPACE;
            }
        }

        public string Name
        {
            get
            {
                return PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULocObject_Name;
            }
        }

        public string Description
        {
            get
            {
                return PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULocObject_Name;
            }
        }

        public Icon SmallIcon
        {
            get
            {
                // Resolved by its full resource name, relative to the type of this factory.
                return APEnvironment.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULoc_Small.ico");
            }
        }

        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public System.Windows.Forms.Control WizardPage
        {
            get { return null; }
        }

        public System.Windows.Forms.Control ObjectNameControl
        {
            get { return null; }
        }

        public string ObjectBaseName
        {
            get
            {
                return PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULocObject_Name;
            }
        }

        public IObject Create()
        {
            return new POULocObject();
        }

        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {

        }

        /// <summary>
        /// Batch arguments are ignored; the result is the same as the parameterless overload.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return this.Create();
        }

        public Type ObjectType
        {
            get { return typeof(POULocObject); }
        }

        public Type[] EmbeddedObjectTypes
        {
            // An empty array, so no embedded object types are declared.
            get { return new Type[0] { }; }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            // True only for a non-null parent that implements the device object interface.
            return Common.AcceptsParentObject(parentObject);

        }
    }
}
