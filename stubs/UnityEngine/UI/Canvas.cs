// Stand-in for the Unity engine: UnityEngine.Canvas, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter, UI.CanvasScaler (UI module; state only, nothing is drawn).
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        /// <summary>Runs the pending layout rebuilds, as the engine does before drawing.</summary>
        public static void ForceUpdateCanvases()
        {
            UI.CanvasUpdateRegistry.PerformUpdate();
        }

        // Each frame, after the scripts' updates: the layouts marked dirty are rebuilt.
        void LateUpdate() => ForceUpdateCanvases();
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    /// <summary>Keeps the colour and alpha that fades set; nothing is drawn.</summary>
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public bool cull { get; set; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Keeps the resolution the UI was laid out for; nothing is scaled here.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }
}
