/*
 * Creates and destroys one UI widget of type T for an inspector page, either through a supplied
 * factory or by instantiating a named UI prefab. TakeWidget creates the widget only while none is
 * held, parents it under the given transform and reports it to CreateCallback and OnCreated.
 * RecycleWidget destroys the widget and clears the reference, so the next TakeWidget builds a new
 * one. Page and RedPointFullNames are carried for the inspector that owns the provider.
 */
namespace ProjectSchoolNs.UINs
{
    using System.Collections.Generic;
    using UnityEngine;
    using System;

    public class InspectorWidgetProvider<T> : IInspectorWidgetProvider where T: UnityEngine.Object
    {
        private readonly Func<T> createMethod;
        private readonly string prefabName;
        private readonly int page;
        private IList<string> redPointFullNames;
        private T instance;

        public int Page { get => this.page; }
        public IList<string> RedPointFullNames { get => redPointFullNames; set => redPointFullNames = value; }
        public T Instance => this.instance;
        public FrameworkNs.ICallback<T> CreateCallback { get; set; }
        public Action<T> OnCreated { get; set; }


        public InspectorWidgetProvider(string prefabName, int page, IList<string> redPointFullNames)
        {
            this.prefabName = prefabName;
            this.page = page;
            this.redPointFullNames = redPointFullNames;
        }

        public InspectorWidgetProvider(int page)
        {
            // Without a prefab name the type name of T is used, so the prefab has to be named
            // after the type.
            this.prefabName = typeof(T).Name;
            this.page = page;
        }

        public InspectorWidgetProvider(string prefabName, int page)
        {
            this.prefabName = prefabName;
            this.page = page;
        }

        public InspectorWidgetProvider(Func<T> createMethod, int page, IList<string> redPointFullNames)
        {
            this.createMethod = createMethod;
            this.page=page;
            this.redPointFullNames=redPointFullNames;
        }

        /// <summary>
        /// Without a page the widget goes on the inspector's first (info) page.
        /// </summary>
        public InspectorWidgetProvider(Func<T> createMethod, int page = OrganizationInspector.InfoPageIndex)
        {
            this.createMethod = createMethod;
            this.page = page;
        }

        public void TakeWidget(Transform parent)
        {
            // This uses Unity's object truthiness, so a destroyed instance counts as absent and is
            // rebuilt.
            if (this.instance)
            {
                return;
            }

            // A factory takes precedence, and the prefab name is used only when no factory was
            // given.
            if (this.createMethod is not null)
            {
                this.instance = this.createMethod();
                // Factory results are reparented without keeping their world position and reset to
                // unit scale; other Object types are kept as returned.
                if (this.instance is MonoBehaviour monoBehaviour)
                {
                    monoBehaviour.transform.SetParent(parent, false);
                    monoBehaviour.transform.localScale = Vector3.one;
                }
                else if (this.instance is GameObject go)
                {
                    go.transform.SetParent(parent, false);
                    go.transform.localScale = Vector3.one;
                }
            }
            else
            {
                var prefab = Zennerix.ObjectTable.GetUIPrefab<T>(prefabName);
                if (prefab)
                {
                    this.instance = UnityEngine.Object.Instantiate(prefab, parent, false);
                }
                else
                {
                    // A missing prefab leaves no instance, and both callbacks below still run with
                    // that empty value.
                    this.instance = default;
                }
            }

            this.CreateCallback?.Invoke(this.instance);
            this.OnCreated?.Invoke(this.instance);
        }

        public void RecycleWidget()
        {
            // Only GameObject and MonoBehaviour instances are destroyed; for any other type the
            // reference is just cleared.
            if(this.instance is GameObject go && go)
            {
                UnityEngine.Object.Destroy(go);
            }
            else if(this.instance is MonoBehaviour monoBehaviour && monoBehaviour)
            {
                UnityEngine.Object.Destroy(monoBehaviour.gameObject);
            }
            this.instance = default;
        }
    }
}
