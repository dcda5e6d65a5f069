/*
 * Read-only contracts for extended property definitions: id, name, icon, value range and integer
 * flag, plus variants adding a grow value or an initial range.
 */
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
    public interface IExtendedPropertyDefinition
    {
        long Id { get; }
        string Name { get; }
        Sprite Icon{ get; }
        Vector2 Range { get; }
        bool IsInt { get; }
    }

    public interface IGrowExtendedPropertyDefinition : IExtendedPropertyDefinition
    {
        float GrowValue { get; }
    }

    public interface IInitializeExtendedPropertyDefinition : IExtendedPropertyDefinition
    {
        Vector2 InitRange { get; }
    }
}
