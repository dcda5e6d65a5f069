using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A node of a tree list: an icon and a name on a tab title, and the child nodes under
    /// childRoot. OnSelected is raised when its title opens; OnElementCreated (handed down to the
    /// children) when a child node is created.
    /// </summary>
    public class TreeViewElement : MonoBehaviour
    {
        [SerializeField] private TabTitle tabTitle;
        [SerializeField] private Image iconImage;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private Graphic background;
        [SerializeField] private TreeViewElement childPrefab;
        [SerializeField] private Transform childRoot;

        private SimpleElementContainer<TreeViewElement> elements;
        private bool listening;

        public Action<TreeViewElement> OnElementCreated { get; set; }

        public Action<TreeViewElement> OnSelected { get; set; }

        /// <summary>
        /// The data the node shows.
        /// </summary>
        public object CacheData { get; set; }

        public TabTitle TabTitle => tabTitle;

        public bool IsSelect => tabTitle && tabTitle.IsOn;

        public SimpleElementContainer<TreeViewElement> Elements =>
            elements ??= new SimpleElementContainer<TreeViewElement>(CreateChild);

        private void Awake()
        {
            Listen();
        }

        private void Listen()
        {
            if (listening || !tabTitle)
            {
                return;
            }
            listening = true;
            tabTitle.Events.OnOpened.AddListener(() => OnSelected?.Invoke(this));
        }

        private TreeViewElement CreateChild()
        {
            var prefab = childPrefab ? childPrefab : this;
            var child = Instantiate(prefab, childRoot ? childRoot : transform);
            child.OnElementCreated = OnElementCreated;
            child.Listen();
            OnElementCreated?.Invoke(child);
            return child;
        }

        public void SetContent(Sprite icon, string content)
        {
            if (iconImage)
            {
                iconImage.sprite = icon;
                iconImage.gameObject.SetActive(icon);
            }
            if (nameText)
            {
                nameText.text = content;
            }
        }

        public void SetTextColor(Color color)
        {
            if (nameText)
            {
                nameText.color = color;
            }
        }

        public void SetBgColor(Color color)
        {
            if (background)
            {
                background.color = color;
            }
        }
    }
}
