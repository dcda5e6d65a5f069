// Stand-in for the xNode add-on: the XNodeEditor namespace (editor-only; the player has no node editor, and its importers call none of it).
namespace XNodeEditor
{
    /// <summary>The node editor's settings: none in the player.</summary>
    public static class NodeEditorPreferences { }
}
