/*
 * Supplies memory allocation decisions for the embedded runtime during compilation. Code placement
 * is delegated to the POU location helper only when the compiled application has a location
 * object; function pointers, subsequent global lists, variables and virtual function tables keep
 * the default flags. The global code reserve adds up the bytes of an application header: fixed
 * fields, ASCII project texts, per-area entries, entry points, external references and
 * register-in-runtime functions, with variable-length parts padded to 4-byte boundaries. Location
 * messages are cleared before each allocation pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.ResourceMgr;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;
using System.IO;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceDatabase;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
    [TypeGuid("{1CBEF7A1-908E-43D3-B3B6-6A7BC46461F6}")]
    class MemoryAllocationCallback : IMemoryAllocationCallback, IMemoryAllocationCallbackEmbedded
    {
        public MemoryAllocationCallback()
		{
		}

        #region IMemoryAllocationCallbackEmbedded Member

        public DataSegmentFlags GetDataSegmentFlagForCode(ICompiledPOU4 cpou, ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            // Without a location object for the application, the default is returned and the
            // helper is never touched.
            IMetaObjectStub pouLocMOS = Helper.GetPOUCodeLocMOSByAppGuid(comcon.ApplicationGuid);
            if (pouLocMOS == null)
            {
                return dsDefault;
            }

            return POULocObjectHelper.Singleton.GetDataSegmentFlagForCode(sign, comcon, dsDefault);
        }

        public DataSegmentFlags GetDataSegmentFlagForFunctionPointer(ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            return dsDefault;
        }

        public DataSegmentFlags GetDataSegmentFlagForGVLSubsequent(ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            return dsDefault;
        }

        public DataSegmentFlags GetDataSegmentFlagForVariable(IVariable3 var, ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            return dsDefault;
        }

        public DataSegmentFlags GetDataSegmentFlagForVirtualFunctionTable(ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault)
        {
            return dsDefault;
        }
        public int GlobalCodeReserve(ICompileContext12 comcon)
        {
            // Running byte total that is returned at the end, including whatever was added before
            // any exception.
            int nMemoryReserve = 0;

            //Hack-Workaround, makes the app compileable for V3.5.13 out of the box.
            int nFileHeader = 0;
            #region Hack-Workaround for V3.5.13

            // Without a device for the application, the header padding step is skipped.
            IDeviceObject device = Helper.GetDeviceObjectByAnyGuid(comcon.ApplicationGuid);
            if (device != null)
            {
                ITargetSettingsManager targetSettingsMgr = APEnvironment.TargetSettingsMgr;
                // Both settings are read from the target settings of the device that owns the
                // application.
                ITargetSettings targetsettings = targetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);

                //RuntimeVersion
                string stRuntimeVersion = LocalTargetSettings.RuntimeVersion.GetStringValue(targetsettings);

                //Codesegment file header size
                int nCodeSegmentHeaderSize = LocalTargetSettings.CodeSegmentHeaderSize.GetIntValue(targetsettings);

                System.Version runtimeVersion = new Version();

                // An unreadable version string falls back to 3.5.13, which is below the threshold,
                // so no header padding is added.
                try
                {
                    runtimeVersion = new Version(stRuntimeVersion);
                }
                catch
                {
                    runtimeVersion = new Version(3, 5, 13, 0);
                }

                if (runtimeVersion >= new Version(3, 5, 14, 0))
                {
                    // Pads the segment header up to 112 bytes; for example a configured header
                    // size of 80 adds 32 bytes, while a size of 112 or more adds nothing.
                    if (nCodeSegmentHeaderSize < 112)
                    {
                        nFileHeader = 112 - nCodeSegmentHeaderSize;
                    }
                    nMemoryReserve += nFileHeader;
                }
            }
            #endregion

            try
            {
                //Application information
                nMemoryReserve += 16;

                //codeAreaStart + uiCodeAreaSize                    (8 byte)
                //globalDataAreaStart + uiGlobalDataAreaSize        (8 byte)
                nMemoryReserve += 16;

                //Application name
                nMemoryReserve += ASCIIEncoding.ASCII.GetByteCount("Application") + 1;
                // The name counts 11 ASCII characters plus a terminator; aligning here also
                // absorbs an odd padding amount from the header step.
                AlignAreaReserve(ref nMemoryReserve);

                //Project name
                string stProjectName;
                string stVersion;
                string stAuthor;
                string stDescription;
                string stProfile;
                uint nLastModification;
                // Fills the texts from application and project information; GetApplicationInfo
                // holds the fallback order.
                GetApplicationInfo(comcon.ApplicationGuid, out stProjectName, out stVersion, out stAuthor, out stDescription, out stProfile, out nLastModification);


                byte[] aBytes = System.Text.Encoding.ASCII.GetBytes(stProjectName);
                // Each text counts at most 254 bytes and is then rounded up to a multiple of 4, so
                // a 10-byte name takes 12.
                nMemoryReserve += Math.Min(aBytes.Length, 254);
                AlignAreaReserve(ref nMemoryReserve);


                aBytes = System.Text.Encoding.ASCII.GetBytes(stAuthor);
                nMemoryReserve += Math.Min(aBytes.Length, 254);
                AlignAreaReserve(ref nMemoryReserve);

                aBytes = System.Text.Encoding.ASCII.GetBytes(stVersion);
                nMemoryReserve += Math.Min(aBytes.Length, 254);
                AlignAreaReserve(ref nMemoryReserve);

                aBytes = System.Text.Encoding.ASCII.GetBytes(stDescription);
                nMemoryReserve += Math.Min(aBytes.Length, 254);
                AlignAreaReserve(ref nMemoryReserve);

                aBytes = System.Text.Encoding.ASCII.GetBytes(stProfile);
                nMemoryReserve += Math.Min(aBytes.Length, 254);
                AlignAreaReserve(ref nMemoryReserve);

                nMemoryReserve += 4;


                //Start of the memory areas
                int nAreaCount = comcon.GetDataManager().AreaCount;
                // Three 4-byte values per memory area; with 5 areas this adds 60 bytes.
                nMemoryReserve += (nAreaCount * (3 * 4));

                //sysInitBspAfterBoot()
                nMemoryReserve += 8;

                //uiInitForExternalRefsEntriesCount;
                nMemoryReserve += 8;

                //__OpShmUserInitForExternalRef
                nMemoryReserve += 8;

                //uiCodeInterfaceSignatureChangedPreparationEntriesCount;
                nMemoryReserve += 8;

                //__OpShmUserPreCodeRelocChanged;
                nMemoryReserve += 8;

                //uiCodeInterfaceSignatureChangedExecutionEntriesCount;
                nMemoryReserve += 8;

                //__OpShmUserPostCodeRelocChanged;
                nMemoryReserve += 8;

                #region External References
                //External references
                IExternalReference[] erExternalReferences = APEnvironment.LanguageModelMgr.GetExternalReferences(comcon, true);
                // Per external reference: four 4-byte values, a 2-byte relocation type and the
                // zero-terminated name, then alignment; a 3-character name gives 16 + 2 + 4 = 22,
                // padded to 24 when the running total was aligned.
                for(int a=0; a<erExternalReferences.Length; a++)
                {
                        //address (absoute external reference)
                        nMemoryReserve += sizeof(UInt32);
                        //guard (absoutel external reference)
                        nMemoryReserve += sizeof(UInt32);
                        //usage (absoutel external reference)
                        nMemoryReserve += sizeof(UInt32);
                        //System flags
                        nMemoryReserve += sizeof(UInt32);

                        //Spezifischer Typ des Relocation
                        nMemoryReserve += sizeof(UInt16);

                        //String referencename name (OpSegmentSizeForString_new)
                        nMemoryReserve += erExternalReferences[a].Name.Length + 1;
                        AlignAreaReserve(ref nMemoryReserve);
                }
                #endregion

                #region Initialisierungsfunktionen (RegisterInRuntime)
                //Initialisierungsfunktionen
                ISignature[] aRegisterInRuntimeFunctions = GetRegisterInRuntimeFunctions(comcon);
                // Per function: an 8-byte pointer and three 4-byte values, then the
                // zero-terminated name qualified by its library path; an unqualified 4-character
                // name gives 20 + 5 = 25, padded to 28.
                for (int i = 0; i < aRegisterInRuntimeFunctions.Length; i++)
                {
                    //pfcn (EntryFunction * pfcn)
                    nMemoryReserve += sizeof(UInt64);

                    //sysExceptLoc__VALIDFLAG
                    nMemoryReserve += sizeof(UInt32);

                    //description(function name)
                    nMemoryReserve += sizeof(UInt32);

                    //stack_size (set by validate, not used for 8086)
                    nMemoryReserve += sizeof(UInt32);

                    //__OpSegmentSignatueStr
                    ISignature sign = aRegisterInRuntimeFunctions[i];
                    string stSignName = sign.OrgName;

                    if (!string.IsNullOrEmpty(sign.LibraryPath))
                    {
                        stSignName = sign.LibraryPath + "." + stSignName;
                    }

                    nMemoryReserve += stSignName.Length + 1;

                    AlignAreaReserve(ref nMemoryReserve);
                }
                #endregion

                // One further 4-byte value per memory area.
                nMemoryReserve += (nAreaCount * (1 * 4));


                IMetaObjectStub pouLocMOS = Helper.GetPOUCodeLocMOSByAppGuid(comcon.ApplicationGuid);
                IEditorView[] views = APEnvironment.Engine.Frame.GetEditorViews(pouLocMOS);
                // The location editor is reloaded only when exactly one view of the location
                // object is open and it is that editor.
                if (views.Length == 1 && views[0].Editor is POUCodeLocEditor)
                {
                    views[0].Editor.Reload();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the summing early, so the partial total computed so far is
                // returned instead of failing the compile.
                ex.ToString();

            }

            return nMemoryReserve;
        }
        void AlignAreaReserve(ref int AreaReserve)
        {
            // Rounds up to the next multiple of 4, for example 45 becomes 48; aligned values stay
            // unchanged.
            while (AreaReserve % 4 != 0)
            {
                AreaReserve = AreaReserve + 1;
            }
        }


        ISignature[] GetRegisterInRuntimeFunctions(ICompileContext12 comcon)
        {
            LList<ISignature> lnSigns = new LList<ISignature>();

            // Keeps every signature of the compile context that carries the register-in-runtime
            // attribute, in enumeration order.
            foreach (ISignature sign in comcon.AllSignatures)
            {
                if (sign.HasAttribute(Constants.SignatureAttribute_RegisterInRuntime))
                {
                    lnSigns.Add(sign);
                }
            }

            return lnSigns.ToArray();
        }


        void GetApplicationInfo(Guid guidApplication, out string stProjectName, out string stVersion, out string stAuthor, out string stDescription, out string stProfile, out uint nLastModification)
        {
            stProjectName = null;
            stVersion = null;
            stAuthor = null;
            stDescription = null;
            stProfile = null;
            nLastModification = 0;

            if (APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                // The project name is the project file name without its extension.
                stProjectName = Path.GetFileNameWithoutExtension(APEnvironment.Engine.Projects.PrimaryProject.Path);

                IApplicationInfoObjectProperty appInfo = null;
                if (APEnvironment.ObjectMgr.ExistsObject(APEnvironment.Engine.Projects.PrimaryProject.Handle, guidApplication))
                {
                    appInfo = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, guidApplication).GetProperty(Constants.GUID_APPLICATIONINFOOBJECTPROPERTY) as IApplicationInfoObjectProperty;
                }

                IProjectInfoObject obj = GetProjectInfoObject(APEnvironment.Engine.Projects.PrimaryProject.Handle);

                // Values from the application's own info property come first; project info fills
                // only those still null, and a value that is not a string counts as absent.
                if (appInfo != null)
                {
                    if (appInfo.ContainsValue("Version"))
                    {
                        stVersion = appInfo.GetValue("Version") as string;
                    }
                    if (appInfo.ContainsValue("Author"))
                    {
                        stAuthor = appInfo.GetValue("Author") as string;
                    }
                    if (appInfo.ContainsValue("Description"))
                    {
                        stDescription = appInfo.GetValue("Description") as string;
                    }
                }

                // The project version is stored as a version object and converted to text.
                if (stVersion == null && obj != null && obj.ContainsValue("Version"))
                {
                    IVersion version = obj.GetValue("Version") as IVersion;
                    if (version != null)
                    {
                        stVersion = version.ToString();
                    }
                }
                if (stAuthor == null && obj != null && obj.ContainsValue("Author"))
                {
                    stAuthor = obj.GetValue("Author") as string;
                }
                if (stDescription == null && obj != null && obj.ContainsValue("Description"))
                {
                    stDescription = obj.GetValue("Description") as string;
                }
                // Missing values become empty strings only when a primary project exists;
                // otherwise project name, version, author and description stay null.
                if (stVersion == null)
                {
                    stVersion = string.Empty;
                }
                if (stAuthor == null)
                {
                    stAuthor = string.Empty;
                }
                if (stDescription == null)
                {
                    stDescription = string.Empty;
                }
            }
            stProfile = APEnvironment.ProfileName;

            // Seconds elapsed since the Unix epoch, truncated to an unsigned integer.
            nLastModification = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static IProjectInfoObject GetProjectInfoObject(int nProjectHandle)
        {
            // Any failure to read the project info object yields null, which the caller treats as
            // having no project values.
            try
            {
                return APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle, Constants.GUID_PROJECTINFOOBJECT).Object as IProjectInfoObject;
            }
            catch
            {
                return null;
            }
        }
        #region IMemoryAllocationCallback Member

        public void OnBeforeCodeAllocation(List<ICompiledPOU4> cpous, ICompileContext6 comcon)
        {
            // Location messages from an earlier pass are cleared before code is allocated.
            POULocationMessage.ClearMessages();
        }

        #endregion
        #endregion
    }
}
