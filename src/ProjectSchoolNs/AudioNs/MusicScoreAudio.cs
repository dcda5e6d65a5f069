using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.MusicEditorNs;

namespace ProjectSchoolNs.AudioNs
{
    /// <summary>
    /// A player-made score offered beside the default events; a preview plays it once through a
    /// score player, and the score's Muv is what gets stored.
    /// </summary>
    class MusicScoreAudio : IAudio
    {
        MusicScorePlayer player;

        public MusicScoreAudio(MusicScore musicScore)
        {
            MusicScore = musicScore;
        }

        public MusicScore MusicScore { get; private set; }

        public string Name => MusicScore.MusicName;

        public bool CanPlay => MusicScore.MusicScoreData.Count > 0;

        public void Play()
        {
            // A previous play is cut off before the score starts again from its beginning.
            Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref player);
            player = Module<MusicEditorModule>.Instance.CreateMusicScorePlayer(MusicScore, false);
        }

        public void Stop()
        {
            Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref player);
        }

        public ModLocation Location => MusicScore.Location;
    }
}
