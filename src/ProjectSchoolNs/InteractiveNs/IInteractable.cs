/*
 * Contract for targets a character can interact with: a type, an infinite-interaction flag, a
 * check that also receives a StringBuilder, a start that returns a hosting handle, and an end that
 * takes the handle back.
 */
using System.Text;
using static CharacterBehaviour.InteractiveNode;
using UnityEngine;

namespace ProjectSchoolNs.InteractiveNs
{
    public interface IInteractable
    {
        bool AllowInfiniteInteractive { get; }
        InteractiveType InteractiveType { get; }
        bool CheckCanInteractive(InteractiveNodeBehaviour entity, string ToDoEnter, StringBuilder sb);
        CharacterHosting StartInteract(InteractiveNodeBehaviour entity, string ToDoEnter, bool infiniteInteractive);
        void EndInteractive(CharacterHosting character);
    }
}
