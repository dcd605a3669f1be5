/*
 * Builds small projects, picks areas in the editor tree, rebuilds and checks where each unit's
 * code ends up and which "Global code reserve" size the build reports. Each test starts from a
 * fresh HostProject. The first build fills the editor so that locations can be chosen, and a
 * second build reads the chosen locations. The reserve tests vary target settings, project
 * information, external references and runtime-registered functions, and compare the exact byte
 * total. The last test checks that a build clears only the POU location messages.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    /// <summary>
    /// The rules of POULocObjectHelper.GetDataSegmentFlagForCode and MemoryAllocationCallback, seen in
    /// where the build places the code and what it reserves.
    /// </summary>
    public class CodePlacementTests
    {
        /// <summary>
        /// The rows apply in the order the name gives. FB_Init has its own row for area 0, which
        /// beats its library's area 1. __lib_init falls in the SystemPOUs group, area 2, instead of
        /// the library. Check is reached through the I_Lib interface row, area 2, although it has
        /// no library of its own. LibFunction and FB_Lib take the library's area 1. FB_Local
        /// matches no row and stays in area 0.
        /// </summary>
        [Fact]
        public void ExplicitRowComesBeforeSystemGroupBeforeInterfaceBeforeLibrary()
        {
            HostProject host = new HostProject();
            Signature fbLib = host.AddUnit("FB_Lib", Operator.FBType, null, HostProject.LIBRARY, 100);
            Signature init = host.AddUnit("FB_Init", Operator.Method, fbLib, HostProject.LIBRARY, 10);
            Signature itf = host.Program.AddSignature("I_Lib", Operator.Interface, null, HostProject.LIBRARY);
            Signature check = host.AddUnit("Check", Operator.Method, itf, "", 10);
            check.Flags = SignatureFlag.Protected;
            Signature libInit = host.AddUnit("__lib_init", Operator.Function, null, HostProject.LIBRARY, 10);
            Signature libFunction = host.AddUnit("LibFunction", Operator.Function, null, HostProject.LIBRARY, 10);
            Signature local = host.AddUnit("FB_Local", Operator.FBType, null, "", 10);
            // Building first is required, because before a build the tree holds only the
            // Application row and no rows can be chosen.
            IEditorView view = host.Open(host.AddPOULocation());
            host.Build();
            HostProject.ChooseLocation(view, HostProject.LIBRARY, "area_1");
            HostProject.ChooseLocation(view, "SystemPOUs", "area_2");
            HostProject.ChooseLocation(view, "I_Lib", "area_2");
            HostProject.ChooseLocation(view, "FB_Init", "area_0");

            host.Build();

            Assert.Equal(0, host.CurrentArea(init));
            Assert.Equal(2, host.CurrentArea(libInit));
            Assert.Equal(2, host.CurrentArea(check));
            Assert.Equal(1, host.CurrentArea(libFunction));
            Assert.Equal(1, host.CurrentArea(fbLib));
            Assert.Equal(0, host.CurrentArea(local));
        }

        /// <summary>
        /// The host editor's rows apply only to their own application, so FB_A of the second
        /// application, built on its own, stays in area 0. After the build places the host FB_A in
        /// area 2, the areas at indices 2 and 3 are dropped. That leaves no area_2, so both the
        /// FB_A row and the library row stop matching and their code falls back to area 0.
        /// </summary>
        [Fact]
        public void RowOfAnotherApplicationOrOutsideTheAreasIsNoMatch()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            Guid secondGuid = HostProject.Objects.AddObject(host.Project.Handle, host.FolderGuid, Guid.Empty, new ApplicationObject.ApplicationObject(), "Second");
            ApplicationProgram second = HostProject.Get<LanguageModelManager>().GetProgram(secondGuid);
            // The second application gets the same areas, so area_2 exists there too and only the
            // application differs.
            second.Areas.AddRange(host.Program.Areas);
            second.AddCodeUnit(second.AddSignature("FB_A", Operator.FBType), 200);
            IEditorView view = host.Open(host.AddPOULocation());
            host.Build();
            HostProject.ChooseLocation(view, "FB_A", "area_2");
            HostProject.ChooseLocation(view, HostProject.LIBRARY, "area_2");

            // Code generation runs for the second application alone. Its single compiled POU reads
            // area 0 despite the FB_A row chosen in the host editor.
            HostProject.Get<LanguageModelManager>().GenerateCode(secondGuid, false, false);
            ICompileContext12 secondContext = (ICompileContext12)HostProject.Get<LanguageModelManager>().GetCompileContext(secondGuid);
            Assert.Equal(0, secondContext.GetCompiledPOUsToCompileEx().Single().CompiledCode.Location.Area);

            host.Build();
            Assert.Equal(2, host.CurrentArea(host.FB_A));
            host.Program.Areas.RemoveRange(2, 2);
            host.Build();
            Assert.Equal(0, host.CurrentArea(host.FB_A));
            Assert.Equal(0, host.CurrentArea(host.FB_Lib));
        }

        [Theory]
        [InlineData("3.5.14.0", "100", 200)]
        [InlineData("3.5.15.0", "112", 188)]
        [InlineData("3.5.13.9", "100", 188)]
        [InlineData("V3.5", "100", 188)]
        public void ReserveAddsTheHeaderPaddingFromRuntime3514(string stRuntimeVersion, string stHeaderSize, int nReserve)
        {
            HostProject host = new HostProject();
            host.TargetSettings.Values["runtime_identification\\version"] = stRuntimeVersion;
            host.TargetSettings.Values["memory-layout\\code-segment-header-size"] = stHeaderSize;

            host.Build();

            // 32 + "Application\0" 12 + "Test" 4 + profile "ElreVia V3.5.14" 15 + 1 + 4 + 4 areas * 16 + 7 * 8
            Assert.Equal(new string[] { "Global code reserve: " + nReserve + " bytes" }, HostProject.MessageTexts(BuildMessageCategory.Singleton));
        }

        /// <summary>
        /// Project information supplies Author "Somebody else" and a 300-character description, but
        /// the application's own Author "Ann" is counted instead. The description is cut to 254
        /// characters and, with 2 more bytes, takes 256, so the total is 188 + 4 + 256 = 448.
        /// </summary>
        [Fact]
        public void ReserveCapsAndAlignsTheInfoStringsAndTheApplicationInfoComesFirst()
        {
            HostProject host = new HostProject();
            ProjectInfoObject.ProjectInfoObject info = new ProjectInfoObject.ProjectInfoObject();
            info.Values["Author"] = "Somebody else";
            info.Values["Description"] = new string('d', 300);
            HostProject.Objects.AddObject(host.Project.Handle, Guid.Empty, Constants.GUID_PROJECTINFOOBJECT, info, "Project Information");
            ApplicationObject.ApplicationInfoProperty appInfo = new ApplicationObject.ApplicationInfoProperty();
            appInfo.Values["Author"] = "Ann";
            HostProject.Objects.SetProperty(host.Project.Handle, host.ApplicationGuid, Constants.GUID_APPLICATIONINFOOBJECTPROPERTY, appInfo);

            host.Build();

            // 188 + "Ann" 3 + 1 + description 254 + 2
            Assert.Equal(new string[] { "Global code reserve: 448 bytes" }, HostProject.MessageTexts(BuildMessageCategory.Singleton));
        }

        /// <summary>
        /// The entries for "Ab", "Init" and "Lib.Foo" come to 24, 28 and 28 bytes, each a multiple
        /// of four, so the total is 188 + 80 = 268. Foo is counted under its library-qualified name
        /// "Lib.Foo".
        /// </summary>
        [Fact]
        public void ReserveCountsExternalReferencesAndRegisterInRuntimeFunctions()
        {
            HostProject host = new HostProject();
            host.Program.ExternalReferences.Add("Ab");
            host.Program.AddSignature("Init", Operator.Function).Attributes.Add("register_in_runtime");
            host.Program.AddSignature("Foo", Operator.Function, null, "Lib").Attributes.Add("register_in_runtime");

            host.Build();

            // 188 + "Ab": 18 + 3 + 3, "Init": 20 + 5 + 3, "Lib.Foo": 20 + 8
            Assert.Equal(new string[] { "Global code reserve: 268 bytes" }, HostProject.MessageTexts(BuildMessageCategory.Singleton));
        }

        /// <summary>
        /// Opening the editor before any build leaves a POU location message. The build must remove
        /// it, while the message in a separate category survives.
        /// </summary>
        [Fact]
        public void BuildClearsOnlyThePOULocationMessages()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            host.Open(host.AddPOULocation());
            HostMessageCategory other = new HostMessageCategory();
            HostProject.Messages.AddMessage(other, new HostMessage("kept", Severity.Error));
            Assert.NotEmpty(HostProject.MessageTexts(POULocationMessageCategory.Singleton));

            host.Build();

            Assert.Empty(HostProject.MessageTexts(POULocationMessageCategory.Singleton));
            Assert.Equal(new string[] { "kept" }, HostProject.MessageTexts(other));
        }

        /// <summary>
        /// Gives the "kept" message a category of its own, outside the POU location category.
        /// </summary>
        private class HostMessageCategory : IMessageCategory
        {
            public string Text
            {
                get { return "Other"; }
            }
        }
    }
}
