using System;

namespace ProjectSchoolNs.FocusNs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FocusProxyTargetAttribute: Attribute
    {
        /// <summary>
        /// 代理类型
        /// </summary>
        public Type[] ProxyTypes { get; set; }

        /// <summary>
        /// 检查回调方法
        /// </summary>
        public string CheckCallbackMethod { get; set; } = "OnCheckCallback";

        /// <summary>
        /// 组件字段
        /// </summary>
        public string ComponentField { get; set; } = "component";

        /// <summary>
        /// 添加回调方法
        /// </summary>
        public string AddCallbackMethod { get; set; } = "OnAddCallback";

        /// <summary>
        /// Calling this with no types gives ProxyTypes a zero-length array, not null, because of
        /// params.
        /// </summary>
        public FocusProxyTargetAttribute(params Type[] types)
        {
            ProxyTypes = types;
        }
    }
}
