/*
 * Runs each job of the plug-in end to end on a HostProject. The jobs covered are the object
 * factory under a device, the editor view with its rows, columns, menu and undo/redo, storage of
 * chosen locations, placement of code at build, the global code reserve message, warnings on
 * reopening, and the system instance. Most tests follow the same order: add a POU location object,
 * open its editor, build so the tree fills, choose a location, then build again and read a
 * signature's current area. Messages are compared by their texts within a category.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ProjectInfoObject;
using Xunit;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    /// <summary>
    /// One test for each job of the plug-in, done through the host stand-in as a user would.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Exactly one factory is offered under the device and none under the application. The
        /// object it creates is named Device.POULocation, and adding a second one under the same
        /// device throws ArgumentException.
        /// </summary>
        [Fact]
        public void FactoryOffersTheObjectUnderADeviceOnly()
        {
            HostProject host = new HostProject();
            IObjectFactory factory = HostProject.Objects.GetObjectFactories(host.Project.Handle, host.DeviceGuid).Single();
            Assert.Empty(HostProject.Objects.GetObjectFactories(host.Project.Handle, host.ApplicationGuid));

            Guid guid = HostProject.Objects.AddObject(host.Project.Handle, host.DeviceGuid, factory);
            Assert.Equal("Device.POULocation", HostProject.Objects.GetFullName(host.Project.Handle, guid));
            Assert.Throws<ArgumentException>(() => HostProject.Objects.AddObject(host.Project.Handle, host.DeviceGuid, Guid.Empty, factory.Create(), "POU Location"));
        }

        /// <summary>
        /// Before any build, the tree has only the Application row with no children, and a message
        /// asks for code generation. After the build, a type's row counts its methods: FB_Late
        /// shows its own 100 plus M2's 20 = 120, and FB_A's 250 includes M1's 50.
        /// </summary>
        [Fact]
        public void EditorShowsTheBuiltApplicationAndAnEmptyRowBeforeTheBuild()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            Signature fbLate = host.Program.AddSignature("FB_Late", Operator.FBType);
            host.AddUnit("M2", Operator.Method, fbLate, "", 20);
            host.Program.AddCodeUnit(fbLate, 100);
            IEditorView view = host.Open(host.AddPOULocation());

            HostProject.AssertRows(view, "Application");
            Assert.Empty(HostProject.Table(view).Nodes[0].Nodes);
            Assert.Contains("Application: no compile information yet; generate code to see where its code lies.", HostProject.MessageTexts(POULocationMessageCategory.Singleton));

            host.Build();

            // The Cell calls rely on this column order, so index 3 is the configured location and
            // index 4 the code size.
            Assert.Equal(new string[] { "Items", "Type", "Current location", "Configured location", "Code size" },
                Enumerable.Range(0, 5).Select(i => HostProject.Table(view).Model.UnderlyingModel.GetColumn(i).Caption));
            HostProject.AssertRows(view, "Application", "FB_A", "M1", "FB_Late", "M2", "I_Thing", "Do", "Util, 1.0.0.0 (Acme)", "FB_Lib", "Run");
            HostProject.AssertRow(view, "Application", "", "area_0", "default", "710");
            HostProject.AssertRow(view, "FB_Late", "FBType", "area_0", "default", "120");
            HostProject.AssertRow(view, "FB_A", "FBType", "area_0", "default", "250");
            HostProject.AssertRow(view, "M1", "Method", "area_0", "default", "50");
            HostProject.AssertRow(view, "Util, 1.0.0.0 (Acme)", "Library", "area_0", "default", "330");
        }

        /// <summary>
        /// Choosing FB_A sets its row and M1 to area_1 but leaves FB_Lib at default, and the
        /// current location stays area_0 until a build. The object stores both rows, M1 before
        /// FB_A, each with area index 1. Writing the list back and reading it again yields the same
        /// two names in the same order.
        /// </summary>
        [Fact]
        public void ChosenLocationSetsTheRowAndItsMethodsAndIsSaved()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            Guid guid = host.AddPOULocation();
            IEditorView view = host.Open(guid);
            host.Build();

            HostProject.ChooseLocation(view, "FB_A", "area_1");

            HostProject.AssertRow(view, "FB_A", "FBType", "area_0", "area_1", "250");
            HostProject.AssertRow(view, "M1", "Method", "area_0", "area_1", "50");
            HostProject.AssertRow(view, "FB_Lib", "FBType", "area_0", "default", "330");
            POULocObject stored = (POULocObject)HostProject.Objects.GetObjectToRead(host.Project.Handle, guid).Object;
            Assert.Equal(new string[] { "M1", "FB_A" }, stored.GetLocationChangedNodes(host.DeviceGuid).Select(node => node.Name));
            Assert.Equal(new uint[] { 1, 1 }, stored.GetLocationChangedNodes(host.DeviceGuid).Select(node => node.ConfiguredAreaIndex));

            stored.SetLocationChangedNodes(host.DeviceGuid, stored.GetLocationChangedNodes(host.DeviceGuid));
            Assert.Equal(new string[] { "M1", "FB_A" }, stored.GetLocationChangedNodes(host.DeviceGuid).Select(node => node.Name));
        }

        /// <summary>
        /// Each choice is one undo step. Undo from area_2 returns to area_1 and redo goes back to
        /// area_2. Two undos reach the original default, and one redo restores area_1, which the
        /// next build applies to FB_A and M1.
        /// </summary>
        [Fact]
        public void UndoPutsBackTheLocationTheRowHadAndRedoTheNewOne()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_A", "area_1");
            HostProject.ChooseLocation(view, "FB_A", "area_2");

            Assert.True(view.CanExecuteStandardCommand(CmdGuids.EditUndo));
            view.ExecuteStandardCommand(CmdGuids.EditUndo);
            Assert.Equal("area_1", HostProject.Cell(HostProject.Row(view, "FB_A"), 3));
            Assert.True(view.CanExecuteStandardCommand(CmdGuids.EditRedo));
            view.ExecuteStandardCommand(CmdGuids.EditRedo);
            Assert.Equal("area_2", HostProject.Cell(HostProject.Row(view, "FB_A"), 3));


            view.ExecuteStandardCommand(CmdGuids.EditUndo);
            view.ExecuteStandardCommand(CmdGuids.EditUndo);
            Assert.Equal("default", HostProject.Cell(HostProject.Row(view, "FB_A"), 3));
            view.ExecuteStandardCommand(CmdGuids.EditRedo);
            host.Build();
            Assert.Equal(1, host.CurrentArea(host.FB_A));
            Assert.Equal(1, host.CurrentArea(host.M1));
        }

        /// <summary>
        /// The editor's own menu drives the build. "Generate code" fills the tree, with FB_A as the
        /// Application's first child. "Clean active application" removes the compile context and
        /// empties the tree again.
        /// </summary>
        [Fact]
        public void EditorMenuGeneratesCodeAndCleansTheActiveApplication()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            IEditorView view = host.Open(host.AddPOULocation());
            ToolStripItemCollection menu = view.Control.Controls.OfType<MenuStrip>().Single().Items;

            menu.Cast<ToolStripItem>().Single(item => item.Text == "Generate code").PerformClick();
            Assert.Equal("FB_A", HostProject.Cell(HostProject.Table(view).Nodes[0].Nodes[0], 0));

            menu.Cast<ToolStripItem>().Single(item => item.Text == "Clean active application").PerformClick();
            Assert.Null(HostProject.Get<PELTELOR.ElreVia.Core.LanguageModel.LanguageModelManager>().GetCompileContext(host.ApplicationGuid));
            Assert.Empty(HostProject.Table(view).Nodes[0].Nodes);
        }

        /// <summary>
        /// After the build, both the row's current and configured cells read area_1. M1 follows
        /// FB_A, and FB_Lib, which has no row, stays in area 0.
        /// </summary>
        [Fact]
        public void BuildPlacesCodeInTheConfiguredArea()
        {
            HostProject host = new HostProject();
            IEditorView view = host.OpenBuiltEditor();
            HostProject.ChooseLocation(view, "FB_A", "area_1");

            host.Build();

            Assert.Equal(1, host.CurrentArea(host.FB_A));
            Assert.Equal(1, host.CurrentArea(host.M1));
            Assert.Equal(0, host.CurrentArea(host.FB_Lib));
            HostProject.AssertRow(view, "FB_A", "FBType", "area_1", "area_1", "250");
        }

        /// <summary>
        /// With no POU location object in the project, the build leaves code in area 0.
        /// </summary>
        [Fact]
        public void BuildWithoutPOULocationObjectKeepsTheDefaultArea()
        {
            HostProject host = new HostProject();
            host.AddProgram();

            host.Build();

            Assert.Equal(0, host.CurrentArea(host.FB_A));
        }

        [Fact]
        public void BuildReservesTheGlobalCode()
        {
            HostProject host = new HostProject();
            host.TargetSettings.Values["runtime_identification\\version"] = "3.5.14.0";
            host.TargetSettings.Values["memory-layout\\code-segment-header-size"] = "100";
            ProjectInfoObject.ProjectInfoObject info = new ProjectInfoObject.ProjectInfoObject();
            info.Values["Version"] = new PELTELOR.ElreVia.Core.Objects.VersionValue(new Version(1, 2, 3, 4));
            info.Values["Author"] = "Ann";
            HostProject.Objects.AddObject(host.Project.Handle, Guid.Empty, Constants.GUID_PROJECTINFOOBJECT, info, "Project Information");
            host.Program.ExternalReferences.Add("SysMemCpy");
            host.AddUnit("Init", PELTELOR.ElreVia.Core.LanguageModel.Operator.Function, null, "", 20).Attributes.Add("register_in_runtime");
            host.AddPOULocation();

            host.Build();

            // Header 112 - 100 = 12, application info 32, "Application\0" 12, "Test" 4, "Ann" 3 + 1,
            // "1.2.3.4" 7 + 1, profile "ElreVia V3.5.14" 15 + 1, 4, areas 4 * 12, 7 * 8,
            // "SysMemCpy": 18 + 10, "Init": 20 + 5 + 3, areas 4 * 4.
            Assert.Contains("Global code reserve: 268 bytes", HostProject.MessageTexts(BuildMessageCategory.Singleton));
        }

        /// <summary>
        /// Choosing area_1 after a build and closing the editor without building leaves FB_A
        /// compiled in area_0. Reopening checks the stored row against that code and warns. The
        /// next build moves the code and clears the warning.
        /// </summary>
        [Fact]
        public void ReopenedEditorWarnsThatTheCodeLiesElsewhereUntilTheNextBuild()
        {
            HostProject host = new HostProject();
            host.AddProgram();
            Guid guid = host.AddPOULocation();
            IEditorView view = host.Open(guid);
            host.Build();
            HostProject.ChooseLocation(view, "FB_A", "area_1");
            view.Control.Dispose();

            host.Open(guid);

            Assert.Contains("Device.Application: FB_A is configured for area_1 but its code lies in area_0.", HostProject.MessageTexts(POULocationMessageCategory.Singleton));
            host.Build();
            Assert.Empty(HostProject.MessageTexts(POULocationMessageCategory.Singleton));
        }

        /// <summary>
        /// StartSystemInstances yields a single instance. It requires initialization and names
        /// IEmbeddedRuntimeExtension through its SystemInterfaceAttribute.
        /// </summary>
        [Fact]
        public void SystemInstanceIsCreatedAndInitialized()
        {
            object instance = ComponentModel.Singleton.StartSystemInstances().Single();

            Assert.IsAssignableFrom<ISystemInstanceRequiresInitialization>(instance);
            Assert.Equal("PELTELOR.ElreVia.EmbeddedRuntimeExtension.IEmbeddedRuntimeExtension", ((SystemInterfaceAttribute)Attribute.GetCustomAttribute(instance.GetType(), typeof(SystemInterfaceAttribute))).InterfaceName);
        }
    }
}
