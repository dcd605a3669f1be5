// Stand-in for the host environment: the tree table control of the host's controls library. It
// shows a header and one row per visible node, draws each cell with its column's renderer and edits
// a cell with its column's editor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>
    /// The view's row of a model node.
    /// </summary>
    public class TreeTableViewNode
    {
        private List<TreeTableViewNode> _liNodes;

        internal TreeTableViewNode(TreeTableView view, ITreeTableNode modelNode, int nDepth)
        {
            View = view;
            ModelNode = modelNode;
            Depth = nDepth;
        }

        public TreeTableView View { get; private set; }

        internal ITreeTableNode ModelNode { get; private set; }

        internal int Depth { get; private set; }

        internal int RowIndex { get; set; }

        public bool IsExpanded { get; private set; }

        public object[] CellValues
        {
            get { return Enumerable.Range(0, View.ColumnCount).Select(nColumn => ModelNode.GetValue(nColumn)).ToArray(); }
        }

        public IList<TreeTableViewNode> Nodes
        {
            get
            {
                if (_liNodes == null)
                {
                    _liNodes = Enumerable.Range(0, ModelNode.ChildCount)
                        .Select(nIndex => View.CreateViewNode(ModelNode.GetChild(nIndex), Depth + 1)).ToList();
                }
                return _liNodes;
            }
        }

        public void Expand()
        {
            IsExpanded = true;
            View.OnExpansionChanged(this);
        }

        public void Collapse()
        {
            IsExpanded = false;
            View.OnExpansionChanged(this);
        }

        public Rectangle GetBounds(int nColumnIndex, CellBoundsPortion portion)
        {
            return View.GetCellBounds(this, nColumnIndex, portion);
        }
    }

    public class TreeTableView : Control
    {
        private const int CELL_PADDING = 6;
        private AbstractTreeTableModel _model;
        private List<TreeTableViewNode> _liNodes = new List<TreeTableViewNode>();
        private List<TreeTableViewNode> _liRows = new List<TreeTableViewNode>();
        private readonly HashSet<ITreeTableNode> _setExpanded = new HashSet<ITreeTableNode>();
        private int[] _anColumnWidths = new int[0];
        private bool _bStructureDirty;
        private int _nUpdateCount;
        private Control _editControl;

        public TreeTableView()
        {
            DoubleBuffered = true;
            Indent = 20;
            ShowPlusMinus = true;
            OpenEditOnDblClk = true;
        }

        #region Settings
        public BorderStyle BorderStyle { get; set; }
        public bool DoNotShrinkColumnsAutomatically { get; set; }
        public bool ForceFocusOnClick { get; set; }
        public bool GridLines { get; set; }
        public ColumnHeaderStyle HeaderStyle { get; set; }
        public bool HideSelection { get; set; }
        public bool ImmediateEdit { get; set; }
        public int Indent { get; set; }
        public bool KeepColumnWidthsAdjusted { get; set; }
        public bool MultiSelect { get; set; }
        public bool NoSearchStrings { get; set; }
        public bool OpenEditOnDblClk { get; set; }
        public bool ReadOnly { get; set; }
        public bool Scrollable { get; set; }
        public bool ShowLines { get; set; }
        public bool ShowPlusMinus { get; set; }
        public bool ShowRootLines { get; set; }
        public bool ToggleOnDblClk { get; set; }
        #endregion

        public AbstractTreeTableModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null)
                {
                    _model.UnderlyingModel.StructureChanged -= Model_StructureChanged;
                    _model.UnderlyingModel.ColumnsChanged -= Model_StructureChanged;
                    _model.UnderlyingModel.Changed -= Model_Changed;
                }
                _model = value;
                if (_model != null)
                {
                    _model.UnderlyingModel.StructureChanged += Model_StructureChanged;
                    _model.UnderlyingModel.ColumnsChanged += Model_StructureChanged;
                    _model.UnderlyingModel.Changed += Model_Changed;
                }
                Model_StructureChanged(this, EventArgs.Empty);
            }
        }

        internal int ColumnCount
        {
            get { return _model == null ? 0 : _model.UnderlyingModel.ColumnCount; }
        }

        /// <summary>
        /// The rows of the root nodes.
        /// </summary>
        public IList<TreeTableViewNode> Nodes
        {
            get
            {
                if (_bStructureDirty)
                {
                    _bStructureDirty = false;
                    ITreeTableNode sentinel = _model == null ? null : _model.Sentinel;
                    int nCount = sentinel == null ? 0 : sentinel.ChildCount;
                    _liNodes = Enumerable.Range(0, nCount).Select(nIndex => CreateViewNode(sentinel.GetChild(nIndex), 0)).ToList();
                }
                return _liNodes;
            }
        }

        public ITreeTableNode GetModelNode(TreeTableViewNode viewNode)
        {
            return viewNode.ModelNode;
        }

        public void BeginUpdate()
        {
            _nUpdateCount++;
        }

        public void EndUpdate()
        {
            if (--_nUpdateCount <= 0)
            {
                _nUpdateCount = 0;
                RefreshLayout();
            }
        }

        internal TreeTableViewNode CreateViewNode(ITreeTableNode modelNode, int nDepth)
        {
            TreeTableViewNode node = new TreeTableViewNode(this, modelNode, nDepth);
            if (_setExpanded.Contains(modelNode))
            {
                node.Expand();
            }
            return node;
        }

        internal void OnExpansionChanged(TreeTableViewNode node)
        {
            if (node.IsExpanded)
            {
                _setExpanded.Add(node.ModelNode);
            }
            else
            {
                _setExpanded.Remove(node.ModelNode);
            }
            RefreshLayout();
        }

        internal Rectangle GetCellBounds(TreeTableViewNode node, int nColumnIndex, CellBoundsPortion portion)
        {
            int nLeft = _anColumnWidths.Take(nColumnIndex).Sum();
            int nWidth = nColumnIndex < _anColumnWidths.Length ? _anColumnWidths[nColumnIndex] : 0;
            if (nColumnIndex == 0 && portion == CellBoundsPortion.TextAndImage)
            {
                int nTreeWidth = (node.Depth + 1) * Indent;
                nLeft += nTreeWidth;
                nWidth -= nTreeWidth;
            }
            return new Rectangle(nLeft, RowHeight * (node.RowIndex + 1), Math.Max(nWidth, 0), RowHeight);
        }

        private int RowHeight
        {
            get { return Math.Max(Font.Height + 4, 20); }
        }

        private void Model_StructureChanged(object sender, EventArgs e)
        {
            EndEdit();
            _bStructureDirty = true;
            if (_nUpdateCount == 0)
            {
                RefreshLayout();
            }
        }

        private void Model_Changed(object sender, TreeTableModelEventArgs e)
        {
            if (_nUpdateCount == 0)
            {
                RefreshLayout();
            }
        }

        /// <summary>
        /// Lists the visible rows, sizes the columns to their content and repaints.
        /// </summary>
        private void RefreshLayout()
        {
            if (_nUpdateCount > 0)
            {
                return;
            }
            foreach (TreeTableViewNode hidden in _liRows)
            {
                hidden.RowIndex = -1;
            }
            _liRows = new List<TreeTableViewNode>();
            AddVisibleRows(Nodes);
            _anColumnWidths = new int[ColumnCount];
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                for (int nColumn = 0; nColumn < ColumnCount; nColumn++)
                {
                    TreeTableColumn column = _model.UnderlyingModel.GetColumn(nColumn);
                    int nWidth = (int)g.MeasureString(column.Caption, Font).Width;
                    foreach (TreeTableViewNode node in _liRows)
                    {
                        int nTreeWidth = nColumn == 0 ? (node.Depth + 1) * Indent : 0;
                        nWidth = Math.Max(nWidth, nTreeWidth + column.Renderer.GetPreferredWidth(node, nColumn, g));
                    }
                    _anColumnWidths[nColumn] = nWidth + CELL_PADDING;
                }
            }
            Invalidate();
        }

        private void AddVisibleRows(IEnumerable<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in nodes)
            {
                node.RowIndex = _liRows.Count;
                _liRows.Add(node);
                if (node.IsExpanded)
                {
                    AddVisibleRows(node.Nodes);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int nHeight = RowHeight;
            using (Brush textBrush = new SolidBrush(ForeColor))
            using (Pen linePen = new Pen(SystemColors.ControlDark))
            {
                for (int nColumn = 0, nLeft = 0; nColumn < _anColumnWidths.Length; nLeft += _anColumnWidths[nColumn++])
                {
                    Rectangle header = new Rectangle(nLeft, 0, _anColumnWidths[nColumn], nHeight);
                    g.FillRectangle(SystemBrushes.Control, header);
                    g.DrawRectangle(linePen, header);
                    g.DrawString(_model.UnderlyingModel.GetColumn(nColumn).Caption, Font, textBrush, header.X + 2, header.Y + 3);
                }
                foreach (TreeTableViewNode node in _liRows)
                {
                    for (int nColumn = 0; nColumn < _anColumnWidths.Length; nColumn++)
                    {
                        g.SetClip(GetCellBounds(node, nColumn, CellBoundsPortion.Entire));
                        _model.UnderlyingModel.GetColumn(nColumn).Renderer.DrawCell(node, nColumn, g);
                        g.ResetClip();
                    }
                    if (ShowPlusMinus && node.ModelNode.HasChildren)
                    {
                        Rectangle box = GetPlusMinusBox(node);
                        g.DrawRectangle(linePen, box);
                        g.DrawLine(Pens.Black, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
                        if (!node.IsExpanded)
                        {
                            g.DrawLine(Pens.Black, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
                        }
                    }
                }
            }
            if (BorderStyle == BorderStyle.Fixed3D)
            {
                ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);
            }
        }

        private Rectangle GetPlusMinusBox(TreeTableViewNode node)
        {
            Rectangle cell = GetCellBounds(node, 0, CellBoundsPortion.Entire);
            return new Rectangle(cell.Left + node.Depth * Indent + (Indent - 9) / 2, cell.Top + (cell.Height - 9) / 2, 8, 8);
        }

        private bool HitTest(Point point, out TreeTableViewNode node, out int nColumn)
        {
            node = _liRows.FirstOrDefault(row => GetCellBounds(row, 0, CellBoundsPortion.Entire).Top <= point.Y && point.Y < GetCellBounds(row, 0, CellBoundsPortion.Entire).Bottom);
            nColumn = -1;
            for (int nIndex = 0, nLeft = 0; nIndex < _anColumnWidths.Length; nLeft += _anColumnWidths[nIndex++])
            {
                if (nLeft <= point.X && point.X < nLeft + _anColumnWidths[nIndex])
                {
                    nColumn = nIndex;
                }
            }
            return node != null && nColumn >= 0;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (ForceFocusOnClick)
            {
                Focus();
            }
            TreeTableViewNode node;
            int nColumn;
            if (HitTest(e.Location, out node, out nColumn) && node.ModelNode.HasChildren && GetPlusMinusBox(node).Contains(e.Location))
            {
                if (node.IsExpanded)
                {
                    node.Collapse();
                }
                else
                {
                    node.Expand();
                }
            }
        }

        /// <summary>
        /// A double-click on an editable cell opens its column's editor; the value that the user
        /// accepts goes to the node.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TreeTableViewNode node;
            int nColumn;
            if (!HitTest(e.Location, out node, out nColumn))
            {
                return;
            }
            TreeTableColumn column = _model.UnderlyingModel.GetColumn(nColumn);
            if (OpenEditOnDblClk && !ReadOnly && column.Editable && node.ModelNode.IsEditable(nColumn))
            {
                EndEdit();
                ITreeTableNode modelNode = node.ModelNode;
                _editControl = column.Editor.BeginEdit(modelNode.GetValue(nColumn), value =>
                {
                    EndEdit();
                    modelNode.SetValue(nColumn, value);
                });
                _editControl.Bounds = GetCellBounds(node, nColumn, CellBoundsPortion.Entire);
                _editControl.KeyDown += (sender, args) =>
                {
                    if (args.KeyCode == Keys.Escape)
                    {
                        EndEdit();
                    }
                };
                Controls.Add(_editControl);
                _editControl.Focus();
            }
            else if (ToggleOnDblClk && node.ModelNode.HasChildren)
            {
                if (node.IsExpanded)
                {
                    node.Collapse();
                }
                else
                {
                    node.Expand();
                }
            }
        }

        private void EndEdit()
        {
            if (_editControl != null)
            {
                Controls.Remove(_editControl);
                _editControl = null;
                Focus();
            }
        }
    }
}
