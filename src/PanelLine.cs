/*
 * One line of the panel: its text, its type size and the space above it. Lines are rebuilt by the
 * session every time and compared with the ones shown, so layout is skipped when nothing changed.
 */
namespace ControlCompanyReloaded
{
    internal sealed class PanelLine
    {
        internal readonly string Text;
        internal readonly int Size;
        internal readonly float Gap;

        internal PanelLine(string text, int size, float gap)
        {
            Text = text;
            Size = size;
            Gap = gap;
        }

        internal bool Same(PanelLine other)
            => other != null && string.Equals(Text, other.Text, System.StringComparison.Ordinal)
                && Size == other.Size && Gap == other.Gap;
    }
}
