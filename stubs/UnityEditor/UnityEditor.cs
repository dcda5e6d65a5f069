// Stand-in for the Unity editor API: UnityEditor (the player build has no editor; the files that import it outside UNITY_EDITOR call none of its members).
namespace UnityEditor
{
    /// <summary>The editor application: absent from the player, so nothing of it is called.</summary>
    public static class EditorApplication { }
}
