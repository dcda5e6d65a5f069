/*
 * One instrument's part in a score, tied to an InstrumentalConfig by instrument id, with a mute
 * flag and its notes.
 */
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 乐谱中一件乐器的声部
    /// </summary>
    [Serializable]
    public class InstrumentalScore
    {
        public long InstrumentId;
        public bool IsMute;
        public List<Note> Notes = new List<Note>();
    }
}
