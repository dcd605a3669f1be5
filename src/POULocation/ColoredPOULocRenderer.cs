/*
 * Draws tree-table cells that hold a POUCodeLocNodeData as an icon followed by coloured text. For
 * entries flagged Bold, the text after the last backslash is drawn in bold. DrawCell and
 * GetPreferredWidth split the name by the same rule, so the measured width matches what is drawn.
 * GetStringRepresentation returns the unsplit name. One static StringFormat and the shared
 * Singleton instance are reused across all calls.
 */
namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
  using PELTELOR.ElreVia.Controls.Controls;
  using System;
  using System.Drawing;
  using System.Drawing.Text;
  using System.Windows.Forms;

  internal class ColoredPOULocRenderer : ITreeTableViewRenderer
  {
    /// <summary>
    /// The string format.
    /// </summary>
    private static readonly StringFormat STRING_FORMAT = new StringFormat(StringFormat.GenericDefault)
    {
      Alignment = StringAlignment.Near,
      FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap,
      HotkeyPrefix = HotkeyPrefix.None,
      LineAlignment = StringAlignment.Center,
      Trimming = StringTrimming.EllipsisCharacter
    };

    /// <inheritdoc />
    public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
    {
      if (node == null) throw new ArgumentNullException("node");
      if (g == null) throw new ArgumentNullException("g");
      var treeView = node.View;
      if (treeView == null) throw new ArgumentException(Resources.ExceptionNodeNoView);

      // If the cell value is not POUCodeLocNodeData, the cast yields null and DrawCell draws
      // nothing.
      var data = node.CellValues[nColumnIndex] as POUCodeLocNodeData;
      var bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.TextAndImage);
      if (data != null)
      {
        // Places the icon 3 px from the left edge and centres it vertically. For example, a 20 px
        // high cell with a 16 px icon gives a top offset of (20-16)/2 = 2.
        var iconBounds = new Rectangle(bounds.Left + 3, bounds.Top + (bounds.Height - data.Icon.Height) / 2, data.Icon.Width, data.Icon.Height);
        g.DrawIcon(data.Icon, iconBounds);

        // The text area starts after the icon plus 6 px, which leaves 3 px of space on each side
        // of the icon.
        bounds.X += data.Icon.Width + 6;
        bounds.Width -= data.Icon.Width + 6;

        using (var color = new SolidBrush(data.Color))
        {
          // bold is the index of the last character of the regular prefix. With Bold set,
          // "Lib\\Sub\\Fb" gives 7, so "Lib\\Sub\\" is regular and "Fb" is bold. With Bold set and
          // no backslash, bold is -1 and the whole name is bold. Without Bold, bold is Length-1,
          // so the whole name is regular.
          int bold;
          if (data.Bold)
            bold = data.Name.LastIndexOf('\\');
          else
            bold = data.Name.Length - 1;
          if (bold >= 0)
          {
            var name = data.Name.Substring(0, bold + 1);
            g.DrawString(name, treeView.Font, color, bounds, STRING_FORMAT);
            // The measured prefix width, truncated to whole pixels, moves the bounds along so that
            // the bold part is drawn right after the prefix.
            var size = (int)g.MeasureString(name, treeView.Font, -1, STRING_FORMAT).Width;
            bounds.X += size;
            bounds.Width -= size;
          }
          if (data.Bold)
          {
            using (var boldFont = new Font(treeView.Font, FontStyle.Bold))
            {
              string libName;
              if (bold >= 0)
                libName = data.Name.Substring(bold + 1);
              else
                libName = data.Name;
              g.DrawString(libName, boldFont, color, bounds, STRING_FORMAT);
            }
          }
        }
      }
    }

    /// <inheritdoc />
    public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
    {
      if (node == null) throw new ArgumentNullException("node");

      var data = node.CellValues[nColumnIndex] as POUCodeLocNodeData;
      var bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.TextAndImage);
      // The editable area is the cell's text-and-image bounds minus the icon width plus 4 px.
      bounds.X += data.Icon.Width + 4;
      bounds.Width -= data.Icon.Width + 4;
      return bounds;
    }

    /// <inheritdoc />
    public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
    {
      if (node == null) throw new ArgumentNullException("node");
      if (g == null) throw new ArgumentNullException("g");
      var treeView = node.View;
      if (treeView == null) throw new ArgumentException(Resources.ExceptionNodeNoView);

      var data = node.CellValues[nColumnIndex] as POUCodeLocNodeData;
      // The width is the icon plus 4 px, plus the regular prefix, plus the remainder measured in
      // the bold font. As in DrawCell, a non-bold entry is all regular prefix.
      var width = data.Icon.Width + 4;
      int bold;
      if (data.Bold)
        bold = data.Name.LastIndexOf('\\');
      else
        bold = data.Name.Length - 1;
      if (bold >= 0)
      {
        var name = data.Name.Substring(0, bold + 1);
        width += (int)g.MeasureString(name, treeView.Font, -1, STRING_FORMAT).Width;
      }
      // The remainder is always measured in bold here. For a non-bold entry it is the empty
      // substring after the final character.
      using (var boldFont = new Font(treeView.Font, FontStyle.Bold))
      {
        string libName;
        if (bold >= 0)
          libName = data.Name.Substring(bold + 1);
        else
          libName = data.Name;
        width += (int)g.MeasureString(libName, boldFont, -1, STRING_FORMAT).Width;
      }
      return width;
    }

    /// <inheritdoc />
    public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
    {
      if (node == null) throw new ArgumentNullException("node");

      var data = node.CellValues[nColumnIndex] as POUCodeLocNodeData;
      if (data == null)
        return string.Empty;
      // Returns the full name, with no split into prefix and bold part.
      return data.Name;
    }

    /// <summary>
    /// Public singleton.
    /// </summary>
    internal static ColoredPOULocRenderer Singleton = new ColoredPOULocRenderer();
  }
}
