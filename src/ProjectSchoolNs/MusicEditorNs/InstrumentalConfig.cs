/*
 * An instrument asset built on Odin's SerializedScriptableObject, so the tone dictionary is
 * serialized. MusicEditorModule loads these from Resources and keys them by id.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 一件乐器：编号、名字、图标、音符块颜色和按音高序号排列的音
    /// </summary>
    [I18nText]
    public class InstrumentalConfig : Sirenix.OdinInspector.SerializedScriptableObject
    {
        /// <summary>
        /// The key that InstrumentalScore.InstrumentId and MusicEditorModule.GetInstrument look up.
        /// </summary>
        [UniqueId]
        public long id;

        public I18nText Name;
        public InstrumentalTypes type;
        public Sprite icon;
        public Color BlockColor = Color.white;

        /// <summary>
        /// 音高序号 → 音
        /// </summary>
        public Dictionary<int, Tone> tones = new Dictionary<int, Tone>();
    }
}
