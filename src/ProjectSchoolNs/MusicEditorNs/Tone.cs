/*
 * One tone of an instrument: its localized name, its colour in the editor and the FMOD event
 * string that plays it.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 乐器的一个音：名字、编辑器中的颜色和播放的声音事件
    /// </summary>
    [Serializable]
    [I18nText]
    public class Tone
    {
        public I18nText name;
        public Color ToneColor = Color.white;
        public string FmodEvent;
    }
}
