using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
  /// <summary>
  /// Represents the node data for all project nodes.
  /// </summary>
  internal class POUCodeLocNodeData
  {
    /// <summary>
    /// Initializes a new <see cref="POUCodeLocNodeData"/> instance.
    /// </summary>
    /// <param name="node">The node.</param>
    internal POUCodeLocNodeData(POUCodeLocTreeTableNode node)
    {
      // Name, icon and colour are read from the node once, here. Later changes to the node do not
      // show in this data until a new instance is built.
      this.Name = node.Name;
      this.Icon = node.Icon;
      this.Color = node.Color;
      this.Bold = node != null;
    }

    /// <summary>
    /// Gets the icon.
    /// </summary>
    internal Icon Icon { get; private set; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    internal string Name { get; private set; }

    /// <summary>
    /// Gets the color.
    /// </summary>
    internal Color Color { get; private set; }

    /// <summary>
    /// Gets the bold.
    /// </summary>
    internal bool Bold { get; private set; }

    /// <summary>
    /// Gets the area index.
    /// </summary>
    internal uint AreaIndex { get; private set; }

    /// <summary>
    /// Gets the size.
    /// </summary>
    internal uint Size { get; private set; }

    /// <summary>
    /// Gets the library path.
    /// </summary>
    internal string LibraryPath { get; private set; }

    /// <inheritdoc />
    public override string ToString()
    {
      // The tree uses this text wherever it shows the cell as plain text.
      return this.Name;
    }
  }
}
