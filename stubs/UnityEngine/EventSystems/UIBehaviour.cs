// Stand-in for the Unity engine: UnityEngine.EventSystems.UIBehaviour (the UI components' base, its messages as protected virtuals).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The engine's UI messages as empty protected virtuals; IsActive reports isActiveAndEnabled.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
    }
}
