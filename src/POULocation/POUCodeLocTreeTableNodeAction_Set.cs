using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
  /// <summary>
  /// An undoable change of one cell value of a node. It is applied through the node's
  /// SetValueUndoable in both directions.
  /// </summary>
  internal class POUCodeLocTreeTableNodeAction_Set : IUndoableAction
  {

    /// <summary>
    /// Node
    /// </summary>
    private POUCodeLocTreeTableNode _node;

    /// <summary>
    /// Value
    /// </summary>
    private object _value;

    /// <summary>
    /// Old Value
    /// </summary>
    private object _value_Old;

    /// <summary>
    /// Column Index
    /// </summary>
    private int _nColumnIndex;

    /// <summary> 
    /// Initializes a new instance of the <see cref="POUCodeLocTreeTableNodeAction_Set"/> class.
    /// </summary>
    /// <param name="node">Node</param> 
    /// <param name="nColumnIndex">Column Index</param>
    /// <param name="value">Value</param>
    public POUCodeLocTreeTableNodeAction_Set(POUCodeLocTreeTableNode node, int nColumnIndex, object value)
    {
      _node = node;
      _nColumnIndex = nColumnIndex;
      _value = value;
    }

    /// <summary>
    /// Gets the action description.
    /// </summary>
    public string Description
    {
      get { return "Set values of treenode"; }
    }

    /// <summary>
    /// Merges with a new action of the same type.
    /// </summary>
    /// <param name="action">The new action.</param>
    /// <returns><c>true</c> if the action could be merged; <c>false</c> otherwise.</returns>
    public bool Merge(IUndoableAction action)
    {
      // Never merges, so each set stays its own undo step.
      return false;
    }

    /// <summary>
    /// Redoes this action.
    /// </summary>
    /// <returns>The modified object.</returns>
    public object Redo()
    {
      // The old value is taken again on every Redo, so Undo returns to the state just before the
      // latest Redo. It is the cell value that SetValueUndoable reads (0 is the default location).
      _value_Old = _node.GetValue(_nColumnIndex);

      _node.SetValueUndoable(_nColumnIndex, _value);

      // The node is returned as the modified object for both Redo and Undo.
      return _node;
    }

    /// <summary>
    /// Undoes this action.
    /// </summary>
    /// <returns>The modified object.</returns>
    public object Undo()
    {
      _node.SetValueUndoable(_nColumnIndex, _value_Old);
      return _node;
    }

  }
}
