/*
 * A Windows Forms editor control that shows one project object in a tree-table view and edits it
 * through POUCodeLocEditorModel. SetObject records which object is shown, and the first Reload
 * then reads the object, builds the model and subscribes to language-model events. Save writes the
 * model into a writable copy of the object and hands that copy to the object manager. Clearing the
 * language model, generating code and lazy library loads each trigger Reload. Undo and redo go
 * through one undo manager, which is shared with the model.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;
using System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
    [TypeGuid("{61BCEAA2-B152-41B4-8C49-A809A30F69BE}")]
    public partial class POUCodeLocEditor : UserControl, IEditor, IEditorView, IView
    {

        #region Variables
        /// <summary>
        /// Together with _objectGuid this identifies the shown object; both are set by SetObject
        /// and compared by Equals and GetHashCode.
        /// </summary>
        int _nProjectHandle;
        Guid _objectGuid;
        /// <summary>
        /// Holds either the read-only or the writable form of the object, depending on which getter
        /// last replaced it.
        /// </summary>
        IMetaObject _metaObject;
        POUCodeLocEditorModel _pouModel;
        bool _bInitialized = false;
        IUndoManager4 _undoManager;
        /// <summary>
        /// Makes a nested call to Save return at once while a save is running.
        /// </summary>
        bool _bSaveInProgess = false;

        #endregion
        #region Construction

        public POUCodeLocEditor()
        {
            InitializeComponent();
            // Created in the constructor so that it exists before the model, which receives it in
            // InitializeIfNecessary.
            _undoManager = APEnvironment.CreateUndoMgr();
        }
        /// <summary>
        /// Runs its body only once, from Reload. SetObject must be called before the first Reload,
        /// because GetObjectToRead uses the stored handle and guid.
        /// </summary>
        private void InitializeIfNecessary() {
            if (!_bInitialized)
            {
                if (_metaObject == null)
                    this.GetObjectToRead();

                _pouModel = new POUCodeLocEditorModel(this, _treeTableView, _undoManager);
                _treeTableView.Model = _pouModel;

                _bInitialized = true;

                // Registered inside the one-time guard, so the disposal handler runs only when a
                // model and event subscriptions exist.
                Disposed += POULocEditor_Disposed;

                // Each of these three handlers only calls Reload, so the tree is rebuilt whenever
                // the language model changes.
                APEnvironment.LanguageModelMgr.AfterClearAll += LanguageModelMgr_AfterClearAll;
                APEnvironment.LanguageModelMgr.AfterGenerateCode += LanguageModelMgr_AfterGenerateCode;
                APEnvironment.LanguageModelMgr.AfterLazyLibraryLoad += LanguageModelMgr_AfterLazyLibraryLoad;
            }
        }

        void LanguageModelMgr_AfterLazyLibraryLoad(object sender, EventArgs e)
        {
            Reload();
        }

        void LanguageModelMgr_AfterGenerateCode(object sender, CompileEventArgs e)
        {
            Reload();
        }

        void LanguageModelMgr_AfterClearAll(object sender, EventArgs e)
        {
            Reload();
        }
        void POULocEditor_Disposed(object sender, EventArgs e)
        {
            // Undoes exactly what InitializeIfNecessary set up: it releases the model and removes
            // the three event handlers.
            _pouModel.Dispose();
            APEnvironment.LanguageModelMgr.AfterClearAll -= LanguageModelMgr_AfterClearAll;
            APEnvironment.LanguageModelMgr.AfterGenerateCode -= LanguageModelMgr_AfterGenerateCode;
            APEnvironment.LanguageModelMgr.AfterLazyLibraryLoad -= LanguageModelMgr_AfterLazyLibraryLoad;
        }

        #region Mandatory interface members IEditor/IEditorBase

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
        }

        
        
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;

        }
        public void Reload()
        {
            try
            {
                // Old undo entries are dropped because the model is cleared and refilled below.
                _undoManager.Clear();
                // Paired with EndUpdate in the finally block, so the view resumes drawing even if
                // loading throws.
                _treeTableView.BeginUpdate();
                InitializeIfNecessary();
                _pouModel.Clear();
                _pouModel.Reload();
                // Only top-level nodes are expanded here; deeper nodes keep their default state.
                if (_treeTableView.Nodes.Count > 0)
                {
                    foreach (TreeTableViewNode node in _treeTableView.Nodes)
                    {
                        node.Expand();
                    }
                }
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
        }

        public void Save(bool bCommit)
        {
            // Does nothing when the model reports no changes or a save is already running.
            if(!_bSaveInProgess && _pouModel.IsModified)
            {
                _bSaveInProgess = true;
                try
                {
                    // Switches _metaObject to a writable copy before the model writes into it.
                    this.GetObjectToModify();
                    _pouModel.Save(bCommit);
                    APEnvironment.ObjectMgr.SetObject(_metaObject, true, this.Editor);
                    GetObjectToRead();
                }
                finally
                {
                    _bSaveInProgess = false;
                }
            }
        }

        public IMetaObject GetObjectToRead()
        {
            // Fetches only when nothing is cached. After GetObjectToModify has run, it returns the
            // writable object.
            if (_metaObject == null)
                _metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            return _metaObject;
        }

        public IMetaObject GetObjectToModify()
        {
            try
            {
                // Fetches again when nothing is cached or the cached object is read-only, and
                // reuses an object that is already writable.
                if (_metaObject == null || !_metaObject.IsToModify)
                    _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                return _metaObject;
            }
            catch(Exception e)
            {
                // Keeps the original message and puts the caught exception in InnerException.
                throw new Exception(e.Message, e);
            }
        }

        public IEditor Editor
        {
            get { return this; }
        }
        #endregion

        #region not used by this editor
        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = 0;
            nLength = 0;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }
        #endregion

        #region IView
        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public System.Windows.Forms.Control[] Panes
        {
            get { return null; }
        }

        public string Caption
        {
            get 
            {
                // In the designer no object is set, so a fixed text is returned instead of asking
                // the object manager.
                if (this.DesignMode)
                {
                    return "POULocEditor";
                }
                return APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
            }
            
        }

        public string Description
        {
            get 
            {
                if (this.DesignMode)
                {
                    return "POULocEditor";
                }
                return APEnvironment.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
            }

            
        }

        public Icon SmallIcon
        {
            get
            {
                return APEnvironment.Engine.ResourceManager.GetIcon(this.GetType(),
                     "PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULoc_Small.ico");
            }
        }

        public Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Enables only Undo and Redo, and only while the undo manager has a step in that
        /// direction.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == CmdGuids.EditUndo && _undoManager.CanUndo)
                return true;
            if (commandGuid == CmdGuids.EditRedo && _undoManager.CanRedo)
                return true;
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            // Checks again here, so a command that cannot run at the moment does nothing.
            if (commandGuid == CmdGuids.EditUndo && _undoManager.CanUndo)
                _undoManager.Undo();
            if (commandGuid == CmdGuids.EditRedo && _undoManager.CanRedo)
                _undoManager.Redo();
        }

        public PELTELOR.ElreVia.Core.Views.DockingPosition DefaultDockingPosition
        {
            // Floating is the only docking position this view offers, both as default and as
            // possible value.
            get { return PELTELOR.ElreVia.Core.Views.DockingPosition.Floating; }
        }

        public PELTELOR.ElreVia.Core.Views.DockingPosition PossibleDockingPositions
        {
            get { return PELTELOR.ElreVia.Core.Views.DockingPosition.Floating; }
        }
        #endregion
        #endregion
        

        #region Other useful public members
        public override bool Equals(object obj)
        {
            POUCodeLocEditor other = obj as POUCodeLocEditor;
            // Two editors count as equal when they show the same object in the same project,
            // whatever their state.
            return other != null && _nProjectHandle == other._nProjectHandle && _objectGuid == other._objectGuid;
        }

        public override int GetHashCode()
        {
            // Uses only the two fields compared in Equals, so editors that are equal also get
            // equal hash codes.
            return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
        }
        #endregion


        

        private void cleanActiveApplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a primary project the click does nothing.
            if (APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                Guid commandId = new Guid("{83524479-d23b-4e4c-96f4-3e89898e7277}");
                ICommand command = APEnvironment.Engine.CommandManager.GetCommand(commandId);
                // Looks up the command by its fixed id and runs it in its batch form.
                command.ExecuteBatch(command.BatchCommand);
            }
        }

        private void generateCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                // Generates code for the primary project's active application. The
                // AfterGenerateCode subscription then reloads this editor.
                APEnvironment.LanguageModelMgr.GenerateCode(APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication, false, false);
            }
        }

        
    }
}
