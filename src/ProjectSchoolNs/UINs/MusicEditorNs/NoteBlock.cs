/*
 * Note widget that raises OnRightClick with its bound note on a right-button press and again on
 * the right-button click, so a full right click invokes it twice. Drag starts are marked used.
 */
using System;
using ProjectSchoolNs.MusicEditorNs;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.MusicEditorNs
{
    public class NoteBlock:UIInfoWidget<Note>, IBeginDragHandler, IPointerClickHandler, IPointerDownHandler
    {
        public Image blockImage;
        public Action<Note> OnRightClick;
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
                OnRightClick?.Invoke(data);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
                OnRightClick?.Invoke(data);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only marks the event as used; the block does no dragging of its own.
            eventData.Use();
        }
    }
}
