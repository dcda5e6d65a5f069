/*
 * Vector4-valued property base. Mutators either pick one component through the Dimension enum or
 * act on the whole vector: add, component-wise multiply, or scalar multiply. Each mutator fires
 * OnSetValue once, after the change. The nested factory sums the vectors of the float-vector
 * properties it is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public abstract class CharacterCustomProperty_Vector : AbstractCharacterProperty<Vector4>
    {
        public enum Dimension
        {
            x,
            y,
            z,
            w
        }

        /// <summary>
        /// Writes straight into one component of the value field. A Dimension value that matches no
        /// case leaves the vector unchanged, but OnSetValue still fires.
        /// </summary>
        public void SetValue(float value, Dimension dimension)
        {
            switch (dimension)
            {
                case Dimension.x:
                    this.value.x = value;
                    break;
                case Dimension.y:
                    this.value.y = value;
                    break;
                case Dimension.z:
                    this.value.z = value;
                    break;
                case Dimension.w:
                    this.value.w = value;
                    break;
            }
            OnSetValue();
        }

        /// <summary>
        /// Adds to one component only; for example, with y selected, (1,2,3,4) plus 5 gives
        /// (1,7,3,4).
        /// </summary>
        public void AddValue(float value, Dimension dimension)
        {
            switch (dimension)
            {
                case Dimension.x:
                    this.value.x += value;
                    break;
                case Dimension.y:
                    this.value.y += value;
                    break;
                case Dimension.z:
                    this.value.z += value;
                    break;
                case Dimension.w:
                    this.value.w += value;
                    break;
            }
            OnSetValue();
        }

        /// <summary>
        /// Scales one component only; the other three keep their values.
        /// </summary>
        public void MulValue(float value, Dimension dimension)
        {
            switch (dimension)
            {
                case Dimension.x:
                    this.value.x *= value;
                    break;
                case Dimension.y:
                    this.value.y *= value;
                    break;
                case Dimension.z:
                    this.value.z *= value;
                    break;
                case Dimension.w:
                    this.value.w *= value;
                    break;
            }
            OnSetValue();
        }

        /// <summary>
        /// Multiplies component by component, so (1,2,3,4) × (2,0,1,1) gives (2,0,3,4).
        /// </summary>
        public void MulValue(Vector4 value)
        {
            this.value.x *= value.x;
            this.value.y *= value.y;
            this.value.z *= value.z;
            this.value.w *= value.w;
            OnSetValue();
        }


        public void AddValue(Vector4 value)
        {
            this.value += value;
            OnSetValue();
        }

        /// <summary>
        /// Scales all four components by the same factor.
        /// </summary>
        public void MulValue(float value)
        {
            this.value *= value;
            OnSetValue();
        }

        protected abstract class VectorPropertyFactory<TProperty> : AbstractCharacterPropertyFactory<TProperty, Vector4>
            where TProperty : class, ICharacterCustomProperty, new()
        {
            /// <summary>
            /// Starts from the zero vector, so an empty list yields (0,0,0,0); for example,
            /// (1,0,0,0) + (0,2,0,0) gives (1,2,0,0).
            /// </summary>
            public override object PropertyAddition(IList<ICharacterCustomProperty> properties)
            {
                Vector4 value = new Vector4();
                for (int i = 0; i < properties.Count; i++)
                {
                    CharacterCustomProperty_Vector current = properties[i] as CharacterCustomProperty_Vector;
                    if (current != null)
                    {
                        value += current.Value;
                    }
                }
                return value;
            }
        }
    }
}
