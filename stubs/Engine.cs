// Stand-in for the host environment: the engine with its projects, resources, frame and commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.ResourceMgr;
using PELTELOR.ElreVia.Core.Views;
using ComponentModelHost = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Core
{
    public interface IProject
    {
        int Handle { get; }

        string Path { get; }

        Guid ActiveApplication { get; }
    }

    public interface IVersion
    {
    }

    public delegate void PrimaryProjectSwitchedEventHandler(IProject oldProject, IProject newProject);

    public interface IProjectManager
    {
        event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;

        IProject PrimaryProject { get; }
    }

    public interface IEngine
    {
        IProjectManager Projects { get; }

        IResourceManager ResourceManager { get; }

        IFrame Frame { get; }

        ICommandManager CommandManager { get; }
    }

    [TypeGuid("{5B0E7E51-7C0D-4D6E-A0E9-2F8C3E0B6A11}")]
    public class Engine : IEngine
    {
        public IProjectManager Projects
        {
            get { return ComponentModelHost.Singleton.GetSharedInstance<ProjectManager>(); }
        }

        public IResourceManager ResourceManager
        {
            get { return ComponentModelHost.Singleton.GetSharedInstance<ResourceManager>(); }
        }

        public IFrame Frame
        {
            get { return ComponentModelHost.Singleton.GetSharedInstance<Frame>(); }
        }

        public ICommandManager CommandManager
        {
            get { return ComponentModelHost.Singleton.GetSharedInstance<CommandManager>(); }
        }
    }

    public class Project : IProject
    {
        public Project(int nHandle, string stPath)
        {
            Handle = nHandle;
            Path = stPath;
        }

        public int Handle { get; private set; }

        public string Path { get; private set; }

        public Guid ActiveApplication { get; set; }
    }

    [TypeGuid("{9F6C1A2B-3D4E-4F50-8A61-7B2C9D0E1F23}")]
    public class ProjectManager : IProjectManager
    {
        private int _nLastHandle;

        public event PrimaryProjectSwitchedEventHandler PrimaryProjectSwitched;

        public IProject PrimaryProject { get; private set; }

        /// <summary>
        /// Creates an empty project and makes it the primary one.
        /// </summary>
        public Project CreateProject(string stPath)
        {
            Project project = new Project(++_nLastHandle, stPath);
            SwitchPrimaryProject(project);
            return project;
        }

        /// <summary>
        /// Opens a project again: it becomes the primary one and its objects are loaded.
        /// </summary>
        public void OpenProject(Project project)
        {
            SwitchPrimaryProject(project);
            ComponentModelHost.Singleton.GetSharedInstance<ObjectManager>().RaiseObjectsLoaded(project.Handle);
        }

        private void SwitchPrimaryProject(IProject project)
        {
            IProject oldProject = PrimaryProject;
            PrimaryProject = project;
            if (PrimaryProjectSwitched != null)
            {
                PrimaryProjectSwitched(oldProject, project);
            }
        }
    }
}

namespace PELTELOR.ElreVia.Core.ResourceMgr
{
    public interface IResourceManager
    {
        Icon GetIcon(Type type, string stResourceName);
    }

    [TypeGuid("{2C7D8E9F-0A1B-4C2D-9E3F-4A5B6C7D8E90}")]
    public class ResourceManager : IResourceManager
    {
        /// <summary>
        /// The icon from the named manifest resource of the type's assembly.
        /// </summary>
        public Icon GetIcon(Type type, string stResourceName)
        {
            using (System.IO.Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
            {
                if (stream == null)
                {
                    throw new ArgumentException("No resource " + stResourceName + " in " + type.Assembly.GetName().Name);
                }
                return new Icon(stream);
            }
        }
    }
}

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommand
    {
        string[] BatchCommand { get; }

        void ExecuteBatch(string[] arguments);
    }

    public interface ICommandManager
    {
        ICommand GetCommand(Guid commandGuid);
    }

