// Stand-in for the Unity editor API: UnityEditor (the player build has no editor; the files that import it outside UNITY_EDITOR call none of its members).
namespace UnityEditor
{
    /// <summary>The editor's state: in the player the editor is never running.</summary>
    public static class EditorApplication
    {
        public static bool isPlaying => true;
    }
}
