/*
 * A serializable score made of a name, a tempo, a type, a location and the instrument parts. The
 * parameterless constructor is used when reading JSON, and the named one gives a new score a fresh
 * unique id. Its MUV joins Location and Id.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 一首乐谱：名字、速度、类型（歌曲或铃声）和各乐器声部；模组里的乐谱 Location 为所在模组
    /// </summary>
    [Serializable]
    public class MusicScore
    {
        public long Id;
        public string MusicName;
        /// <summary>
        /// New and deserialized scores get 120 unless a value is set.
        /// </summary>
        public int BPM = 120;
        public MusicType Type;
        /// <summary>
        /// Part of Muv, so changing it changes the key under which MusicEditorModule stores the
        /// score.
        /// </summary>
        public ModLocation Location;
        public List<InstrumentalScore> MusicScoreData = new List<InstrumentalScore>();

        public MusicScore()
        {
        }

        public MusicScore(string musicName, MusicType type)
        {
            Id = Utilities.NewUniqueLongId();
            MusicName = musicName;
            Type = type;
        }

        /// <summary>
        /// 带来源的编号，学校设置的校歌等按它引用
        /// </summary>
        public MUV<long> Muv => new MUV<long>(Location, Id);
    }
}
