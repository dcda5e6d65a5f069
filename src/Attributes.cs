/*
 * Declares attribute types that carry settings for recorded data. An abstract base holds the
 * range, view range, sampling time, value bounds, duration and an editable flag, and three
 * subclasses add a height or line-colour settings. Two Odin PropertyGroupAttribute subclasses
 * group inspector members by path; one of them also carries its own range, sampling and height
 * fields.
 */
using System;
using Color = UnityEngine.Color;
using UnityEngine;
using Sirenix.OdinInspector;

    public abstract class RecourdableAttribute : System.Attribute
    {
        public Vector2 range = new Vector2(0, 1000);
        public Vector2 ViewRange = new Vector2(0, 300);
        public float samplerTime;
        public float minValue = 0;
        public float maxValue = 100;
        public float Showduration=1000;
        public bool Editable;
        /// <summary>
        /// Neither height nor order is stored by this constructor, and every subclass shown calls
        /// it with the defaults.
        /// </summary>
        public RecourdableAttribute(int height = 50, float order = 0)
        { }
    }
    public class RecourdableStateDataAttribute : RecourdableAttribute
    {
       public float height = 30;
        public RecourdableStateDataAttribute() : base() { }
    }

    public class RecourdableEventDataAttribute : RecourdableAttribute
    {
        public RecourdableEventDataAttribute() : base() { }
    }

    public class RecourdableValueDataAttribute : RecourdableAttribute
    {
        public bool isGetColor;
        public Color lineColorValue;
        public float height = 60;
        /// <summary>
        /// In Odin Inspector a string starting with "@" is resolved as an expression, so this
        /// default evaluates to Color.green.
        /// </summary>
        public string lineColor = "@UnityEngine.Color.green";

        public RecourdableValueDataAttribute() : base() { }
    }

    public class RecourdableGroupAttribute : PropertyGroupAttribute
    {
        public RecourdableGroupAttribute(string path)
    : base(path)
        {
        }

        /// <summary>
        /// The override body is empty, so settings from other attributes that share this group path
        /// are not merged into this one.
        /// </summary>
        protected override void CombineValuesWith(PropertyGroupAttribute other)
        {
        }
    }

    public class RecourdableValueDataGroupAttribute : PropertyGroupAttribute
    {
        public Vector2 range;
        public Vector2 ViewRange;
        public float minValue, maxValue;
        public float samplerTime;

        public float samplerValue;
        public int height = 50;
        /// <summary>
        /// The order is handed to the PropertyGroupAttribute base and height is kept here; range,
        /// view range, bounds and sampling fields stay at their defaults unless set as named
        /// arguments where the attribute is used.
        /// </summary>
        public RecourdableValueDataGroupAttribute(string group, int height = 50, float order = 0) : base(group, order)
        {
            this.height = height;
        }

        protected override void CombineValuesWith(PropertyGroupAttribute other)
        {
        }
    }
