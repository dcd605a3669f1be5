/*
 * Answers placement questions for objects of this extension: they accept no children and may only
 * sit under a parent that implements the device object interface. A name check runs the text
 * through the language model scanner to see whether it yields an identifier token. A separate
 * generator class routes each unique id operation through an explicit interface member straight to
 * its base generator.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.ResourceMgr;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceDatabase;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    internal abstract class Common
    {
        #region IObjectFactoryEx32 implementation
        /// <summary>
        /// Returns false for every type, so objects of this extension never take children.
        /// </summary>
        public static bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }
        public static bool AcceptsParentObject(IObject parentObject)
        {
            // The interface is tested by its full type name, so a null parent or any parent that
            // is not a device is rejected.
            if ((parentObject != null) && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).FullName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns 0 when the parent is null or is a device, and -1 otherwise; the child array is
        /// never inspected.
        /// </summary>
        public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
            {   
                string strDevice = typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).FullName;
                if (ReflectionHelper.CheckImplementsInterface(parentObject, strDevice))
                {
                   return 0;
                }
            }
            else
            {
                return 0;
            }
            return -1;
        }
        #endregion
        
        internal static bool CheckIdentifier(string stName)
        {
            IToken token;
            // True when the scanner reports a match result above zero for an identifier token in
            // the given text.
            return APEnvironment.LanguageModelMgr.CreateScanner(stName, true, true, true, true).Match(TokenType.Identifier, true, out token) > 0;
        }
    }

    /// <summary>
    /// Each explicit interface member forwards its arguments unchanged to the inherited method of
    /// the same name.
    /// </summary>
    internal class LocalUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool bMarkAsUsed)
		{
			return base.GetNext(bMarkAsUsed);
		}

		void IUniqueIdGenerator.Use(long nId)
		{
			base.Use(nId);
		}

		bool IUniqueIdGenerator.IsUsed(long nId)
		{
			return base.IsUsed(nId);
		}

		void IUniqueIdGenerator.RestoreFromString(string st)
		{
			base.RestoreFromString(st);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}
	}
}
