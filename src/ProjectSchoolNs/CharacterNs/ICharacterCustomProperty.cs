/*
 * Persistent character need property with lifecycle hooks: setup on a character entity, shutdown,
 * day start and end, and an update that takes a delta time. It also exposes its type, its factory,
 * a boxed value, a destroy flag, a trait-to-need rate factor and a spread intensity.
 */
using Zennerix.CharacterSystem;
using Newtonsoft.Json;

namespace ProjectSchoolNs.CharacterNs
{
    [PersistentObject]
    public interface ICharacterCustomProperty
    {
        CharacterCustomPropertyType PropertyType { get; set; }

        AbstractCharacterPropertyFactory Factory { get; set; }

        /// <summary>
        /// 特质值转化为需求值的比例因子
        /// </summary>
        FrameworkNs.Property<float> SelfValueRateFactor { get; }

        void Setup(CharacterEntity characterEntity);

        void Shutdown();

        void DayStart();

        void Update(float deltaTime);

        void DayEnd();

        object Value { get; }

        bool isDestroy { get; set; }

        /// <summary>
        /// 传播系数
        /// </summary>
        float InfectIntensity { get; }
	}
}