    [TypeGuid("{6E1F2A3B-4C5D-4E6F-8091-A2B3C4D5E6F7}")]
    public class CommandManager : ICommandManager
    {
        /// <summary>
        /// The command that cleans the active application.
        /// </summary>
        public static readonly Guid GUID_CLEAN = new Guid("{83524479-d23b-4e4c-96f4-3e89898e7277}");

        /// <summary>
        /// The standard commands of the Edit menu, which the active view executes.
        /// </summary>
        public static readonly Guid GUID_EDIT_UNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        public static readonly Guid GUID_EDIT_REDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

        public ICommand GetCommand(Guid commandGuid)
        {
            if (commandGuid == GUID_CLEAN)
            {
                return new CleanCommand();
            }
            return null;
        }

        private class CleanCommand : ICommand
        {
            public string[] BatchCommand
            {
                get { return new string[] { "clean" }; }
            }

            /// <summary>
            /// Drops the compile information of the primary project's active application.
            /// </summary>
            public void ExecuteBatch(string[] arguments)
            {
                IProject project = ComponentModelHost.Singleton.GetSharedInstance<ProjectManager>().PrimaryProject;
                ComponentModelHost.Singleton.GetSharedInstance<LanguageModelManager>().ClearAll(project.ActiveApplication);
            }
        }
    }
}

namespace PELTELOR.ElreVia.Core.Views
{
    public enum DockingPosition
    {
        Floating
    }

    public interface IView
    {
        Control Control { get; }

        string Caption { get; }

        bool CanExecuteStandardCommand(Guid commandGuid);

        void ExecuteStandardCommand(Guid commandGuid);
    }

    public interface IEditor
    {
        void SetObject(int nProjectHandle, Guid objectGuid);

        void Reload();

        void Save(bool bCommit);
    }

    public interface IEditorView : IView
    {
        IEditor Editor { get; }
    }

    public interface IModelessEditorViewFactory
    {
        IEditorView Create();

        bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);
    }

    public interface IFrame
    {
        IEditorView[] GetEditorViews(IMetaObjectStub stub);
    }

    /// <summary>
    /// The frame: opens objects in their editors and keeps the open views.
    /// </summary>
    [TypeGuid("{7A8B9C0D-1E2F-4031-A2B3-C4D5E6F70819}")]
    public class Frame : IFrame
    {
        private readonly List<KeyValuePair<Guid, IEditorView>> _liOpenViews = new List<KeyValuePair<Guid, IEditorView>>();

        /// <summary>
        /// Opens the object in a new view of the first editor factory that accepts its type.
        /// </summary>
        public IEditorView OpenEditorView(int nProjectHandle, Guid objectGuid)
        {
            IMetaObjectStub stub = ComponentModelHost.Singleton.GetSharedInstance<ObjectManager>().GetMetaObjectStub(nProjectHandle, objectGuid);
            IModelessEditorViewFactory factory = ComponentModelHost.Singleton.CreateInstances<IModelessEditorViewFactory>()
                .FirstOrDefault(f => f.AcceptsObjectType(stub.ObjectType, new Type[0]));
            if (factory == null)
            {
                throw new InvalidOperationException("No editor for " + stub.ObjectType.FullName);
            }
            IEditorView view = factory.Create();
            view.Editor.SetObject(nProjectHandle, objectGuid);
            view.Editor.Reload();
            KeyValuePair<Guid, IEditorView> entry = new KeyValuePair<Guid, IEditorView>(objectGuid, view);
            _liOpenViews.Add(entry);
            view.Control.Disposed += (sender, e) => _liOpenViews.Remove(entry);
            return view;
        }

        /// <summary>
        /// Has every open editor save its pending changes into its object, as before a build.
        /// </summary>
        public void SaveEditors()
        {
            foreach (KeyValuePair<Guid, IEditorView> entry in _liOpenViews.ToArray())
            {
                entry.Value.Editor.Save(true);
            }
        }

        public IEditorView[] GetEditorViews(IMetaObjectStub stub)
        {
            if (stub == null)
            {
                return new IEditorView[0];
            }
            return _liOpenViews.Where(entry => entry.Key == stub.ObjectGuid).Select(entry => entry.Value).ToArray();
        }
    }
}
