/*
 * Edits and plays back tick-based music scores through FMOD. MusicScoreEditor holds a working copy
 * of a MusicScore with one InstrumentalScoreEditor per instrument, each grouping its notes by tick
 * column; OnSave writes these back into new score objects and OnRestore rebuilds them from the raw
 * data. MusicScorePlayer flattens a finished score into a tick-to-note table once and plays it
 * with no editing. Both play on a thread-pool task started by Play and cancelled by Stop: each
 * tick they start an FMOD event per note, file it under the tick where the note ends, and stop it
 * when playback reaches that tick or wraps. Shared dictionaries and lists are locked on their own
 * instances because the playback task and callers touch them at the same time.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FMODUnity;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using Debug = UnityEngine.Debug;
using EventInstance = FMOD.Studio.EventInstance;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// Editable score with its own playback loop; the playback task writes ticks and
    /// oneTickProgress while the public properties read them.
    /// </summary>
    public class MusicScoreEditor : MusicEditorBase
    {
        /// <summary>
        /// Guarded by locking on the list itself; PlayNote iterates a snapshot taken under this
        /// lock, so edits during playback don't disturb its loop.
        /// </summary>
        List<InstrumentalScoreEditor> instrumentalScoreEditors = new List<InstrumentalScoreEditor>();
        CancellationTokenSource? cts;
        MusicScore raw;
        string musicName = null!;
        int ticks;
        float oneTickProgress;
        int bpm;
        bool isPlaying;

        /// <summary>
        /// Sounding FMOD instances keyed by the tick at which they must be stopped (note start plus
        /// length); the lists come from CollectionPool and go back to it once handled.
        /// </summary>
        Dictionary<int, List<EventInstance>> eventInstanceDict = new Dictionary<int, List<EventInstance>>();

        public MusicScore Raw => raw;

        /// <summary>
        /// Number of ticks before playback wraps, e.g. 64 for a Song and 16 for Ringtones.
        /// </summary>
        public int MaxTicks => MusicUtil.MaxTick(raw.Type);
        public float MusicLength => MaxTicks * TickTimeLength;

        /// <summary>
        /// 可变属性
        /// </summary>
        public List<InstrumentalScoreEditor> InstrumentalScoreEditors => instrumentalScoreEditors;

        public string MusicName
        {
            get => musicName;
            set => this.ModifyProperty(ref musicName, value);
        }

        public MusicType MusicType => raw.Type;

        public bool IsPlaying => isPlaying;
        public int Ticks => ticks;

        /// <summary>
        /// ticks already points past the tick being played, so ticks - 1 is its start; at 120 BPM
        /// with ticks = 3 and 0.05 s into the tick this gives 2 * 0.125 + 0.05 = 0.3 s.
        /// </summary>
        public float SmoothPlaytime => Mathf.Max(ticks - 1, 0) * TickTimeLength + oneTickProgress;

        public int BPM => bpm;
        /// <summary>
        /// One tick is a quarter of a beat: 120 BPM gives 0.5 s per beat and 0.125 s per tick, so a
        /// 64-tick Song lasts 8 s. bpm must be above zero for a finite length.
        /// </summary>
        public float TickTimeLength => (60f / bpm) * 0.25f;
        public float PlayProgress => (SmoothPlaytime) / MusicLength;

        /// <summary>
        /// Starts an unsaved score: isNew is set and a fresh MusicScore of the given name and type
        /// becomes raw before Restore runs.
        /// </summary>
        public MusicScoreEditor(string musicName, MusicType musicType)
        {
            isNew = true;
            raw = new MusicScore(musicName, musicType);
            Restore();
        }

        /// <summary>
        /// Wraps an existing score object as raw, with isNew cleared, before Restore runs.
        /// </summary>
        public MusicScoreEditor(MusicScore musicScore)
        {
            isNew = false;
            raw = musicScore;
            Restore();
        }

        /// <summary>
        /// Creates an editor for the instrument with no notes and appends it under the list lock;
        /// PlayNote picks it up from the next tick it reaches.
        /// </summary>
        public InstrumentalScoreEditor AddInstrumentalScoreEditor(InstrumentalConfig instrumentalConfig)
        {
            InstrumentalScoreEditor instrumentalScoreEditor = new InstrumentalScoreEditor(instrumentalConfig);
            lock (instrumentalScoreEditors)
                instrumentalScoreEditors.Add(instrumentalScoreEditor);
            return instrumentalScoreEditor;
        }

        public void RemoveInstrumentalScoreEditor(InstrumentalScoreEditor instrumentalScoreEditor)
        {
            lock (instrumentalScoreEditors)
                instrumentalScoreEditors.Remove(instrumentalScoreEditor);
        }

        /// <summary>
        /// Ignored while already playing. Any earlier token source is cancelled before a new one is
        /// made, so a previous loop sees cancellation; without fromStart playback resumes from the
        /// current ticks.
        /// </summary>
        public void Play(bool fromStart)
        {
            if (isPlaying)
                return;
            isPlaying = true;

            if (fromStart)
            {
                ticks = 0;
                oneTickProgress = 0;
            }

            cts?.Cancel();
            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(() => { UpdatePlay(token); }, cts.Token);
        }

        /// <summary>
        /// ticks are reset before the early return so a stopped editor can still be rewound, and
        /// again at the end so any tick the playback task advanced while being cancelled is
        /// overwritten.
        /// </summary>
        public void Stop(bool reset)
        {
            if (reset)
            {
                ticks = 0;
                oneTickProgress = 0;
            }

            if (isPlaying == false)
                return;

            // Cleared first so a Play call after this point starts a new loop.
            isPlaying = false;
            try
            {
                cts?.Cancel();
                cts = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // Stops every sounding note; cancelling the token alone would leave started FMOD
                // instances playing.
                CleanAudio();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (reset)
            {
                ticks = 0;
                oneTickProgress = 0;
            }
        }

        /// <summary>
        /// Stops and releases every instance under the dictionary lock and returns the lists to the
        /// pool; if one stop throws, the exception is logged and the rest of that pass is skipped,
        /// but the dictionary is still cleared.
        /// </summary>
        void CleanAudio()
        {
            lock (eventInstanceDict)
            {
                try
                {
                    foreach (var (_, eventInstances) in eventInstanceDict)
                    {
                        foreach (var eventInstance in eventInstances)
                        {
                            eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            eventInstance.release();
                        }

                        CollectionPool.Recycle(eventInstances);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                eventInstanceDict.Clear();
            }
        }

        /// <summary>
        /// Splits a time into whole ticks plus the remainder inside the tick: at 120 BPM, 0.3 s
        /// gives ticks = 2 and oneTickProgress = 0.05.
        /// </summary>
        public void SetPlayTime(float playTime)
        {
            ticks = Mathf.FloorToInt(playTime / TickTimeLength);
            oneTickProgress = playTime - ticks * TickTimeLength;
        }

        /// <summary>
        /// Jumps to the start of a tick; the next loop iteration plays that column.
        /// </summary>
        public void SetTicks(int ticks)
        {
            this.ticks = ticks;
            oneTickProgress = 0;
        }

        /// <summary>
        /// Stored as given, without clamping; UpdatePlay recomputes the tick length every
        /// iteration, so a change during playback takes effect from the next tick.
        /// </summary>
        public void SetBPM(int bpm)
        {
            this.bpm = bpm;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread until the token is cancelled: play the current column,
        /// advance ticks, then wait one tick length while updating oneTickProgress.
        /// </summary>
        void UpdatePlay(CancellationToken token)
        {
            System.Timers.Timer? timer = null;
            //Note当前每拍播放不考虑位置
            while (token.IsCancellationRequested == false)
            {
                //Fix: 每小节需要重置，解决bpm不对齐
                if (ticks >= MusicUtil.MaxTick(MusicType))
                {
                    // Wrapping also stops everything still sounding, including notes whose end
                    // tick lies past the last tick: a note at tick 62 with length 4 in a 64-tick
                    // Song ends at 66 and is stopped here.
                    ticks = 0;
                    try
                    {
                        CleanAudio();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                try
                {
                    // Exceptions from one tick are swallowed so a single bad note does not end the
                    // loop.
                    PlayNote(ticks);
                }
                catch
                {
                    // ignored
                }

                // Advanced before waiting, which is why SmoothPlaytime subtracts one.
                ticks++;
                var now = DateTime.Now;
                // Tick length in milliseconds, e.g. 125 at 120 BPM.
                float milliseconds = TickTimeLength * 1000;
                // The one timer is created on the first tick and reused; with AutoReset off it
                // disables itself after one elapse, which ends the wait loop below.
                timer ??= new System.Timers.Timer(milliseconds);
                //安排下一轮
                timer.AutoReset = false;
                timer.Interval = milliseconds;
                timer.Start();
                oneTickProgress = 0;
                while (timer.Enabled && token.IsCancellationRequested == false)
                {
                    // Fraction of the tick elapsed by wall clock, clamped so progress never
                    // exceeds one tick length.
                    var t = (float)((DateTime.Now - now).TotalMilliseconds / milliseconds);
                    oneTickProgress = Mathf.Clamp01(t) * TickTimeLength;
                    Task.Yield();
                }

                timer.Stop();
            }

            // The timer is disposed only when the loop exits through cancellation.
            timer?.Dispose();
        }

        /// <summary>
        /// Starts every note beginning at this tick, then stops the instances filed under this
        /// tick. Starting comes first, so a note of length 0 has endPos equal to tick and is
        /// stopped in the same call.
        /// </summary>
        void PlayNote(int tick)
        {
            lock (eventInstanceDict)
            {
                InstrumentalScoreEditor[] editors;
                // A copy is iterated so instruments can be added or removed while notes play.
                lock (instrumentalScoreEditors)
                    editors = instrumentalScoreEditors.ToArray();
                foreach (var instrumentalScoreEditor in editors)
                {
                    if (instrumentalScoreEditor.IsMute)
                        continue;

                    InstrumentalConfig config = instrumentalScoreEditor.Config;
                    List<Note>? notes;
                    // The column is copied under its lock, since the editing side may add or
                    // remove notes at the same time.
                    lock (instrumentalScoreEditor.ColNotes)
                        notes = instrumentalScoreEditor.ColNotes.TryGetValue(tick, out var colNotes) ? colNotes.ToList() : null;
                    if (notes != null)
                    {
                        foreach (var note in notes)
                        {
                            var tones = config.tones;
                            // Position.y picks the tone in the instrument's table; notes without a
                            // tone or with an empty FMOD event path are skipped without a sound.
                            if (tones.TryGetValue(note.Position.y, out var tone)
                                && string.IsNullOrEmpty(tone.FmodEvent) == false)
                            {
                                EventInstance eventInstance = RuntimeManager.CreateInstance(tone.FmodEvent);
                                //MM_LenghtB
                                int lenghtB = 0;
                                // MM_LenghtB is 1 for notes longer than one tick and 0 otherwise.
                                if (note.Length - 1 > 0)
                                {
                                    lenghtB = 1;
                                }

                                eventInstance.setParameterByName("MM_LenghtB", lenghtB);
                                eventInstance.start();
                                // Filed under the tick where the note ends: a note at x = 4 with
                                // Length 2 starts now and is stopped when PlayNote(6) runs.
                                var endPos = note.Position.x + note.Length;

                                //归还回收
                                if (eventInstanceDict.TryGetValue(endPos, out var eventInstanceList) == false)
                                {
                                    eventInstanceList = CollectionPool.GetCollection<List<EventInstance>>();
                                    eventInstanceDict[endPos] = eventInstanceList;
                                }

                                eventInstanceList.Add(eventInstance);
                            }
                        }
                    }
                }

                // No instances end on this tick, so nothing is stopped.
                if (eventInstanceDict.Remove(tick, out var eventInstances) == false)
                    return;
                
                foreach (var eventInstance in eventInstances)
                {
                    eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    eventInstance.release();
                }
                CollectionPool.Recycle(eventInstances);
            }
        }

        /// <summary>
        /// Builds a new MusicScore from the edited fields, keeping the id, type and location of
        /// raw, then passes it with raw to JsonUtilityEx.ApplyData; the raw reference itself is not
        /// reassigned.
        /// </summary>
        protected override void OnSave()
        {
            MusicScore musicScore = new MusicScore();
            musicScore.Id = raw.Id;
            musicScore.MusicName = musicName;
            musicScore.BPM = bpm;
            musicScore.Type = raw.Type;
            musicScore.Location = raw.Location;
            foreach (var instrumentalScoreEditor in instrumentalScoreEditors)
            {
                // Each editor is saved before its Raw is read; InstrumentalScoreEditor.OnSave
                // assigns that editor a new raw object.
                instrumentalScoreEditor.Save();
                musicScore.MusicScoreData.Add(instrumentalScoreEditor.Raw);
            }

            JsonUtilityEx.ApplyData(raw, musicScore);
        }

        /// <summary>
        /// Discards unsaved edits: name and BPM are read back and every instrument editor is
        /// rebuilt from raw.MusicScoreData, each looking up its config through MusicEditorModule.
        /// </summary>
        protected override void OnRestore()
        {
            musicName = raw.MusicName;
            bpm = raw.BPM;
            lock (instrumentalScoreEditors)
            {
                instrumentalScoreEditors.Clear();
                foreach (var instrumentalScore in raw.MusicScoreData)
                {
                    instrumentalScoreEditors.Add(new InstrumentalScoreEditor(instrumentalScore));
                }
            }
        }
    }

    /// <summary>
    /// Edits one instrument's notes, grouped by tick column, together with its mute flag and the
    /// visible page of tones.
    /// </summary>
    public class InstrumentalScoreEditor : MusicEditorBase
    {
        /// <summary>
        /// Number of tones on one page; also the margin subtracted from the tone count for the
        /// upper clamp in SetToneOffset.
        /// </summary>
        const int pageTones = 7;

        InstrumentalConfig config = null!;
        InstrumentalScore raw = null!;

        /// <summary>
        /// Notes keyed by Position.x; the dictionary object is the lock shared with
        /// MusicScoreEditor.PlayNote, and RemoveNote deletes columns once they are empty.
        /// </summary>
        Dictionary<int, List<Note>> colNotes = new Dictionary<int, List<Note>>();
        bool isMute;
        /// <summary>
        /// Both constructors overwrite this initial value.
        /// </summary>
        int toneOffset = pageTones;

        public InstrumentalScore Raw => raw;

        public InstrumentalConfig Config => config;

        //偏移音调每7音作为一个翻页
        public int ToneOffset => toneOffset;

        /// <summary>
        /// Returned as the live dictionary; PlayNote locks on it before reading.
        /// </summary>
        public Dictionary<int, List<Note>> ColNotes => colNotes;

        //可变属性
        public bool IsMute
        {
            get => isMute;
            set => this.ModifyProperty(ref isMute, value);
        }

        public InstrumentalScoreEditor(InstrumentalConfig instrument)
        {
            isNew = true;
            config = instrument;
            raw = new InstrumentalScore()
            {
                InstrumentId = instrument.id,
                IsMute = false
            };
            // Starts on the middle page, rounded down to a multiple of 7: 24 tones give floor(24 /
            // 14) * 7 = 7, and fewer than 14 tones give 0.
            SetToneOffset(Mathf.FloorToInt(config.tones.Count / 7f / 2f) * 7);
            Restore();
        }

        public InstrumentalScoreEditor(InstrumentalScore instrumentalScore)
        {
            isNew = false;
            config = MusicEditorModule.Instance.GetInstrument(instrumentalScore.InstrumentId)!;
            raw = instrumentalScore;
            SetToneOffset(Mathf.FloorToInt(config.tones.Count / 7f / 2f) * 7);
            Restore();
        }

        /// <summary>
        /// Returns whether the offset actually moved; with 24 tones the maximum is 17, so +7 from
        /// 14 gives 17 and returns true, and a further +7 returns false.
        /// </summary>
        public bool ModifyToneOffset(int modifyValue)
        {
            var before = toneOffset;
            SetToneOffset(toneOffset + modifyValue);
            return toneOffset != before;
        }

        public void SetToneOffset(int toneOffset)
        {
            // Range is 0 to tones.Count - 7, or exactly 0 when the instrument has 7 tones or
            // fewer.
            this.toneOffset = Mathf.Clamp(toneOffset, 0, Mathf.Max(config.tones.Count - pageTones, 0));
        }

        /// <summary>
        /// Appends to the note's column, creating the column on first use; an equal note can be
        /// added twice.
        /// </summary>
        public void AddNote(Note note)
        {
            lock (colNotes)
            {
                if (colNotes.TryGetValue(note.Position.x, out var notes) == false)
                {
                    notes = new List<Note>();
                    colNotes[note.Position.x] = notes;
                }

                notes.Add(note);
            }
        }

        /// <summary>
        /// Replaces raw with a new object holding the mute flag, the instrument id and all notes
        /// flattened in dictionary enumeration order; the previous raw object is left unchanged.
        /// </summary>
        protected override void OnSave()
        {
            raw = new InstrumentalScore();
            raw.IsMute = isMute;
            raw.InstrumentId = config.id;
            foreach (var (_, notes) in colNotes)
            {
                raw.Notes.AddRange(notes);
            }
        }

        /// <summary>
        /// Restores the mute state and rebuilds the columns from raw.Notes, dropping unsaved edits.
        /// </summary>
        protected override void OnRestore()
        {
            isMute = raw.IsMute;

            lock (colNotes)
            {
                colNotes.Clear();
                foreach (var note in raw.Notes)
                {
                    if (colNotes.TryGetValue(note.Position.x, out var col) == false)
                    {
                        col = new List<Note>();
                        colNotes[note.Position.x] = col;
                    }

                    col.Add(note);
                }
            }
        }

        public void RemoveAllNotes()
        {
            lock (colNotes)
                colNotes.Clear();
        }

        /// <summary>
        /// Removes one matching note; the column entry is deleted once empty, so playback finds no
        /// list for that tick.
        /// </summary>
        public void RemoveNote(Note note)
        {
            lock (colNotes)
            {
                if (colNotes.TryGetValue(note.Position.x, out var notes) == false)
                    return;
                if (notes.Remove(note) == false)
                    return;
                if (notes.Count <= 0)
                    colNotes.Remove(note.Position.x);
            }
        }
    }

    /// <summary>
    /// Plays a finished MusicScore, optionally at a 3D position; the score is parsed only in the
    /// constructor, so later changes to it are not heard.
    /// </summary>
    public class MusicScorePlayer
    {
        MusicScore musicScore;
        int ticks;
        float smoothPlayTime;
        bool isPlaying;
        bool playByPos;
        CancellationTokenSource? cts;
        Vector3 pos;

        /// <summary>
        /// Polled each loop iteration on the playback thread; while it returns true nothing plays
        /// and ticks do not advance.
        /// </summary>
        public Func<bool>? PauseFunc;
        /// <summary>
        /// Invoked on the playback thread when a non-looping score reaches its end.
        /// </summary>
        public Action? OnPlayed;
        public int Ticks => ticks;

        public float SmoothPlaytime => smoothPlayTime;

        /// <summary>
        /// Same quarter-beat tick as the editor, taken from the score's BPM: 100 BPM gives 0.15 s.
        /// </summary>
        public float TickTimeLength => (60f / musicScore.BPM) * 0.25f;
        public float MusicLength => MusicUtil.MaxTick(musicScore.Type) * TickTimeLength;

        public float PlayProgress => smoothPlayTime / MusicLength;
        //tick->(乐器,音符List)
        private Dictionary<int, List<TickInfo>> tickInfoDict = new Dictionary<int, List<TickInfo>>();
        /// <summary>
        /// Instances keyed by end tick; the lists come from the concurrent pool and go back to it.
        /// </summary>
        Dictionary<int, List<EventInstance>> eventInstanceDict = new Dictionary<int, List<EventInstance>>();

        /// <summary>
        /// When false, UpdatePlay stops at the last tick instead of wrapping to 0.
        /// </summary>
        public bool Loop = true;
        
        /// <summary>
        /// Pairs a note with its instrument's config so playback needs no lookup per tick.
        /// </summary>
        private struct TickInfo
        {
            public InstrumentalConfig InstrumentalConfig;
            public Note Note;
        }

        public MusicScorePlayer(MusicScore musicScore)
        {
            this.musicScore = musicScore;
            ParseTickInfoDict();
        }

        /// <summary>
        /// Skips muted instruments, instruments whose id has no config and instruments without
        /// notes; notes from all others are merged into one list per start tick.
        /// </summary>
        void ParseTickInfoDict()
        {
            tickInfoDict.Clear();
            foreach (var musicScoreData in musicScore.MusicScoreData)
            {
                if (musicScoreData.IsMute)
                    continue;
                var instrumentalConfig = MusicEditorModule.Instance.GetInstrument(musicScoreData.InstrumentId);
                if (instrumentalConfig == null)
                    continue;

                if (musicScoreData.Notes.Count <= 0)
                    continue;

                foreach (var note in musicScoreData.Notes)
                {
                    if (tickInfoDict.TryGetValue(note.Position.x, out var partCol) == false)
                    {
                        partCol = new List<TickInfo>();
                        tickInfoDict[note.Position.x] = partCol;
                    }

                    partCol.Add(new TickInfo()
                    {
                        Note = note,
                        InstrumentalConfig = instrumentalConfig
                    });
                }
            }
        }

        /// <summary>
        /// Once set, every later note is placed at pos; nothing in this class turns positional
        /// playback off again.
        /// </summary>
        public void SetPlayPos(Vector3 pos)
        {
            playByPos = true;
            this.pos = pos;
        }

        /// <summary>
        /// Same start logic as MusicScoreEditor.Play; errors from cancelling the previous source
        /// are ignored.
        /// </summary>
        public void Play(bool fromStart)
        {
            if (isPlaying)
                return;

            isPlaying = true;

            if (fromStart)
            {
                ticks = 0;
                
                smoothPlayTime = 0;
            }

            try
            {
                cts?.Cancel();
            }
            catch
            {
                // ignored
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(() => { UpdatePlay(token); }, cts.Token);
        }

        /// <summary>
        /// Has no reset parameter: ticks are kept, so Play(false) resumes where playback stopped.
        /// </summary>
        public void Stop()
        {
            if (isPlaying == false)
                return;

            isPlaying = false;
            try
            {
                cts?.Cancel();
                cts = null;
            }
            catch
            {
                // ignored
            }

            try
            {
                CleanAudio();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Tick length is computed once, so BPM stays fixed for the whole run.
        /// </summary>
        void UpdatePlay(CancellationToken token)
        {
            double milliseconds = TickTimeLength * 1000;
            var timer = new System.Timers.Timer(milliseconds);
            timer.AutoReset = false;

            while (token.IsCancellationRequested == false)
            {
                //暂停事件
                if (PauseFunc != null && PauseFunc.Invoke())
                {
                    // Loops straight back to the cancellation check; notes already started keep
                    // sounding while paused.
                    continue;
                }

                //Fix: 每小节需要重置，解决bpm不对齐
                if (ticks >= MusicUtil.MaxTick(musicScore.Type))
                {
                    try
                    {
                        // End of a one-shot run: Stop cancels this loop's own token and silences
                        // the audio, then OnPlayed fires and the task returns.
                        if (Loop == false)
                        {
                            Stop();
                            OnPlayed?.Invoke();
                            return;
                        }

                        ticks = 0;
                        CleanAudio();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                try
                {
                    PlayNote(ticks);
                }
                catch
                {
                    // ignored
                }

                ticks++;

                var now = DateTime.Now;

                timer.Start();
                // Start time of the tick just played; smoothPlayTime runs from here to one tick
                // later, e.g. from 1.5 s to 1.65 s for the eleventh tick at 100 BPM.
                float max = (ticks - 1) * TickTimeLength;
                smoothPlayTime = max;
                while (timer.Enabled && token.IsCancellationRequested == false)
                {
                    var t = (float)((DateTime.Now - now).TotalMilliseconds / milliseconds);
                    smoothPlayTime = max + Mathf.Clamp01(t) * TickTimeLength;

                    //播放完成
                    if (t > 1)
                    {
                        // Leaves as soon as a full tick has passed by wall clock, even if the
                        // timer has not yet disabled itself.
                        break;
                    }

                    Task.Yield();
                }

                timer.Stop();
            }

            timer.Dispose();
        }

        /// <summary>
        /// Same order as in the editor: start this tick's notes, then stop the instances whose end
        /// tick is this one.
        /// </summary>
        void PlayNote(int tick)
        {
            lock (eventInstanceDict)
            {
                //播放
                if (tickInfoDict.TryGetValue(tick, out var noteInfos))
                {
                    foreach (var noteInfo in noteInfos)
                    {
                        InstrumentalConfig config = noteInfo.InstrumentalConfig;
                        var note = noteInfo.Note;
                        if (config.tones.TryGetValue(note.Position.y, out var tone) && string.IsNullOrEmpty(tone.FmodEvent) ==
                            false)
                        {
                            var endPos = note.Position.x + note.Length;
                            if (eventInstanceDict.TryGetValue(endPos, out var eventInstanceList) == false)
                            {
                                eventInstanceList = CollectionPool.GetConcurrentCollection<List<EventInstance>>();
                                eventInstanceDict[endPos] = eventInstanceList;
                            }

                            EventInstance eventInstance = RuntimeManager.CreateInstance(tone.FmodEvent);
                            eventInstanceList!.Add(eventInstance);
                            //MM_LenghtB
                            int lenghtB = 0;
                            if (note.Length - 1 > 0)
                            {
                                lenghtB = 1;
                            }

                            eventInstance.setParameterByName("MM_LenghtB", lenghtB);

                            // Sets the 3D position before start, once SetPlayPos has been called.
                            if (playByPos)
                            {
                                eventInstance.set3DAttributes(pos.To3DAttributes());
                            }

                            eventInstance.start();
                        }
                    }
                }

                //结束播放
                if (eventInstanceDict.Remove(tick, out var eventInstances) == false)
                    return;
                foreach (var eventInstance in eventInstances)
                {
                    // Each stop is guarded separately so one failing instance does not leave the
                    // others sounding.
                    try
                    {
                        eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        eventInstance.release();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                CollectionPool.ConcurrentRecycle(eventInstances);
            }
        }

        /// <summary>
        /// Stops and releases all instances and clears the table; called from Stop and when
        /// playback wraps.
        /// </summary>
        void CleanAudio()
        {
            lock (eventInstanceDict)
            {
                foreach (var (_, eventInstances) in eventInstanceDict)
                {
                    foreach (var eventInstance in eventInstances)
                    {
                        try
                        {
                            eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            eventInstance.release();
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    CollectionPool.ConcurrentRecycle(eventInstances);
                }

                eventInstanceDict.Clear();
            }
        }
    }
}
