/*
 * Exercises the editor tree's rules on a built HostProject: which units get a row, how code sizes
 * roll up, how stored rows are checked against the compiled code on each reload, and how a chosen
 * location spreads from a row to its methods. Reload checks are observed through the POU location
 * message category. Its texts name the application as "Device.Application" and each unit by its
 * long name. The last test calls the static Helper naming methods directly on signatures nested
 * under namespaces and libraries.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation;
using Xunit;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    /// <summary>
    /// The rules of the editor's tree: which units get rows, how stored rows are matched on reload,
    /// and how a chosen location spreads.
    /// </summary>
    public class EditorRuleTests
    {
        /// <summary>
        /// Read anew on each access, so it reflects the messages after the latest build or choice.
        /// </summary>
        private static string[] PouLocationMessages
        {
            get { return HostProject.MessageTexts(POULocationMessageCategory.Singleton); }
        }

        /// <summary>
        /// FB_A is set first because choosing it also sets M1; setting M1 afterwards moves only the
        /// method to area_2. After the build, FB_A's code spans area_1 and area_2, so its row
        /// warns. M1 lies where it is configured and gets no message.
        /// </summary>
        [Fact]
        public void ReloadWarnsWhenTheCodeLiesInSeveralAreas()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_A", "area_1");
            HostProject.ChooseLocation(view, "M1", "area_2");

            host.Build();

            Assert.Contains("Device.Application: FB_A is configured for area_1 but its code lies in area_1, area_2.", PouLocationMessages);
            Assert.DoesNotContain(PouLocationMessages, stText => stText.Contains("M1"));
        }

        /// <summary>
        /// Choosing FB_A stores rows for both FB_A and M1. Both the code units and the signatures
        /// are removed, so neither exists at the next build. That build warns once per row, naming
        /// the method by its long name FB_A::M1, and drops the rows, so a further build reports
        /// nothing.
        /// </summary>
        [Fact]
        public void ReloadWarnsOfARowThatNoLongerExistsAndDropsIt()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_A", "area_1");
            host.Program.CodeUnits.RemoveAll(unit => unit.Key == host.FB_A || unit.Key == host.M1);
            host.Program.Signatures.RemoveAll(sign => sign == host.FB_A || sign == host.M1);

            host.Build();

            Assert.Contains("Device.Application: FB_A no longer exists; its configured location area_1 has been removed.", PouLocationMessages);
            Assert.Contains("Device.Application: FB_A::M1 no longer exists; its configured location area_1 has been removed.", PouLocationMessages);
            host.Build();
            Assert.Empty(PouLocationMessages);
        }

        /// <summary>
        /// The editor also shows the other application "Other", whose FB_B is given a row. The host
        /// build checks only Device.Application's rows, so FB_B raises no "no longer exists"
        /// warning. Its row keeps current area_0, configured area_1 and size 100. Deleting FB_A and
        /// M1 then warns for FB_A while the FB_B row is still kept.
        /// </summary>
        [Fact]
        public void ReloadChecksOnlyItsOwnApplicationsRowsAndWarnsOfAUnitDeletedAfterAMatchingBuild()
        {
            HostProject host = new HostProject();
            Guid otherGuid = HostProject.Objects.AddObject(host.Project.Handle, host.FolderGuid, Guid.Empty, new ApplicationObject.ApplicationObject(), "Other");
            ApplicationProgram other = HostProject.Get<LanguageModelManager>().GetProgram(otherGuid);
            other.Areas.AddRange(host.Program.Areas);
            other.AddCodeUnit(other.AddSignature("FB_B", Operator.FBType, null, ""), 100);
            IEditorView view = host.OpenBuiltEditor();
            // Other is compiled here so that FB_B has compile information and therefore a row in
            // the tree.
            HostProject.Get<LanguageModelManager>().GenerateCode(otherGuid, false, false);
            HostProject.ChooseLocation(view, "FB_B", "area_1");
            HostProject.ChooseLocation(view, "FB_A", "area_1");

            host.Build();

            Assert.DoesNotContain(PouLocationMessages, stText => stText.Contains("no longer exists"));
            HostProject.AssertRow(view, "FB_B", "FBType", "area_0", "area_1", "100");
            host.Program.CodeUnits.RemoveAll(unit => unit.Key == host.FB_A || unit.Key == host.M1);
            host.Program.Signatures.RemoveAll(sign => sign == host.FB_A || sign == host.M1);
            host.Build();
            Assert.Contains("Device.Application: FB_A no longer exists; its configured location area_1 has been removed.", PouLocationMessages);
            HostProject.AssertRow(view, "FB_B", "FBType", "area_0", "area_1", "100");
        }

        [Fact]
        public void ReloadMovesARowToTheNewLibraryVersion()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_Lib", "area_1");
            host.Build();
            host.FB_Lib.LibraryPath = "Util, 1.1.0.0 (Acme)";

            host.Build();

            Assert.Contains("Device.Application: the library of FB_Lib has changed from Util, 1.0.0.0 (Acme) to Util, 1.1.0.0 (Acme); its configured location moves to the new library.", PouLocationMessages);
            HostProject.AssertRow(view, "FB_Lib", "FBType", "area_0", "area_1", "330");
            host.Build();
            Assert.Equal(1, host.CurrentArea(host.FB_Lib));
        }

        /// <summary>
        /// Only FB_A gets a row. The program and its method, the function, the protected method,
        /// FB__Internal, the hidden FB and its method, and the data-flagged FB get none. Their
        /// sizes still count: the application shows 100 + 7 + 10 + 200 + 5 + 20 + 30 + 3 + 40 =
        /// 415, and FB_A shows its 200 plus Secret's 5 = 205.
        /// </summary>
        [Fact]
        public void IgnoredUnitsGetNoRowButCountInTheSizes()
        {
            HostProject host = new HostProject();
            Signature program = host.AddUnit("PLC_PRG", Operator.Program, null, "", 100);
            host.AddUnit("Step", Operator.Method, program, "", 7);
            host.AddUnit("F_Calc", Operator.Function, null, "", 10);
            Signature fb = host.AddUnit("FB_A", Operator.FBType, null, "", 200);
            host.AddUnit("Secret", Operator.Method, fb, "", 5).Flags = SignatureFlag.Protected;
            host.AddUnit("FB__Internal", Operator.FBType, null, "", 20);
            Signature hidden = host.AddUnit("FB_Hidden", Operator.FBType, null, "", 30);
            hidden.Hidden = true;
            host.AddUnit("Show", Operator.Method, hidden, "", 3);
            host.AddUnit("FB_Data", Operator.FBType, null, "", 40).Flags = SignatureFlag.Data;
            IEditorView view = host.Open(host.AddPOULocation());

            host.Build();

            HostProject.AssertRows(view, "Application", "FB_A");
            HostProject.AssertRow(view, "Application", "", "area_0", "default", "415");
            HostProject.AssertRow(view, "FB_A", "FBType", "area_0", "default", "205");
        }

        /// <summary>
        /// MyInitializeAll and fb_exit_helper go to the application's SystemPOUs group, 40 + 8 = 48
        /// bytes, while Setup gets no row. __lib_init goes to a SystemPOUs group under the library.
        /// The application's group is drawn gray and opens no combo box on double-click, while the
        /// library's group offers one.
        /// </summary>
        [Fact]
        public void SystemUnitsGoToAGroupThatUnderTheApplicationIsDisabled()
        {
            HostProject host = new HostProject();
            host.AddUnit("MyInitializeAll", Operator.Function, null, "", 40);
            host.AddUnit("fb_exit_helper", Operator.Function, null, "", 8);
            host.AddUnit("Setup", Operator.Function, null, "", 30);
            host.AddUnit("__lib_init", Operator.Function, null, HostProject.LIBRARY, 6);
            IEditorView view = host.Open(host.AddPOULocation());

            host.Build();

            HostProject.AssertRows(view, "Application", "SystemPOUs", HostProject.LIBRARY, "SystemPOUs");
            // Nodes[0] is the Application row and its first child is the SystemPOUs group; cell 4
            // is the code size column.
            TreeTableViewNode applicationGroup = HostProject.Table(view).Nodes[0].Nodes[0];
            Assert.Equal("48", HostProject.Cell(applicationGroup, 4));
            Assert.Equal(Color.Gray, ((POUCodeLocNodeData)applicationGroup.CellValues[0]).Color);
            Assert.Empty(HostProject.DoubleClickLocation(applicationGroup).Controls.OfType<ComboBox>());
            TreeTableViewNode libraryGroup = HostProject.Table(view).Nodes[0].Nodes[1].Nodes[0];
            Assert.Single(HostProject.DoubleClickLocation(libraryGroup).Controls.OfType<ComboBox>());
        }

        /// <summary>
        /// Setting M1 to default shows its parent's area_1. Setting FB_A back to default resets
        /// that row and, with it, M1.
        /// </summary>
        [Fact]
        public void DefaultTakesTheParentsAreaAndChildrenFollowTheirParent()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_A", "area_1");

            HostProject.ChooseLocation(view, "M1", "default");
            Assert.Equal("area_1", HostProject.Cell(HostProject.Row(view, "M1"), 3));

            HostProject.ChooseLocation(view, "FB_A", "default");
            Assert.Equal("default", HostProject.Cell(HostProject.Row(view, "FB_A"), 3));
            Assert.Equal("default", HostProject.Cell(HostProject.Row(view, "M1"), 3));
        }

        /// <summary>
        /// After the build all code lies in area_0, so both choices hit the area their code already
        /// occupies. Only one message appears until the next reload.
        /// </summary>
        [Fact]
        public void ChoosingTheAreaTheCodeLiesInWarnsOncePerReload()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();

            HostProject.ChooseLocation(view, "FB_A", "area_0");
            HostProject.ChooseLocation(view, "FB_Lib", "area_0");

            Assert.Equal(new string[] { "The chosen area already holds this code." }, PouLocationMessages);
        }

        /// <summary>
        /// NS_B carries library LibX, while FB_A and M have none. M's long name joins its parents
        /// with "::", and its library comes from NS_B. N sits under FB_C, which has LibY, so the
        /// nearest library wins over LibX. The display name adds the library in parentheses, and
        /// FB_L, having no library, shows its bare name.
        /// </summary>
        [Fact]
        public void HelperNamesASignatureByItsParentsAndNearestLibrary()
        {
            HostProject host = new HostProject();
            Signature ns = host.Program.AddSignature("NS_B", Operator.Class, null, "LibX");
            Signature method = host.Program.AddSignature("M", Operator.Method, host.Program.AddSignature("FB_A", Operator.FBType, ns));
            Signature nearest = host.Program.AddSignature("N", Operator.Method, host.Program.AddSignature("FB_C", Operator.FBType, ns, "LibY"));
            Signature local = host.Program.AddSignature("FB_L", Operator.FBType);
            host.Build();

            Assert.Equal("NS_B::FB_A::M", Helper.GetLongSignatureName(host.Context, method));
            Assert.Equal("LibX", Helper.GetSignatureLibraryPath(host.Context, method));
            Assert.Equal("LibY", Helper.GetSignatureLibraryPath(host.Context, nearest));
            Assert.Equal("NS_B::FB_A::M (LibX)", Helper.GetFullSignatureDisplayName(host.Context, method));
            Assert.Equal("FB_L", Helper.GetFullSignatureDisplayName(host.Context, local));
        }
    }
}
