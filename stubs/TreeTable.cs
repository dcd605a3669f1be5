// Stand-in for the host environment: the tree table model of the host's controls library, with the
// renderers and editors of its cells.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableNode
    {
        int ChildCount { get; }

        bool HasChildren { get; }

        ITreeTableNode GetChild(int nIndex);

        int GetIndex(ITreeTableNode node);

        object GetValue(int nColumnIndex);

        bool IsEditable(int nColumnIndex);

        void SetValue(int nColumnIndex, object value);
    }

    /// <summary>
    /// Tells of a change of the model; the view lays out and repaints for any change, so it keeps no
    /// detail of it.
    /// </summary>
    public class TreeTableModelEventArgs : EventArgs
    {
        public TreeTableModelEventArgs(ITreeTableNode parentNode, int nIndex, ITreeTableNode node)
        {
        }
    }

    public enum CellBoundsPortion
    {
        Entire,
        TextAndImage
    }

    public interface ITreeTableViewRenderer
    {
        void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g);

        int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);

        string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex);
    }

    public interface ITreeTableViewEditor
    {
        /// <summary>
        /// The control that edits the value; it hands the value that the user accepts to accept.
        /// </summary>
        Control BeginEdit(object value, Action<object> accept);
    }

    public class TreeTableColumn
    {
        public TreeTableColumn(string stCaption, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
        {
            Caption = stCaption;
            Renderer = renderer;
            Editor = editor;
            Editable = bEditable;
        }

        public string Caption { get; private set; }

        public ITreeTableViewRenderer Renderer { get; private set; }

        public ITreeTableViewEditor Editor { get; private set; }

        public bool Editable { get; private set; }
    }

    /// <summary>
    /// The underlying model: columns and root nodes, which hang under an invisible sentinel node.
    /// Changing them raises nothing; the owner raises the events when it is done.
    /// </summary>
    public class TreeTableModel
    {
        private readonly List<TreeTableColumn> _liColumns = new List<TreeTableColumn>();
        private readonly SentinelNode _sentinel = new SentinelNode();

        public event EventHandler<TreeTableModelEventArgs> StructureChanged;

        public event EventHandler ColumnsChanged;

        public event EventHandler<TreeTableModelEventArgs> Changed;

        public ITreeTableNode Sentinel
        {
            get { return _sentinel; }
        }

        public int ColumnCount
        {
            get { return _liColumns.Count; }
        }

        public TreeTableColumn GetColumn(int nIndex)
        {
            return _liColumns[nIndex];
        }

        public void AddColumn(string stCaption, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
        {
            _liColumns.Add(new TreeTableColumn(stCaption, alignment, renderer, editor, bEditable));
        }

        public void RemoveColumn(int nIndex)
        {
            _liColumns.RemoveAt(nIndex);
        }

        public void AddRootNode(ITreeTableNode node)
        {
            _sentinel.Children.Add(node);
        }

        public void InsertRootNode(int nIndex, ITreeTableNode node)
        {
            _sentinel.Children.Insert(nIndex, node);
        }

        public void RemoveRootNode(ITreeTableNode node)
        {
            _sentinel.Children.Remove(node);
        }

        public void ClearRootNodes()
        {
            _sentinel.Children.Clear();
        }

        public void RaiseStructureChanged(TreeTableModelEventArgs e)
        {
            if (StructureChanged != null)
            {
                StructureChanged(this, e);
            }
        }

        public void RaiseColumnsChanged()
        {
            if (ColumnsChanged != null)
            {
                ColumnsChanged(this, EventArgs.Empty);
            }
        }

        public void RaiseChanged(TreeTableModelEventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        private class SentinelNode : ITreeTableNode
        {
            public readonly List<ITreeTableNode> Children = new List<ITreeTableNode>();

            public int ChildCount
            {
                get { return Children.Count; }
            }

            public bool HasChildren
            {
                get { return Children.Count > 0; }
            }

            public ITreeTableNode GetChild(int nIndex)
            {
                return Children[nIndex];
            }

            public int GetIndex(ITreeTableNode node)
            {
                return Children.IndexOf(node);
            }

            public object GetValue(int nColumnIndex)
            {
                return null;
            }

            public bool IsEditable(int nColumnIndex)
            {
                return false;
            }

            public void SetValue(int nColumnIndex, object value)
            {
                throw new InvalidOperationException("The sentinel holds no values.");
            }
        }
    }

    /// <summary>
    /// Base of a model that a TreeTableView shows.
    /// </summary>
    public abstract class AbstractTreeTableModel
    {
        protected AbstractTreeTableModel()
        {
            UnderlyingModel = new TreeTableModel();
        }

        public TreeTableModel UnderlyingModel { get; private set; }

        public ITreeTableNode Sentinel
        {
            get { return UnderlyingModel.Sentinel; }
        }

        public void RaiseColumnsChanged()
        {
            UnderlyingModel.RaiseColumnsChanged();
        }

        public void RaiseChanged(TreeTableModelEventArgs e)
        {
            UnderlyingModel.RaiseChanged(e);
        }
    }

    /// <summary>
    /// Draws the cell value as plain text.
    /// </summary>
    public class LabelTreeTableViewRenderer : ITreeTableViewRenderer
    {
        public static readonly LabelTreeTableViewRenderer NormalString = new LabelTreeTableViewRenderer();

        private static readonly StringFormat STRING_FORMAT = new StringFormat
        {
            LineAlignment = StringAlignment.Center,
            FormatFlags = StringFormatFlags.NoWrap,
            Trimming = StringTrimming.EllipsisCharacter
        };

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            using (Brush brush = new SolidBrush(node.View.ForeColor))
            {
                g.DrawString(GetStringRepresentation(node, nColumnIndex), node.View.Font, brush, node.GetBounds(nColumnIndex, CellBoundsPortion.TextAndImage), STRING_FORMAT);
            }
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return (int)Math.Ceiling(g.MeasureString(GetStringRepresentation(node, nColumnIndex), node.View.Font).Width);
        }

        public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return Convert.ToString(node.CellValues[nColumnIndex]);
        }
    }

    /// <summary>
    /// Draws the choice whose index the cell holds.
    /// </summary>
    public class FixedChoiceTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        private readonly string[] _astChoices;

        public FixedChoiceTreeTableViewRenderer(string[] astChoices)
        {
            _astChoices = astChoices;
        }

        public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            int nIndex = Convert.ToInt32(node.CellValues[nColumnIndex]);
            return nIndex >= 0 && nIndex < _astChoices.Length ? _astChoices[nIndex] : "";
        }
    }

    /// <summary>
    /// Edits the text of a cell; Enter accepts it.
    /// </summary>
    public class TextBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public static readonly TextBoxTreeTableViewEditor TextBox = new TextBoxTreeTableViewEditor();

        public Control BeginEdit(object value, Action<object> accept)
        {
            System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox { Text = Convert.ToString(value) };
            textBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    accept(textBox.Text);
                }
            };
            return textBox;
        }
    }

    /// <summary>
    /// Offers a fixed list of choices in a drop-down; choosing one accepts its index.
    /// </summary>
    public class FixedChoiceTreeTableViewEditor : ITreeTableViewEditor
    {
        private readonly string[] _astChoices;

        public FixedChoiceTreeTableViewEditor(string[] astChoices)
        {
            _astChoices = astChoices;
        }

        public Control BeginEdit(object value, Action<object> accept)
        {
            ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox.Items.AddRange(_astChoices);
            comboBox.SelectedIndex = Convert.ToInt32(value);
            comboBox.SelectedIndexChanged += (sender, e) => accept(comboBox.SelectedIndex);
            return comboBox;
        }
    }
}
