using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceDatabase;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    /// <summary>
    /// A new primary project in the host stand-in: device, folder and one application with the
    /// areas 0 (default code area) to 2 located and the data area 3.
    /// </summary>
    internal class HostProject
    {
        public readonly Project Project;
        public readonly Guid DeviceGuid;
        public readonly Guid FolderGuid;
        public readonly Guid ApplicationGuid;
        public readonly ApplicationProgram Program;
        public const string LIBRARY = "Util, 1.0.0.0 (Acme)";
        public readonly TargetSettings TargetSettings = new TargetSettings();

        public HostProject()
        {
            // MessageStorage is a shared instance, so messages of this category from an earlier
            // test would still be listed without this.
            Messages.ClearMessages(POULocationMessageCategory.Singleton);
            Project = Get<ProjectManager>().CreateProject("/projects/Test.project");
            // The project handle in the name gives each new project's device its own
            // identification.
            DeviceIdentification deviceId = new DeviceIdentification(4096, "Device" + Project.Handle, "1.0");
            TargetSettings.Values["runtime_identification\\version"] = "3.5.13.0";
            TargetSettings.Values["memory-layout\\code-segment-header-size"] = "112";
            Get<TargetSettingsManager>().SetTargetSettings(deviceId, TargetSettings);
            // Guid.Empty as parent puts the device at the top of the tree; the folder and the
            // application below are each nested under the object before them.
            DeviceGuid = Objects.AddObject(Project.Handle, Guid.Empty, Guid.Empty, new DeviceObject.DeviceObject(deviceId), "Device");
            FolderGuid = Objects.AddObject(Project.Handle, DeviceGuid, Guid.Empty, new FolderObject(), "Plc Logic");
            ApplicationGuid = Objects.AddObject(Project.Handle, FolderGuid, Guid.Empty, new ApplicationObject.ApplicationObject(), "Application");
            Project.ActiveApplication = ApplicationGuid;
            Program = Get<LanguageModelManager>().GetProgram(ApplicationGuid);
            // The position in the list is the area number: 0 is located code and data, 1 located
            // code, 2 located constant code, and 3 retain data that is not located.
            Program.Areas.AddRange(new DataSegmentFlags[] { DataSegmentFlags.Code | DataSegmentFlags.Data | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Constant | DataSegmentFlags.Located, DataSegmentFlags.Data | DataSegmentFlags.Retain });
        }

        /// <summary>
        /// FB_A with its method M1, the interface I_Thing with Do, and FB_Lib with Run from the
        /// library "Util, 1.0.0.0 (Acme)"; each unit with code.
        /// </summary>
        public void AddProgram()
        {
            FB_A = AddUnit("FB_A", Operator.FBType, null, "", 200);
            M1 = AddUnit("M1", Operator.Method, FB_A, "", 50);
            // The interface gets a signature but no code unit; only its method Do has code.
            Signature itf = Program.AddSignature("I_Thing", Operator.Interface);
            AddUnit("Do", Operator.Method, itf, "", 10);
            // Only FB_Lib carries the library path; its method Run is added with an empty one.
            FB_Lib = AddUnit("FB_Lib", Operator.FBType, null, LIBRARY, 300);
            AddUnit("Run", Operator.Method, FB_Lib, "", 30);
        }

        public Signature FB_A;
        public Signature M1;
        public Signature FB_Lib;

        public Signature AddUnit(string stName, Operator pouType, Signature parent, string stLibraryPath, long nCodeSize)
        {
            Signature sign = Program.AddSignature(stName, pouType, parent, stLibraryPath);
            Program.AddCodeUnit(sign, nCodeSize);
            return sign;
        }

        public static T Get<T>()
        {
            return ComponentModel.Singleton.GetSharedInstance<T>();
        }

        public static ObjectManager Objects
        {
            get { return Get<ObjectManager>(); }
        }

        public static MessageStorage Messages
        {
            get { return Get<MessageStorage>(); }
        }

        public static string[] MessageTexts(IMessageCategory category)
        {
            return Messages.GetMessages(category).Select(message => message.Text).ToArray();
        }

        /// <summary>
        /// Adds the POU location object under the device as the host's "Add Object" does.
        /// </summary>
        public Guid AddPOULocation()
        {
            // Single fails the test unless exactly one factory is offered under the device.
            IObjectFactory factory = Objects.GetObjectFactories(Project.Handle, DeviceGuid).Single();
            return Objects.AddObject(Project.Handle, DeviceGuid, factory);
        }

        public IEditorView Open(Guid objectGuid)
        {
            return Get<Frame>().OpenEditorView(Project.Handle, objectGuid);
        }

        public static TreeTableView Table(IEditorView view)
        {
            return view.Control.Controls.OfType<TreeTableView>().Single();
        }

        /// <summary>
        /// The first row of the table whose Items cell shows the name, with every row expanded.
        /// </summary>
        public static TreeTableViewNode Row(IEditorView view, string stName)
        {
            // First throws when no row shows the name, which fails the calling test.
            return Rows(Table(view).Nodes).First(node => Cell(node, 0) == stName);
        }

        private static IEnumerable<TreeTableViewNode> Rows(IEnumerable<TreeTableViewNode> nodes)
        {
            // The level is copied before expanding because expanding can change the node
            // collection. The recursion in SelectMany is lazy, so deeper levels are expanded only
            // as enumeration reaches them.
            foreach (TreeTableViewNode node in nodes.ToArray())
            {
                node.Expand();
            }
            return nodes.SelectMany(node => new TreeTableViewNode[] { node }.Concat(Rows(node.Nodes)));
        }

        /// <summary>
        /// The Items cells of all rows, top to bottom.
        /// </summary>
        public static void AssertRows(IEditorView view, params string[] astNames)
        {
            // Assert.Equal compares the sequences in order, so the row order is checked as well as
            // the names.
            Assert.Equal(astNames, Rows(Table(view).Nodes).Select(node => Cell(node, 0)));
        }

        public static void AssertRow(IEditorView view, string stName, string stType, string stCurrent, string stConfigured, string stSize)
        {
            TreeTableViewNode node = Row(view, stName);
            // The five columns are, in order: Items, type, current location, configured location
            // and size.
            Assert.Equal(new string[] { stName, stType, stCurrent, stConfigured, stSize }, Enumerable.Range(0, 5).Select(i => Cell(node, i)));
        }

        /// <summary>
        /// The text that the column's renderer shows in the row's cell.
        /// </summary>
        public static string Cell(TreeTableViewNode node, int nColumnIndex)
        {
            // Going through the column's renderer yields the text as displayed rather than the
            // underlying value.
            return node.View.Model.UnderlyingModel.GetColumn(nColumnIndex).Renderer.GetStringRepresentation(node, nColumnIndex);
        }

        /// <summary>
        /// Double-clicks the row's Configured location cell and chooses the entry of the drop-down.
        /// </summary>
        public static void ChooseLocation(IEditorView view, string stName, string stChoice)
        {
            ComboBox comboBox = DoubleClickLocation(Row(view, stName)).Controls.OfType<ComboBox>().Single();
            comboBox.SelectedIndex = comboBox.Items.IndexOf(stChoice);
        }

        public static TreeTableView DoubleClickLocation(TreeTableViewNode node)
        {
            // Column 3 is the Configured location cell.
            Rectangle cell = node.GetBounds(3, CellBoundsPortion.Entire);
            // OnMouseDoubleClick is protected on Control, so it is invoked by reflection; a point
            // 2 pixels inside the cell's corner keeps the hit inside column 3.
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(node.View, new object[] { new MouseEventArgs(MouseButtons.Left, 2, cell.X + 2, cell.Y + 2, 0) });
            // The view is returned because the in-place editor it opens is found among its child
            // controls.
            return node.View;
        }

        /// <summary>
        /// The editor of a new POU location object on the built program of AddProgram.
        /// </summary>
        public IEditorView OpenBuiltEditor()
        {
            AddProgram();
            // The editor is opened before the build, so the view already exists when code is
            // generated.
            IEditorView view = Open(AddPOULocation());
            Build();
            return view;
        }

        public void Build()
        {
            Get<LanguageModelManager>().GenerateCode(ApplicationGuid, false, false);
        }

        public ICompileContext12 Context
        {
            // The cast throws if the compile context does not implement ICompileContext12.
            get { return (ICompileContext12)Get<LanguageModelManager>().GetCompileContext(ApplicationGuid); }
        }

        /// <summary>
        /// The area that the last build placed the signature's code in.
        /// </summary>
        public ushort CurrentArea(Signature sign)
        {
            ICompileContext12 context = Context;
            // Single throws unless the last build holds exactly one compiled POU for the
            // signature.
            return context.GetCompiledPOUsToCompileEx().Single(cpou => cpou.SignatureId == sign.Id).CompiledCode.Location.Area;
        }
    }
}
