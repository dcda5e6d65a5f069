/*
 * Owns a pool of note blocks kept under noteRoot and forwards a maximum tick count to the keyboard
 * lines found among its children at Awake.
 */
using Zennerix;
using UnityEngine;
using FrameworkNs.PoolNs;

namespace ProjectSchoolNs.UINs.MusicEditorNs
{
    public class MusicWorkbench:MonoBehaviour
    {
        public RectTransform noteRoot;
        public NoteBlock notePrefab;

        ObjectPool<NoteBlock> notePool;
        public ObjectPool<NoteBlock> NotePool => notePool;

        MusicKeyboardLine[] musicKeyboardLines;
        private void Awake()
        {
            // Newly created and recycled blocks are both parented under noteRoot and deactivated,
            // so pooled blocks stay hidden until taken.
            notePool = new ObjectPool<NoteBlock>(10, OnCreateNote, OnRecyyleNote);
            // Collected once, and inactive children are skipped by default, so lines added or
            // activated later don't receive SetMaxTickCount.
            musicKeyboardLines=GetComponentsInChildren<MusicKeyboardLine>();
        }

        public void SetMaxTickCount(int tickCount)
        {
            foreach (var musicKeyboardLine in musicKeyboardLines)
            {
                musicKeyboardLine.SetMaxTicks(tickCount);
            }
        }
        void OnRecyyleNote(NoteBlock obj)
        {
            obj.transform.SetParent(noteRoot);
            obj.gameObject.SetActive(false);
        }

        NoteBlock OnCreateNote()
        {
            var go= Instantiate(notePrefab);
            go.transform.SetParent(noteRoot);
            go.gameObject.SetActive(false);
            // Instantiate on a component already returns the clone's NoteBlock, so this lookup
            // yields that same component.
            return go.GetComponent<NoteBlock>();
        }


    }
}
