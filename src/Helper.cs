/*
 * Static lookups over the primary project's object tree and over compiler signatures. Object
 * helpers resolve stubs by following ParentObjectGuid links: the root of that chain is treated as
 * the device, and applications are expected exactly two levels below it. Signature helpers walk
 * ParentSignatureId links to build '::'-joined name paths and to find the nearest library path.
 * Every project-object lookup catches all exceptions and falls back to null, Guid.Empty, an empty
 * string or a partial list, so callers must check results instead of expecting exceptions.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    /// <summary>
    /// Stateless: every member is static and reads the primary project fresh on each call, and
    /// SIGNATURE_PATH_SEPARATOR is the one separator used for both signature name paths and the
    /// library-path prefix.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Path separator of the signature names
        /// </summary>
        public static readonly string SIGNATURE_PATH_SEPARATOR = "::";

        /// <summary>
        /// Liefert die Referenz auf das Device-Objekt (ggf null) über alle Subobjekte
        /// (ProjectInfoObject, MemorysSettingsObject,...)
        /// </summary>
        public static IDeviceObject GetDeviceObjectByAnyGuid(Guid anyguid)
        {
            try
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    // The guid is first reduced to the root of its parent chain, so passing any
                    // object below the device, such as an application, still yields the device; if
                    // that root is not an IDeviceObject, the cast gives null.
                    Guid DeviceGuid = Helper.GetDeviceGuid(nProjectHandle, anyguid);
                    return GetDeviceObjectByMO(DeviceGuid);
                    
                }
            }
            catch
            {
            }
            // Reached when no primary project is open or after any exception in the lookup.
            return null;
        }

        /// <summary>
        /// Liefert das Device-Objekt auf MO-Guid des Geräts (ggf null)
        /// </summary>
        public static IDeviceObject GetDeviceObjectByMO(Guid DeviceGuid)
        {
            try
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, DeviceGuid);
                    // If GetObjectToRead returns null, dereferencing mo throws and the catch turns
                    // that into a null result, the same as for an object that is not a device.
                    return mo.Object as IDeviceObject;
                }
            }
            catch
            {
            }
            return null;
        }
                /// <summary>
        /// Liefert eine Liste der Stubs mit liegenbedem Devie-Guid
        /// </summary>
        public static List<IMetaObjectStub> GetAllApplicationsByDeviceMO(Guid DeviceGuid)
        {
            // Created before the try so that items found before an exception are still returned;
            // the result is never null, only possibly empty.
            List<IMetaObjectStub> result = new List<IMetaObjectStub>();
            try
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    // Full scan of every object in the project, with one stub lookup per object
                    // plus up to two more for its ancestors, so the cost grows with project size.
                    IGuidList objList = APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle);
                    foreach (Guid obj in objList)//---alle Objekt ID's im Projekt
                    {
                        IMetaObjectStub metaStubAppl = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, obj);
                        if (metaStubAppl != null)
                        {
                            if (Guid.Empty != metaStubAppl.ParentObjectGuid)
                            {
                                // Parent of the candidate; the expected layout has the application
                                // below an intermediate object, which in turn sits below the
                                // device.
                                IMetaObjectStub metaStubLang = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaStubAppl.ParentObjectGuid);
                                if (metaStubLang != null)
                                {
                                    if (Guid.Empty != metaStubLang.ParentObjectGuid)
                                    {
                                        IMetaObjectStub metaStubDev = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaStubLang.ParentObjectGuid);
                                        if (metaStubDev != null)
                                        {
                                            // Matches only when the candidate's type implements
                                            // IApplicationObject and its grandparent is the given
                                            // device. Example: device D > X > application A adds
                                            // A, while D > A or D > X > Y > A does not.
                                            if (typeof(IApplicationObject).IsAssignableFrom(metaStubAppl.ObjectType) && metaStubDev.ObjectGuid == DeviceGuid)
                                                result.Add(metaStubAppl);
                                        }
                                    }//if(guidParent != Guid.Empty)
                                }
                            }//if(guidParent != Guid.Empty)
                        }
                    }//foreach (Guid obj in objList)
                }//if (proj != null)
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Liefert die Guid des Geräteobjekts (ggf. Guid.Empty)
        /// </summary>
        public static Guid GetDeviceGuid(int nProjectHandle, Guid AnySubObjectGuid)
        {
            // Stays Guid.Empty if the start stub or any ancestor stub cannot be resolved, because
            // the resulting exception is caught.
            Guid result = Guid.Empty;
            try
            {
                IMetaObjectStub metaStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, AnySubObjectGuid);
                // Climbs until an object has no parent and returns that root even if it is not a
                // device; this relies on the parent links forming a finite chain.
                while (metaStub.ParentObjectGuid != Guid.Empty)
                {
                    metaStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaStub.ParentObjectGuid);
                }
                result = metaStub.ObjectGuid;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Liefert zur AnwendungsGuid den Stub des POULocObject im Gerät (ggf null)
        /// </summary>
        public static IMetaObjectStub GetPOUCodeLocMOSByAppGuid(Guid AppGuid)
        {
            IMetaObjectStub retMos = null;
            try
            {
                // With no primary project open, reading Handle throws and the catch yields null.
                IMetaObjectStub metaStubAppl = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, AppGuid);
                if (metaStubAppl != null)
                {
                    IMetaObjectStub metaStubLang = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, metaStubAppl.ParentObjectGuid);
                    if (metaStubLang != null)
                    {
                        // The application's grandparent is taken as the device, the same two-level
                        // layout that GetAllApplicationsByDeviceMO expects.
                        IMetaObjectStub metaStubDev = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, metaStubLang.ParentObjectGuid);
                        if (metaStubDev != null)
                        {
                            IGuidList objList = APEnvironment.ObjectMgr.GetAllObjects(APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            foreach (Guid obj in objList)//---alle Objekt ID's im Projekt
                            {
                                IMetaObjectStub metaStubPouCodeLoc = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, obj);
                                if (metaStubPouCodeLoc != null)
                                {
                                    // The location object must be a direct child of that device
                                    // and is matched by type name, not by type, so any type named
                                    // POULocObject matches.
                                    bool bAppLayerFound = metaStubPouCodeLoc.ParentObjectGuid == metaStubDev.ObjectGuid;
                                    if (bAppLayerFound && metaStubPouCodeLoc.ObjectType.Name == "POULocObject")
                                    {
                                        retMos = metaStubPouCodeLoc;
                                        // Stops at the first match in project object order; any
                                        // further matches are ignored.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return retMos;
        }
        /// <summary>
        /// Liefert den Applikationsnamen bei gegebener Guid (bei GUid.Empty "")
        /// </summary>
        public static string GetApplicationName(Guid appGuid)
        {
            // Returned unchanged when no project is open, the object is missing or the lookup
            // throws.
            string strRes = "";
            try
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    IMetaObject metaObj = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, appGuid);
                    if(metaObj != null)
                    {
                        strRes = metaObj.Name;
                    }
                }
            }
            catch
            {
            }
            return strRes;
        }

        /// <summary>
        /// Liefert den Gerätenamen bei gegebener Guid des Subobjekts im Gerät (bei GUid.Empty "")
        /// </summary>
        public static string GetDeviceName(Guid appGuid)
        {
            string strRes = "";
            try
            {
                if (APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    int nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    // Uses the root of the parent chain, so any object inside a device gives the
                    // device's name; if the chain cannot be resolved, the lookup runs with
                    // Guid.Empty.
                    Guid deviceGuid = Helper.GetDeviceGuid(nProjectHandle, appGuid);
                    IMetaObject metaObj = APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, deviceGuid);
                    if (metaObj != null)
                    {
                        strRes = metaObj.Name;
                    }
                }
            }
            catch
            {
            }
            return strRes;
        }

        /// <summary>
        /// Returns library name and vendor of the given library display name
        /// </summary>
        public static string ExtractLibraryNameVendor(string libPath)
        {
            // use ILibraryLoader3 to extract the vendor and the library name.
            string strVendor, strTitle, strVersion;
            // Only title and vendor are used and the parsed version is discarded, so libraries
            // that differ only in version give the same "Title (Vendor)" string.
            APEnvironment.LibraryLoader.ParseDisplayName(libPath, out strTitle, out strVersion, out strVendor);
            return String.Format("{0} ({1})", strTitle, strVendor);
        }

        /// <summary>
        /// Liefert die Namen der Parent-Signaturen in einer Liste
        /// </summary>
        public static LList<string> GetSignatureParentNames(ICompileContext cc, ISignature sign)
        {
            // Missing input gives null rather than an empty list.
            if ((sign == null) || (cc == null))
            {
                return null;
            }
            else
            {
                LList<string> lstSigNames = new LList<string>();
                lstSigNames.Add(sign.Name);

                // Follows ParentSignatureId links until the compile context returns no signature;
                // there is no depth limit, so the chain must end.
                ISignature parentSign = cc.GetSignatureById(sign.ParentSignatureId);
                while (parentSign != null)
                {
                    lstSigNames.Add(parentSign.Name);
                    parentSign = cc.GetSignatureById(parentSign.ParentSignatureId);
                }

                // Names were collected innermost first, and reversing puts the outermost ancestor
                // first. Example: signature M, whose parent is FB, whose parent is NS, collects
                // [M, FB, NS] and returns [NS, FB, M].
                lstSigNames.Reverse();

                return lstSigNames;
            }
        }
        /// <summary>
        /// Liefert den den langen Namen der Signatur 
        /// </summary>
        public static string GetLongSignatureName(Guid guidApp, ISignature sign)
        {
            // Resolves the application's compile context; if that is null, the overload returns
            // null.
            return GetLongSignatureName(APEnvironment.LanguageModelMgr.GetCompileContext(guidApp), sign);
        }

        /// <summary>
        /// Liefert den den langen Namen der Signatur 
        /// </summary>
        public static string GetLongSignatureName(ICompileContext cc, ISignature sign)
        {
            if ((cc == null) || (sign == null))
            {
                return null;
            }
            else
            {
                string strSignatureName = "";
                LList<string> lstSignParentNames = GetSignatureParentNames(cc, sign);
                if (lstSignParentNames != null)
                {
                    // Example: [NS, FB, M] becomes "NS::FB::M", and a signature without a parent
                    // gives just its own name.
                    strSignatureName = String.Join(SIGNATURE_PATH_SEPARATOR, lstSignParentNames);
                }
                return strSignatureName;
            }
        }

        /// <summary>
        /// Liefert die probjektübergreifend Signaturpfadnamen zu 
        /// vorgegebenen Signatur
        /// </summary>
        public static string GetSignatureIdentifyableName(Guid appGuid, ISignature sign)
        {
            return GetSignatureIdentifyableName(APEnvironment.LanguageModelMgr.GetCompileContext(appGuid), sign);
        }

        /// <summary>
        /// Liefert die probjektübergreifend Signaturpfadnamen zu 
        /// vorgegebenen Signatur
        /// </summary>
        public static string GetSignatureIdentifyableName(ICompileContext cc, ISignature sign)
        {
            // Prefixes the long name with its library path, giving a name that can be compared
            // across projects.
            string longSigName = GetLongSignatureName(cc, sign);
            string longLibPath = GetSignatureLongLibraryPath(cc, sign);
            return GetSignatureIdentifyableName(longLibPath, longSigName);
        }

        /// <summary>
        /// Liefert die probjektübergreifend Signaturpfadnamen zu 
        /// vorgegebenen Signatur
        /// </summary>
        public static string GetSignatureIdentifyableName(string longLibraryPath, string longName)
        {
            // String.Join treats null entries as empty. A local signature with path "" and name
            // "NS::FB::M" gives "::NS::FB::M", and a library signature gives "LibPath::NS::FB::M".
            return String.Join(SIGNATURE_PATH_SEPARATOR, new String[] { longLibraryPath, longName });
        }

        /// <summary>
        /// Liefert den Bibliothekspfad der Signatur.
        /// Ist Signatur lokal, dann Empty-String
        /// </summary>
        public static string GetSignatureLongLibraryPath(Guid guidApp, ISignature sign)
        {
            return GetSignatureLongLibraryPath(APEnvironment.LanguageModelMgr.GetCompileContext(guidApp), sign);
        }

        /// <summary>
        /// Liefert den Bibliothekspfad der Signatur.
        /// Ist Signatur lokal, dann Empty-String
        /// </summary>
        public static string GetSignatureLongLibraryPath(ICompileContext cc, ISignature sign)
        {
            if ((sign == null) || (cc == null))
            {
                return null;
            }

            // Delegates, so the path comes from the nearest signature in the parent chain that has
            // one.
            return GetSignatureLibraryPath(cc, sign);
        }


        /// <summary>
        /// Liefert die Bibliothek in der die Signatur definiert ist.
        /// Ist die Signatur lokal, dann wird "" geliefert.
        /// </summary>
        public static string GetSignatureLibraryPath(ICompileContext cc, ISignature sign)
        {
            if ((sign == null) || (cc == null))
            {
                return null;
            }

            // The signature's own library path wins. Otherwise the nearest ancestor with a
            // non-empty path is used, so a nested signature inherits its enclosing library.
            if (!String.IsNullOrEmpty(sign.LibraryPath))
            {
                return sign.LibraryPath;
            }
            else
            {
                ISignature parentSign = cc.GetSignatureById(sign.ParentSignatureId);
                while (parentSign != null)
                {
                    if (!String.IsNullOrEmpty(parentSign.LibraryPath))
                    {
                        return parentSign.LibraryPath;
                    }
                    parentSign = cc.GetSignatureById(parentSign.ParentSignatureId);
                }
            }
            // An empty string, not null, marks a local signature; GetFullSignatureDisplayName
            // depends on comparing against "".
            return "";
        }

        /// <summary>
        /// Liefert den vollständigen Signaturnamen in der Form
        /// "Langer Signaturname (Bibliothekspfad)" zurück,
        /// falls Signatur lokal, dann ohne Bibliothek
        /// </summary>
        public static string GetFullSignatureDisplayName(ICompileContext cc, ISignature sign)
        {
            if ((sign == null) || (cc == null))
            {
                return null;
            }

            string signatureName = GetLongSignatureName(cc, sign);
            string libName = GetSignatureLibraryPath(cc, sign);

            // Example: "NS::FB::M" defined in library L gives "NS::FB::M (L)", and a local one
            // gives "NS::FB::M" unchanged.
            if (libName == "")
            {
                return signatureName;
            }
            else
            {
                return String.Format("{0} ({1})", signatureName, libName);
            }
        }


    }
}
