/*
 * Provides a modeless editor for objects implementing IPOULocObject, backed by a tree-table model
 * with one root node per application found under the device's parent object. Each node's tree is
 * built from that application's compile context. The columns come from the first application that
 * has a data manager, and the configured-location column offers "default" plus one choice per
 * located data area. The constructor loads the saved list of nodes with non-default locations.
 * RaiseChanged keeps that list current as cells are edited, and Save writes it back to the object
 * under the device guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.UndoManager;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
	[TypeGuid("{57974E94-F1B7-4264-9BEF-0325C4585466}")]
	class POUCodeLocEditorFactory : IModelessEditorViewFactory
	{
		#region IEditorViewFactory Members

		public IEditorView Create()
		{
			// Each call returns a new editor instance.
			return new POUCodeLocEditor();
		}
		#endregion

		#region INamedView Members

		public string Name
		{
			get { return Resources.POULocObject_Name; }
		}

		public string Description
		{
			// Description returns the same resource string as Name.
			get { return Resources.POULocObject_Name; }
		}

		public Icon SmallIcon
		{
			get { return APEnvironment.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.EmbeddedRuntimeExtension.Resources.POULoc_Small.ico"); }
		}

		public Icon LargeIcon
		{
			// The large icon reuses the small one, so both sizes show the same image.
			get { return SmallIcon; }
		}
		#endregion

		#region IMetaObjectViewFactory2 Members

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// Only the main object type is checked; embeddedObjectTypes plays no part in the
			// decision.
			return typeof(IPOULocObject).IsAssignableFrom(objectType);
		}

		#endregion
	}

	class POUCodeLocEditorModel : AbstractTreeTableModel, IDisposable
	{
		POUCodeLocEditor _editor;
		TreeTableView _ttv;		
		IUndoManager4 _undoManager;
        internal bool bChangedWarningShown = false;
		/// <summary>
		/// Holds the nodes whose configured location is not the default. It is filled in the
		/// constructor, updated by RaiseChanged and written back by Save.
		/// </summary>
		LList<POUCodeLocTreeTableNode> _liLocationChangedNodes = new LList<POUCodeLocTreeTableNode>();
		/// <summary>
		/// Column positions matter: Reload gives index 0 the colored renderer and index 3 the
		/// location choice editor.
		/// </summary>
		private readonly string[] HEADINGS = new string[] { Resources.Headings_Items, Resources.Headings_Type, Resources.Headings_CurrentLocation, Resources.Headings_ConfiguredLocation, Resources.Headings_CodeSize};

		public POUCodeLocEditorModel(POUCodeLocEditor Editor, TreeTableView ttv, IUndoManager4 undoManager)
			: base()
		{
			_editor = Editor;
			_ttv = ttv;
			POULocObject ob = _editor.MetaObject.Object as POULocObject;
			Guid guid = Helper.GetDeviceGuid(_editor.ProjectHandle, _editor.MetaObject.ObjectGuid);
			// Starts from the stored per-device list, so later edits and Save work on top of what
			// was saved before.
			_liLocationChangedNodes.AddRange(ob.GetLocationChangedNodes(guid));
			this._undoManager = undoManager;
		}
		public POUCodeLocEditor Editor
		{
			get { return _editor; }
		}
	
		/// <summary>
		/// Aktuelle Objektdaten in diesem Model neu holen
		/// </summary>
		public void Reload()
		{
			try
			{
				if (APEnvironment.Engine.Projects.PrimaryProject == null)
				{
					// This exception is caught at the end of Reload and shown as an error message
					// instead of propagating.
					throw new Exception("No Primary Projectfound!");
				}
				if (_editor.MetaObject == null)
				{
					return;
				}
				// Resetting the flag lets the change warning appear again after each reload.
				bChangedWarningShown = false;
				// remove all existing columns
				for (int i = UnderlyingModel.ColumnCount; --i >= 0; )
					UnderlyingModel.RemoveColumn(0);

				UnderlyingModel.ClearRootNodes();

				bool bColumnsCreated = false;
				foreach (IMetaObjectStub application in Helper.GetAllApplicationsByDeviceMO(_editor.MetaObject.ParentObjectGuid))
				{
					bool bModelIsPlcProject = true;
					POUCodeLocTreeTableNode node = new POUCodeLocTreeTableNode(this, application.Name, bModelIsPlcProject, application.ObjectGuid, _undoManager);
					ICompileContext12 cc = APEnvironment.LanguageModelMgr.GetCompileContext(application.ObjectGuid) as ICompileContext12;
					// With no compile context, the application still appears as an empty root
					// node, and an information message names it.
					if (cc == null)
					{
						UnderlyingModel.RemoveRootNode(node);
						POULocationMessage.ShowMessage(String.Format(Resources.POULocObject_Info_GenerateCode, application.Name), Severity.Information);
						UnderlyingModel.AddRootNode(node);
						UnderlyingModel.RaiseStructureChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(node), node));
						continue;
						
					}
					else
					{

						// areas in der ersten application auslesen
						IDataManager2 dataManager = cc.GetDataManager();
						// Columns are built only once, from the first application that has a data
						// manager; later applications share them.
						if (dataManager != null && !bColumnsCreated)
						{
							bColumnsCreated = true;

							// texte/tabellenauswahl für die spalten
							List<string> areaChoice = new List<string>();
							areaChoice.Add("default");
							foreach (IArea area in dataManager.Areas)
							{
								// Only located areas become choices, named from their index: area
								// 3 gives "area_3". The list then reads "default", "area_3", and
								// so on.
								if ((area.Flags & DataSegmentFlags.Located) != 0)
								{
									var areaname = "area_" + area.Index.ToString();
									areaChoice.Add(areaname);

								}
							}

							for (int i = 0; i < HEADINGS.Length; i++)
							{
								ITreeTableViewEditor te = TextBoxTreeTableViewEditor.TextBox;
								ITreeTableViewRenderer tr = LabelTreeTableViewRenderer.NormalString;
								bool locCol = false;
								if (i == 0)
									tr = ColoredPOULocRenderer.Singleton;
								if (i == 3)
								{
									locCol = true;
									// Editor and renderer get the same choice array, so displayed
									// values match the selectable ones.
									te = new FixedChoiceTreeTableViewEditor(areaChoice.ToArray());
									tr = new FixedChoiceTreeTableViewRenderer(areaChoice.ToArray());
								}
								UnderlyingModel.AddColumn(HEADINGS[i], HorizontalAlignment.Left, tr, te, locCol);
							}
						}


						// model tree erstellen
						node.CreateTree(cc, application.ObjectGuid, _liLocationChangedNodes);
						UnderlyingModel.AddRootNode(node);
						UnderlyingModel.RaiseStructureChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(node), node));
					}
				}
				// If no application supplied a data manager, columns are still created. Column 3
				// then has a plain text box instead of area choices and is not marked as the
				// location column.
				if (!bColumnsCreated)
				{
					for (int i = 0; i < HEADINGS.Length; i++)
					{
						// texte/tabellenauswahl für alle spalten
						ITreeTableViewEditor te = TextBoxTreeTableViewEditor.TextBox;
						ITreeTableViewRenderer tr = LabelTreeTableViewRenderer.NormalString;
						bool locCol = false;

						if (i == 0)
							tr = ColoredPOULocRenderer.Singleton;


						UnderlyingModel.AddColumn(HEADINGS[i], HorizontalAlignment.Left, tr, te, locCol);
					}
				}
				// The view is notified once, after all columns exist.
				RaiseColumnsChanged();

			}
			catch (Exception e)
			{
				// Any failure is reported here rather than rethrown, so the model may be left
				// partly filled.
				POULocationMessage.ShowMessage(e.Message, Severity.Error);
			}
		}

		/// <summary>
		/// remove all root nodes
		/// </summary>
		public void Clear()
		{
	
			UnderlyingModel.ClearRootNodes();
		}


		/// <summary>
		/// index of POUCodeLocTreeTableNode
		/// </summary>
		/// <param name="node">POUCodeLocTreeTableNode</param>
		/// <returns>index</returns>
		public int IndexOf(POUCodeLocTreeTableNode node)
		{
			// Only root nodes, the direct children of the sentinel, are searched; -1 means the
			// node is not a root.
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
			{
				// sollte User POU Index sein
				if (UnderlyingModel.Sentinel.GetChild(i) == node)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// get root layer
		/// </summary>
		/// <param name="iIndex"></param>
		/// <returns></returns>
		public POUCodeLocTreeTableNode GetNode(int iIndex)
		{
			// An out-of-range index gives null instead of throwing, as does a child of another
			// node type.
			if (iIndex < 0 || iIndex >= UnderlyingModel.Sentinel.ChildCount)
				return null;
			return UnderlyingModel.Sentinel.GetChild(iIndex) as POUCodeLocTreeTableNode;
		}

		/// <summary>
		/// get model node of a view node
		/// </summary>
		/// <param name="viewNode"></param>
		/// <returns></returns>
		public POUCodeLocTreeTableNode GetModelNode(TreeTableViewNode viewNode)
		{
			try
			{
				// Null is returned when the view node maps to a model node of another type.
				return _ttv.GetModelNode(viewNode) as POUCodeLocTreeTableNode;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// add root node to tree
		/// </summary>
		/// <param name="POULocTreeTableNode"></param>
		public void AddNode(POUCodeLocTreeTableNode POULocTreeTableNode)
		{
			try
			{
				UnderlyingModel.AddRootNode(POULocTreeTableNode);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// remove root node from tree
		/// </summary>
		/// <param name="POULocTreeTableNode"></param>
		public void RemoveNode(POUCodeLocTreeTableNode POULocTreeTableNode)
		{
			try
			{
				UnderlyingModel.RemoveRootNode(POULocTreeTableNode);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// insert root node into tree
		/// </summary>
		/// <param name="nIndex"></param>
		/// <param name="node"></param>
		public void InsertNode(int nIndex, POUCodeLocTreeTableNode node)
		{
			try
			{
				UnderlyingModel.InsertRootNode(nIndex, node);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Set by RaiseChanged and cleared by Save only after a successful write.
		/// </summary>
		bool _bDirty = false;
		public bool IsModified
		{
			get
			{
				return _bDirty;
			}
			set
			{
				_bDirty = value;
			}
		}

		internal void Save(bool bCommit)
		{
			// Nothing is written unless there are changes, the object exists and it is open for
			// modification.
			if (IsModified && Editor.MetaObject != null && Editor.MetaObject.IsToModify)
			{
				try
				{
					Guid guid = Helper.GetDeviceGuid(_editor.ProjectHandle, Editor.MetaObject.ObjectGuid);
					(Editor.MetaObject.Object as POULocObject).SetLocationChangedNodes(guid, _liLocationChangedNodes);
					// Exceptions are swallowed, so a failed write leaves IsModified true and the
					// change can be saved again later.
					IsModified = false;
				}
				catch
				{
				}
			}


		}

		public void RaiseChanged(POUCodeLocTreeTableNode nodeparam)
		{
			IsModified = true;
			// Keeps the list equal to the set of nodes not using the default location. A node set
			// to "area_2" is added; setting it back to "default" removes it.
			if (_liLocationChangedNodes.Contains(nodeparam))
			{
				if (nodeparam.UseDefaultLocation)
					_liLocationChangedNodes.Remove(nodeparam);
				else
					_liLocationChangedNodes[_liLocationChangedNodes.IndexOf(nodeparam)] = nodeparam;
			}
			else
			{
				if(!nodeparam.UseDefaultLocation)
					_liLocationChangedNodes.Add(nodeparam);
			}
			// Root nodes have no parent, so their change is raised with the node itself and index
			// 0.
			if (nodeparam.Parent != null)
				RaiseChanged(new TreeTableModelEventArgs(nodeparam.Parent, nodeparam.Parent.GetIndex(nodeparam), nodeparam));
			else
				RaiseChanged(new TreeTableModelEventArgs(nodeparam, 0, null));
		}

		#region IDisposable Members

		/// <summary>
		/// The model holds nothing that needs releasing here.
		/// </summary>
		public void Dispose()
		{

		}

		#endregion

	}
}
