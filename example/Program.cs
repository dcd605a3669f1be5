// The start: does the host's part. It starts the plug-in, builds one project in the host stand-in,
// adds the POU location object under the device and shows its editor with the host's Edit menu and
// message list.
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceDatabase;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.Example
{
    internal static class Program
    {
        /// <summary>
        /// Library path given to FB_Timer and __lib_init. AddSignature stores "" for the others,
        /// and a method such as Tick keeps "" even under a library block, because the path is not
        /// taken from the parent.
        /// </summary>
        private const string LIBRARY = "Util, 1.0.0.0 (Acme)";

        /// <summary>
        /// Windows Forms needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            ComponentModel host = ComponentModel.Singleton;
            // Creates every [SystemInterface] class before the project exists. Any of them that
            // listens to PrimaryProjectSwitched would miss the event that CreateProject raises if
            // it were started later.
            host.StartSystemInstances();
            // GetSharedInstance caches one instance per class, so these are the same objects that
            // Engine and the shared providers hand out.
            ObjectManager objects = host.GetSharedInstance<ObjectManager>();
            LanguageModelManager languageModel = host.GetSharedInstance<LanguageModelManager>();
            MessageStorage messages = host.GetSharedInstance<MessageStorage>();

            // The project: device with its target settings, folder, application and project information.
            Project project = host.GetSharedInstance<ProjectManager>().CreateProject("/projects/Conveyor.project");
            // This one identification keys the target settings below and is held by the device
            // object.
            DeviceIdentification deviceId = new DeviceIdentification(4096, "0000 0001", "3.5.14.0");
            TargetSettings settings = new TargetSettings();
            settings.Values["runtime_identification\\version"] = "3.5.14.0";
            settings.Values["memory-layout\\code-segment-header-size"] = "100";
            host.GetSharedInstance<TargetSettingsManager>().SetTargetSettings(deviceId, settings);
            // Each AddObject returns the new object's guid, which becomes the parent of the next
            // one: Device, then Plc Logic, then Application. The device and the project
            // information are added with Guid.Empty as parent.
            Guid deviceGuid = objects.AddObject(project.Handle, Guid.Empty, Guid.Empty, new DeviceObject.DeviceObject(deviceId), "Device");
            Guid folderGuid = objects.AddObject(project.Handle, deviceGuid, Guid.Empty, new FolderObject(), "Plc Logic");
            Guid appGuid = objects.AddObject(project.Handle, folderGuid, Guid.Empty, new ApplicationObject.ApplicationObject(), "Application");
            ApplicationInfoProperty appInfo = new ApplicationInfoProperty();
            appInfo.Values["Author"] = "Line 2 team";
            objects.SetProperty(project.Handle, appGuid, ApplicationInfoProperty.GUID_PROPERTY, appInfo);
            ProjectInfoObject.ProjectInfoObject projectInfo = new ProjectInfoObject.ProjectInfoObject();
            projectInfo.Values["Version"] = new VersionValue(new Version(1, 0, 0, 0));
            projectInfo.Values["Description"] = "Conveyor line";
            objects.AddObject(project.Handle, Guid.Empty, ProjectInfoObject.ProjectInfoObject.GUID_OBJECT, projectInfo, "Project Information");
            // CleanCommand clears the compile information of the primary project's
            // ActiveApplication, so this ties the clean command to this application.
            project.ActiveApplication = appGuid;

            // The application's program, as the user wrote it.
            ApplicationProgram program = languageModel.GetProgram(appGuid);
            // An area's index is its place in this list, 0 to 3. Code goes to the first area whose
            // flags exactly equal what the memory allocation callbacks answer, else to area 0, the
            // first area with Code. For example, Code|Constant|Located lands in 2, a bare Code
            // matches no area and lands in 0, and area 3 gets code only on an exact Data|Retain
            // answer.
            program.Areas.AddRange(new DataSegmentFlags[] { DataSegmentFlags.Code | DataSegmentFlags.Data | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Constant | DataSegmentFlags.Located, DataSegmentFlags.Data | DataSegmentFlags.Retain });
            // Ids follow the order of AddSignature, starting at 1. FB_Motor is 1, so Start, Stop
            // and FB_Init carry ParentSignatureId 1. In all there are 14 signatures and 13 code
            // units, totalling 1424 bytes.
            Signature motor = Unit(program, program.AddSignature("FB_Motor", Operator.FBType), 420);
            Unit(program, program.AddSignature("Start", Operator.Method, motor), 96);
            Unit(program, program.AddSignature("Stop", Operator.Method, motor), 64);
            Unit(program, program.AddSignature("FB_Init", Operator.Method, motor), 32);
            Signature valve = Unit(program, program.AddSignature("FB_Valve", Operator.FBType), 180);
            Unit(program, program.AddSignature("Open", Operator.Method, valve), 48);
            // The interface gets no code unit, so it has a signature but no compiled POU; only its
            // Execute method has code.
            Signature actuator = program.AddSignature("I_Actuator", Operator.Interface);
            Unit(program, program.AddSignature("Execute", Operator.Method, actuator), 16);
            Unit(program, program.AddSignature("PLC_PRG", Operator.Program), 256);
            Signature timer = Unit(program, program.AddSignature("FB_Timer", Operator.FBType, null, LIBRARY), 140);
            Unit(program, program.AddSignature("Tick", Operator.Method, timer), 40);
            Unit(program, program.AddSignature("__sys_setup", Operator.Function), 72);
            Unit(program, program.AddSignature("__lib_init", Operator.Function, null, LIBRARY), 24);
            // Unit returns the signature, so the attribute that HasAttribute checks can be added
            // in the same statement.
            Unit(program, program.AddSignature("RegisterDrivers", Operator.Function), 36).Attributes.Add("register_in_runtime");
            // Becomes an external reference only in the compile context that GenerateCode builds;
            // before a build, GetCompileContext gives null.
            program.ExternalReferences.Add("SysMemCpy");

            // "Add Object" under the device, then open it.
            IObjectFactory factory = objects.GetObjectFactories(project.Handle, deviceGuid).First();
            Guid pouLocGuid = objects.AddObject(project.Handle, deviceGuid, factory);
            IEditorView view = host.GetSharedInstance<Frame>().OpenEditorView(project.Handle, pouLocGuid);

            Application.EnableVisualStyles();
            // Run blocks until the form closes.
            Application.Run(new MainForm(view, messages));
        }

        /// <summary>
        /// Records a code unit of nCodeSize bytes for the signature, then hands the signature back
        /// for chaining or for use as a parent.
        /// </summary>
        private static Signature Unit(ApplicationProgram program, Signature sign, long nCodeSize)
        {
            program.AddCodeUnit(sign, nCodeSize);
            return sign;
        }
    }

    /// <summary>
    /// The host's window: the Edit menu, the editor view and the message list under it.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Kept for ProcessCmdKey, which needs the view outside the constructor.
        /// </summary>
        private readonly IEditorView _view;

        public MainForm(IEditorView view, MessageStorage messages)
        {
            _view = view;
            Text = view.Caption;
            Width = 900;
            Height = 700;
            ToolStripMenuItem undo = new ToolStripMenuItem("Undo", null, (s, e) => view.ExecuteStandardCommand(CommandManager.GUID_EDIT_UNDO), Keys.Control | Keys.Z);
            ToolStripMenuItem redo = new ToolStripMenuItem("Redo", null, (s, e) => view.ExecuteStandardCommand(CommandManager.GUID_EDIT_REDO), Keys.Control | Keys.Y);
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("Edit", null, undo, redo));
            // Refreshes both items whenever the message loop goes idle, so they follow the view's
            // undo state without any event from the view.
            Application.Idle += (s, e) =>
            {
                undo.Enabled = view.CanExecuteStandardCommand(CommandManager.GUID_EDIT_UNDO);
                redo.Enabled = view.CanExecuteStandardCommand(CommandManager.GUID_EDIT_REDO);
            };

            // Columns are shown only in the Details view.
            ListView messageList = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true };
            messageList.Columns.Add("Category", 110);
            messageList.Columns.Add("Severity", 90);
            messageList.Columns.Add("Description", 660);
            // Rebuilt from scratch on each change, so messages the storage clears also leave the
            // list, such as the build messages that GenerateCode drops before each build.
            EventHandler showMessages = (s, e) =>
            {
                messageList.Items.Clear();
                foreach (var entry in messages.GetMessages())
                {
                    messageList.Items.Add(new ListViewItem(new string[] { entry.Key.Text, entry.Value.Severity.ToString(), entry.Value.Text }));
                }
            };
            messages.MessagesChanged += showMessages;
            // Fills the list once now, since messages can already exist before this subscription.
            showMessages(this, EventArgs.Empty);

            // Horizontal puts the editor above and the messages below; the editor starts 430
            // pixels tall.
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 430 };
            view.Control.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(view.Control);
            split.Panel2.Controls.Add(messageList);
            // Windows Forms docks from the back of the z-order, and each added control goes to the
            // back. So the menu, added last, takes the top strip first and the split fills what is
            // left.
            Controls.Add(split);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// Mono hands menu shortcuts only to the active form, and a window without a window manager
        /// never becomes active, so the Edit menu's shortcuts are taken here.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Only plain Ctrl+Z and Ctrl+Y map to a command. Any other key, Ctrl+Shift+Z included,
            // gives Guid.Empty.
            Guid commandGuid = keyData == (Keys.Control | Keys.Z) ? CommandManager.GUID_EDIT_UNDO : keyData == (Keys.Control | Keys.Y) ? CommandManager.GUID_EDIT_REDO : Guid.Empty;
            // Returning true marks the key as handled, so it is not handed on. When the view
            // cannot undo or redo, the key goes to the base handling unchanged.
            if (commandGuid != Guid.Empty && _view.CanExecuteStandardCommand(commandGuid))
            {
                _view.ExecuteStandardCommand(commandGuid);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
