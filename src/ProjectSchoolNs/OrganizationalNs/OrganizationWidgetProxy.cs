/*
 * Lets organization widgets be stored in mod data as proxy objects and rebuilt later. A static
 * scan maps each widget type to a dedicated proxy type. Widgets without a dedicated proxy fall
 * back to a generic proxy, which stores the whole widget as JSON through the Sirenix
 * SerializationUtility and keeps its Unity object references in a separate list. The conversion
 * back skips null proxies and proxies that yield no widget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public abstract class OrganizationWidgetProxy
    {
        public abstract Type WidgetType { get; }

        public abstract void CopyFromWidget(OrganizationWidget widget);
        public abstract OrganizationWidget CopyToWidget();
    }

    /// <summary>
    /// 高级定制
    /// </summary>
    [Serializable]
    public class CommonOrganizationWidgetProxy : OrganizationWidgetProxy
    {
        /// <summary>
        /// The widget's UTF-8 JSON text; Unity object references are kept apart in unityObjects,
        /// and both are needed to rebuild the widget.
        /// </summary>
        [SerializeField] private string json;
        [SerializeField] private List<UnityEngine.Object> unityObjects;
        /// <summary>
        /// A null WidgetType keeps this proxy out of the type map, so it is used only as the
        /// fallback.
        /// </summary>
        public override Type WidgetType => null;

        public override void CopyFromWidget(OrganizationWidget widget)
        {
            using var ms = new MemoryStream(2048);
            // The out parameter replaces unityObjects on every call with the references gathered
            // during serialization.
            SerializationUtility.SerializeValueWeak(widget, ms, DataFormat.JSON, out unityObjects, null);
            json = Encoding.UTF8.GetString(ms.ToArray());
        }

        public override OrganizationWidget CopyToWidget()
        {
            using var ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            var deserialized = SerializationUtility.DeserializeValueWeak(ms, DataFormat.JSON, unityObjects, null);
            // Any result that is not an OrganizationWidget returns null, which ConvertToWidget
            // skips.
            if (deserialized is OrganizationWidget widget)
            {
                return widget;
            }

            return null;
        }
    }

    public static class OrganizationWidgetProxyUtil
    {
        private static readonly Dictionary<Type, Type> widgetTypeToProxyType;

        static OrganizationWidgetProxyUtil()
        {
            widgetTypeToProxyType = new Dictionary<Type, Type>();
            // Only this assembly is scanned. Each concrete proxy needs a parameterless constructor
            // for Activator.CreateInstance, and when two proxies report the same WidgetType, the
            // later one overwrites the earlier.
            var proxyTypes = typeof(OrganizationWidgetProxyUtil).Assembly.GetTypes();
            foreach (var type in proxyTypes)
            {
                if (type.IsAbstract
                 || !type.IsSubclassOf(typeof(OrganizationWidgetProxy))) continue;
                var proxy = (OrganizationWidgetProxy)Activator.CreateInstance(type);
                if (proxy.WidgetType == null) continue;

                widgetTypeToProxyType[proxy.WidgetType] = type;
            }
        }

        public static void ConvertToProxy(List<OrganizationWidget> widgets, List<OrganizationWidgetProxy> proxies)
        {
            foreach (var widget in widgets)
            {
                if (widget == null) continue;
                // The lookup matches the exact runtime type, so a subclass of a mapped widget type
                // falls back to the generic proxy.
                if (!widgetTypeToProxyType.TryGetValue(widget.GetType(), out var proxyType))
                {
                    proxyType = typeof(CommonOrganizationWidgetProxy);
                }

                var proxy = (OrganizationWidgetProxy)Activator.CreateInstance(proxyType);
                proxy.CopyFromWidget(widget);
                // Proxies are appended, and the list is not cleared first.
                proxies.Add(proxy);
            }
        }

        public static void ConvertToWidget(List<OrganizationWidgetProxy> proxies, List<OrganizationWidget> widgets)
        {
            foreach (var proxy in proxies)
            {
                if (proxy == null) continue;
                var widget = proxy.CopyToWidget();
                if (widget == null) continue;
                widgets.Add(widget);
            }
        }
    }
}
