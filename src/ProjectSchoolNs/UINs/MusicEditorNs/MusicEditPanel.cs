/*
 * Drives the music score editor: OpenMusic wraps a MusicScore in a MusicScoreEditor and builds one
 * tab per instrument, and the selected tab decides which InstrumentalScoreEditor the grid, tone
 * labels, mute toggle and brush color show. The grid is MaxTicks columns by 7 rows, and Update
 * turns the cursor into gridPos every frame. The MapAgent handlers read gridPos in order: pointer
 * down stores the start cell, BeginDrag takes a preview block, OnDraging trims the span against
 * existing notes, and EndDrag adds the note. Each note or offset change ends in RefreshMap, which
 * redraws every block from the pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using FrameworkNs;
using System;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.MusicEditorNs;

using UnityEngine;
using TMPro;
using Zennerix;
using UnityEngine.Serialization;
using FrameworkNs.UINs;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs.UINs.MusicEditorNs
{
    public class MusicEditPanel : UIPanelBase
    {
        #region 字段

        [SerializeField]
        RectTransform ScoreArea;

        [SerializeField]
        [FormerlySerializedAs("BrushArea")]
        Image BrushIcon;


        [SerializeField]
        [FormerlySerializedAs("agent")]
        UIEventAgent MapAgent;
        [SerializeField]
        UIEventAgent TimeAgent;


        [SerializeField]
        MusicWorkbench workbench;
        [SerializeField]
        Transform timeMark;
        [SerializeField]
        GameObject MusicMapPage;
        [SerializeField]
        GameObject InsturmentCreatePage;

        [SerializeField]
        TextMeshProUGUI title;
        [SerializeField]
        TabControl tabControl;

        [SerializeField]
        Button addInsturment;
        [SerializeField]
        Button play;
        [SerializeField]
        Button pause;
        [SerializeField]
        Button stop;
        [SerializeField]
        Button moveUp;
        [SerializeField]
        Button moveDown;
        [SerializeField]
        Button Save;
        [SerializeField]
        Button Cancel;
        [SerializeField]
        Button Close;
        [SerializeField]
        Button delete;
        [SerializeField]
        [FormerlySerializedAs("CreateInsturment")]
        Button BTN_CreateInsturment;

        [SerializeField]
        Toggle muteToggle;

        [SerializeField]
        Transform tabRoot;
        [SerializeField]
        CTabTitle InsturmentTabPrefab;

        [SerializeField]
        ToneUI[] tonesUI;

        [SerializeField]
        QuantityBar speedBar;

        /// <summary>
        /// Created by OpenMusic; Update, CheckPageState and the refresh methods use it without a
        /// null check, so OpenMusic must run before the panel updates.
        /// </summary>
        MusicScoreEditor musicScoreEditor;
        /// <summary>
        /// The instrument whose notes the grid shows and edits; set by AddInstrument,
        /// CheckPageState or tab selection, and it can become null when a selected tab has no entry
        /// in tabLink.
        /// </summary>
        InstrumentalScoreEditor curInstrumentalScoreEditor;

        /// <summary>
        /// Cell under the cursor, recomputed each Update and clamped to the grid, so drags past the
        /// edge still give a valid column and row.
        /// </summary>
        Vector2Int gridPos;
        /// <summary>
        /// Half of one cell in world units, subtracted from the cursor before it is converted to
        /// grid coordinates.
        /// </summary>
        Vector2 mousePosWorldOffset;

        /// <summary>
        /// True between a BeginDrag that passed its checks and the following EndDrag; it also stops
        /// OnPointerClick from running a second placement.
        /// </summary>
        [NonSerialized]
        public bool draging;
        [NonSerialized]
        NoteBlock dragMark;
        /// <summary>
        /// Row within the visible 7-row window, and with currentStart and currentEnd the half-open
        /// column span that OnDraging computes and EndDrag turns into a note.
        /// </summary>
        [NonSerialized]
        int tone;
        [NonSerialized]
        int currentStart;
        [NonSerialized]
        int currentEnd;

        /// <summary>
        /// Set when the trimmed span would start inside an existing note; it hides the preview so
        /// EndDrag discards the drop.
        /// </summary>
        [NonSerialized]
        bool canNotPut;

        /// <summary>
        /// Cell captured on pointer down; BeginDrag and OnDraging measure the span from it.
        /// </summary>
        [NonSerialized]
        public Vector2Int StartDragGridPos;

        [NonSerialized]
        public Rect worldRect;
        [NonSerialized]
        public Vector2 mouseWorldPosition;

        [NonSerialized]
        public bool mouseIsOnMap;

        /// <summary>
        /// FMOD preview of the dragged tone; EndDrag stops, releases and resets it to default so
        /// hasHandle reports false afterwards.
        /// </summary>
        FMOD.Studio.EventInstance dragPlayInstance;

        #endregion

        #region 事件


        protected override void Awake()
        {
            base.Awake();
            // Map pointer events drive note placement, while the time bar seeks on both click and
            // drag.
            MapAgent.onPointerClick += OnPointerClick;
            MapAgent.onPointerDown += OnMouseDown;
            MapAgent.onBeginDrag += BeginDrag;
            MapAgent.onDrag += OnDraging;
            MapAgent.onEndDrag += EndDrag;

            TimeAgent.onPointerClick += OnClickTimeBar;
            TimeAgent.onDrag += OnClickTimeBar;

            tabControl.OnSelectChanged.AddListener(OnSelectTabChanged);

            addInsturment.onClick.AddListener(CreateInsturment);
            play.onClick.AddListener(PlayMusic);
            pause.onClick.AddListener(PauseMusic);
            stop.onClick.AddListener(StopMusic);
            moveUp.onClick.AddListener(MoveUp);
            moveDown.onClick.AddListener(MoveDown);
            Save.onClick.AddListener(SaveMusic);
            Cancel.onClick.AddListener(CancelMusic);
            // Close shares the cancel confirmation, so closing never skips the unsaved-changes
            // warning.
            Close.onClick.AddListener(CancelMusic);
            BTN_CreateInsturment.onClick.AddListener(CreateInsturment);
            delete.onClick.AddListener(DeleteInstrument);

            muteToggle.onValueChanged.AddListener(OnMuteValueChanged);
        }

        private void OnBPMChanged(int bpm)
        {
            musicScoreEditor.SetBPM(bpm);
        }

        public void OpenMusic(MusicScore music)
        {
            musicScoreEditor = new MusicScoreEditor(music);
            title.text = musicScoreEditor.MusicName;
            workbench.SetMaxTickCount(musicScoreEditor.MaxTicks);

            // BPM is edited through the speed bar within 50 to 200, and each change goes straight
            // to the editor.
            speedBar.SetData(musicScoreEditor.BPM, OnBPMChanged, () => new Vector2Int(50, 200));

            RefreshTabTitle();
            CheckPageState();

            // Background music is muted while editing; OnDisable restores the seasonal track.
            FrameworkNs.Singleton<BGMManager>.Instance.PlayMute();
        }

        void CreateInsturment()
        {
            var ui = ObjectTable.GetUIDataInstanceComponment<CommonMessageBoxMusicInstrumentsSelect>("CommonMessageBox_MusicInstrumentsSelect", UILayer.TopUI);
            UI_Main.Instance.PushState(ui);
            // The selection box calls AddInstrument with the chosen config.
            ui.OnSelect = AddInstrument;
        }

        public void AddInstrument(InstrumentalConfig instrumentalConfig)
        {
            // Playback is paused before the score gains an instrument, and the new editor becomes
            // current so RefreshTabTitle selects its tab.
            PauseMusic();

            curInstrumentalScoreEditor = musicScoreEditor.AddInstrumentalScoreEditor(instrumentalConfig);

            RefreshTabTitle();
            CheckPageState();
        }

        void RemoveInstument(InstrumentalScoreEditor instrumentalScoreEditor)
        {
            musicScoreEditor.RemoveInstrumentalScoreEditor(instrumentalScoreEditor);
            RefreshTabTitle();
            CheckPageState();
        }

        private void OnMuteValueChanged(bool isMute)
        {
            // Mute is per instrument; RefreshMap draws a muted instrument's blocks at 0.75 alpha.
            curInstrumentalScoreEditor.IsMute = isMute;
            RefreshMap();
        }

        void RefreshTabTitle()
        {
            // Tabs are rebuilt from scratch: every existing title is destroyed in reverse order,
            // then the list is cleared.
            for (int i = tabControl.TabTitles.Count - 1; i >= 0; i--)
            {
                Destroy(tabControl.TabTitles[i].gameObject);
            }
            tabControl.TabTitles.Clear();

            if (musicScoreEditor == null)
            {
                return;
            }

            // tabLink maps each new tab title to its instrument editor, and OnSelectTabChanged
            // resolves selections through it.
            tabLink.Clear();

            CTabTitle firstTab = null;

            // 处理管弦列表
            var viewInstrus = musicScoreEditor.InstrumentalScoreEditors;

            foreach (var item in viewInstrus)
            {
                var config = item.Config;

                var tabTitle = Instantiate(InsturmentTabPrefab, tabRoot);
                tabTitle.IconImg.sprite = config.icon;
                tabTitle.ContentTxt.text = config.Name.GetText();

                tabControl.AddTabTitle(tabTitle);

                tabLink.Add(tabTitle, item);

                if (item == curInstrumentalScoreEditor)
                {
                    firstTab = tabTitle;
                }
            }

            // The current instrument's tab is reselected if it still exists; otherwise the first
            // entry in tabLink is selected.
            if (firstTab != null)
            {
                firstTab.SelectTab();
            }
            else if (tabLink.Count > 0)
            {
                var first = tabLink.First();
                first.Key.SelectTab();
            }

            {
                var count = musicScoreEditor.InstrumentalScoreEditors.Count;
                // Adding is enabled only with 1 to 4 instruments, so the score tops out at five;
                // with none, this button stays disabled.
                addInsturment.interactable = count > 0 && count < 5;
            }
        }

        private void OnSelectTabChanged()
        {
            var curTabTitle = tabControl.GetCurrentSelectTab();
            if (curTabTitle == null)
            {
                return;
            }

            // TryGetValue writes straight into curInstrumentalScoreEditor, setting it to null when
            // the tab has no entry.
            if (tabLink.TryGetValue(curTabTitle, out curInstrumentalScoreEditor))
            {
                BrushIcon.color = curInstrumentalScoreEditor.Config.BlockColor;

                muteToggle.SetIsOnWithoutNotify(curInstrumentalScoreEditor.IsMute);

                RefreshTones();
                RefreshMap();
            }

            CheckPageState();
        }

        void CheckPageState()
        {
            // With at least one instrument, the first becomes current if none is, the grid is
            // redrawn and the map page shown; otherwise only the creation page is shown.
            if (musicScoreEditor.InstrumentalScoreEditors.Count > 0)
            {
                if (curInstrumentalScoreEditor == null)
                {
                    curInstrumentalScoreEditor = musicScoreEditor.InstrumentalScoreEditors[0];
                }
                RefreshTones();
                RefreshMap();

                InsturmentCreatePage.SetActive(false);
                MusicMapPage.SetActive(true);
            }
            else
            {
                InsturmentCreatePage.SetActive(true);
                MusicMapPage.SetActive(false);
            }
        }

        void CancelMusic()
        {
            // Confirm pops the panel state without saving; cancel does nothing.
            var btns = new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigNegative(PopState),
                    CommonButton.NewCancelConfig(() => { })
                };
            CommonMessageBox.NewBox(
                   Framework.I18nMgr.GetText("确认"),
                   Framework.I18nMgr.GetText("确定取消编辑这首歌吗？还未被保存的内容将丢失。"),
                   null,
                   btns);
        }

        void SaveMusic()
        {
            var btns = new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigPositive(()=>{
                        // Save runs on the editor before its Raw score is passed to
                        // MusicEditorModule, and the panel is popped only after both.
                        musicScoreEditor.Save();
                        // 调用上级数据管理器保存
                        Module<MusicEditorModule>.Instance.SaveMusicScore(musicScoreEditor.Raw, true);

                        PopState();
                    }),
                    CommonButton.NewCancelConfig(() => { })
                };
            CommonMessageBox.NewBox(
                   Framework.I18nMgr.GetText("确认"),
                   Framework.I18nMgr.GetText("确定要保存这首歌吗？"),
                   null,
                   btns);
        }

        void DeleteInstrument()
        {
            // Two destructive choices: clear the current instrument's notes, or remove the
            // instrument itself.
            var btns = new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfigNegative(Framework.I18nMgr.GetText("删除所有音符"), RemoveAllNote),
                    CommonButton.NewConfigNegative(Framework.I18nMgr.GetText("删除乐器"), () => RemoveInstument(curInstrumentalScoreEditor)),
                    CommonButton.NewCancelConfig(() => { })
                };
            CommonMessageBox.NewBox(
                   Framework.I18nMgr.GetText("确认"),
                   Framework.I18nMgr.GetText("要删除什么内容？注意删除内容不可恢复！"),
                   null,
                   btns);
        }

        void RemoveAllNote()
        {
            curInstrumentalScoreEditor?.RemoveAllNotes();
            RefreshMap();
        }



        /// <summary>
        /// 点击事件，进度条
        /// </summary>
        /// <param name="obj"></param>
        void OnClickTimeBar(PointerEventData eventData)
        {
            // The cursor comes from the focus cursor in focus mode, otherwise from the mouse;
            // unlike Update, no half-cell offset is applied here.
            if (FrameworkNs.Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.IsFocusMode)
            {
                mouseWorldPosition = FrameworkNs.Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.CorsorPos;
            }
            else
            {
                mouseWorldPosition = Module<InputModule>.Instance.MousePosition;
            }

            worldRect = TimeAgent.rectTransform().GetWorldRect();
            // The horizontal fraction across the time bar is scaled to the music length and
            // clamped to [0, MusicLength]. Example: bar min x 100, width 400, cursor x 200, length
            // 60 gives 100/400*60 = 15.
            var musicTime = Mathf.Clamp(((mouseWorldPosition - worldRect.min) / worldRect.size * musicScoreEditor.MusicLength).x, 0, musicScoreEditor.MusicLength);
            musicScoreEditor.SetPlayTime(musicTime);
        }

        void MoveDown()
        {
            // Shifts the visible tone window down by one; when ModifyToneOffset returns false
            // nothing is redrawn.
            if (!curInstrumentalScoreEditor.ModifyToneOffset(-1))
            {
                return;
            }

            RefreshMap();
            RefreshTones();
        }
        void MoveUp()
        {

            // Shifts the visible tone window up by one, redrawing only when ModifyToneOffset
            // returns true.
            if (!curInstrumentalScoreEditor.ModifyToneOffset(+1))
            {
                return;
            }

            RefreshMap();
            RefreshTones();
        }


        void StopMusic()
        {
            StopPlay(true);
        }

        void PauseMusic()
        {
            StopPlay(false);
        }

        void PlayMusic()
        {
            // Any current playback is paused first so the play and pause buttons swap cleanly.
            StopPlay(false);
            play.gameObject.SetActive(false);
            pause.gameObject.SetActive(true);

            FrameworkNs.Singleton<BGMManager>.Instance.PlayMute();
            musicScoreEditor.Play(false);
        }

        private void StopPlay(bool reset)
        {
            // musicScoreEditor may still be null when OnDisable runs before OpenMusic, and the
            // Unity null check on play skips the button swap once it is destroyed.
            musicScoreEditor?.Stop(reset);

            if (!play)
            {
                return;
            }
            play.gameObject.SetActive(true);
            pause.gameObject.SetActive(false);
        }

        /// <summary>
        /// 点击按钮，修改图像
        /// </summary>
        /// <param name="obj"></param>
        void OnPointerClick(PointerEventData eventData)
        {
            // 点击鼠标，拉长为一格长度的
            if (!draging && eventData.button == PointerEventData.InputButton.Left)
            {
                // A plain left click runs the whole drag sequence in place: start and current cell
                // are the same, so a one-tick note is placed.
                BeginDrag(eventData);
                OnDraging(eventData);
                EndDrag(eventData);
            }
        }

        void RemoveNote(Note note)
        {
            if (curInstrumentalScoreEditor == null)
            {
                return;
            }
            curInstrumentalScoreEditor.RemoveNote(note);
            RefreshMap();
        }

        void OnMouseDown(PointerEventData eventData)
        {
            // Uses the gridPos from the latest Update, so the start cell is where the pointer went
            // down.
            StartDragGridPos = gridPos;
        }

        void BeginDrag(PointerEventData eventData)
        {
            // A drag starts only over the grid, with the left button, on a row that maps to a real
            // tone: ToneOffset plus row must lie within config.tones.
            if (!mouseIsOnMap)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            var config = curInstrumentalScoreEditor.Config;

            var physicsY = curInstrumentalScoreEditor.ToneOffset + StartDragGridPos.y;

            if (physicsY < 0 || physicsY >= config.tones.Count)
            {
                return;
            }

            tone = StartDragGridPos.y;

            draging = true;
            // The preview block comes from the same pool RefreshMap draws from.
            dragMark = workbench.NotePool.TakeOne();
            dragMark.gameObject.SetActive(true);
            dragMark.blockImage.color = config.BlockColor;

            // No preview sound while the music is playing.
            if (musicScoreEditor.IsPlaying)
            {
                return;
            }

            var toneUI = config.tones[curInstrumentalScoreEditor.ToneOffset + tone];
            if (toneUI == null)
            {
                return;
            }

            dragPlayInstance = FrameworkNs.Singleton<AudioManager>.Instance.Play(toneUI.FmodEvent, "MM_LenghtB", 1f);
        }

        void OnDraging(PointerEventData eventData)
        {
            if (!draging)
            {
                return;
            }

            // The span runs from the start column to the current column inclusive, in either
            // direction. Example: start 3, current 6 gives [3, 7), and start 6, current 3 gives
            // the same.
            canNotPut = false;
            tone = StartDragGridPos.y;
            currentStart = Mathf.Min(StartDragGridPos.x, gridPos.x);
            currentEnd = Mathf.Max(StartDragGridPos.x, gridPos.x) + 1;
            // Only notes on the same physical tone row, ToneOffset plus row, are compared.
            foreach (var item in curInstrumentalScoreEditor.ColNotes.Select(t => t.Value).SelectMany(t => t))
            {
                if (item.Position.y != curInstrumentalScoreEditor.ToneOffset + tone)
                {
                    continue;
                }

                var note_start = item.Position.x;
                var note_end = item.Position.x + item.Length;

                // 修剪豆芽
                if (note_start <= currentStart && note_end > currentStart)
                {
                    // A note covering currentStart pushes the start to its end: note [2, 4) with
                    // span [3, 7) gives [4, 7).
                    currentStart = Mathf.Max(currentStart, note_end);
                }
                // A note covering currentEnd pulls the end back to its start: note [5, 8) with
                // span [3, 7) gives [3, 5).
                if (note_end >= currentEnd && note_start < currentEnd)
                {
                    currentEnd = Mathf.Min(currentEnd, note_start);
                }

                // 设置不能摆放
                if (currentStart > note_start && currentStart < note_end)
                {
                    // If the start still lies inside a note after trimming, the span cannot be
                    // placed.
                    canNotPut = true;
                }
                // A note wholly inside the span cuts it on the side away from the drag origin,
                // keeping the part nearest where the drag began.
                if (currentStart < note_start && currentEnd > note_end)
                {
                    // 从前放到后：向后修改结束
                    if (StartDragGridPos.x < gridPos.x)
                    {
                        currentEnd = Mathf.Min(currentEnd, note_start);
                    }
                    // 从后放到前：向前修改开始
                    else
                    {
                        currentStart = Mathf.Max(currentStart, note_end);
                    }
                }
            }

            // The span is clamped to the score's column range [0, MaxTicks].
            currentStart = Mathf.Max(currentStart, 0);
            currentEnd = Mathf.Min(currentEnd, musicScoreEditor.MaxTicks);

            // The score is MaxTicks columns by 7 visible rows; gridSize is one cell in the score
            // area's local units.
            var rect = new RectInt(Vector2Int.zero, new Vector2Int(musicScoreEditor.MaxTicks, 7));

            worldRect = ScoreArea.GetWorldRect();
            var gridSize = ScoreArea.rect.size / rect.size;
            // The preview hides when placement is blocked, which EndDrag treats as a cancelled
            // drop.
            dragMark.gameObject.SetActive(!canNotPut);
            dragMark.transform.localPosition = new Vector2(currentStart, tone) * gridSize;
            dragMark.transform.localScale = Vector3.one;
            dragMark.rectTransform().sizeDelta = new Vector2((currentEnd - currentStart) * gridSize.x, gridSize.y);
        }

        void EndDrag(PointerEventData eventData)
        {
            // The preview sound stops at every drag end, even one that never set draging.
            if (dragPlayInstance.hasHandle())
            {
                dragPlayInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                dragPlayInstance.release();
                dragPlayInstance = default(FMOD.Studio.EventInstance);
            }

            if (!draging)
            {
                return;
            }
            // An inactive or destroyed preview means the span was blocked, so drag state is reset
            // and no note is added.
            if (!dragMark || !dragMark.gameObject.activeSelf)
            {
                draging = false;
                dragMark = null;
                return;
            }

            workbench.NotePool.Recycle(dragMark);
            dragMark = null;
            draging = false;

            // The length is at least 1, so a span trimmed to nothing still gives a one-tick note.
            curInstrumentalScoreEditor.AddNote(new Note
            {
                Position = new Vector2Int(currentStart, curInstrumentalScoreEditor.ToneOffset + tone),
                Length = Mathf.Max(currentEnd - currentStart, 1),
            });
            RefreshMap();
        }

        private void Update()
        {
            // Grid geometry is recomputed each frame from the score area's world rect, so layout
            // changes are followed.
            var rect = new RectInt(Vector2Int.zero, new Vector2Int(musicScoreEditor.MaxTicks, 7));

            worldRect = ScoreArea.GetWorldRect();
            var gridWorldSize = worldRect.size / rect.size;
            var gridSize = ScoreArea.rect.size / rect.size;

            mousePosWorldOffset = gridWorldSize / 2f;

            if (FrameworkNs.Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.IsFocusMode)
            {
                if (FrameworkNs.Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.isActiveAndEnabled)
                {
                    mouseWorldPosition = FrameworkNs.Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl.CorsorPos - mousePosWorldOffset;
                }
                else
                {
                    // With the focus cursor inactive the position falls back to zero.
                    mouseWorldPosition = Vector2.zero;
                }
            }
            else
            {
                mouseWorldPosition = Module<InputModule>.Instance.MousePosition - mousePosWorldOffset;
            }

            var globalGridPos = (mouseWorldPosition - worldRect.min) / worldRect.size;
            // The cursor's fraction of the score area times the grid size gives the cell: with 32
            // ticks, a fraction of (0.5, 0.3) gives about (16, 2.1) before conversion.
            gridPos = (globalGridPos * rect.size).ToVecter2Int();
            // Outside the grid the brush hides and mouseIsOnMap blocks new drags.
            if (rect.Contains(gridPos))
            {
                BrushIcon.gameObject.SetActive(true);
                mouseIsOnMap = true;
                BrushIcon.rectTransform.localPosition = (Vector2)gridPos * gridSize;
                BrushIcon.rectTransform.sizeDelta = gridSize;
            }
            else
            {
                mouseIsOnMap = false;
                BrushIcon.gameObject.SetActive(false);
            }
            // Clamped after the on-map check so drags that leave the grid keep a valid edge cell.
            gridPos.Clamp(Vector2Int.zero, rect.size - Vector2Int.one);

            if (worldRect.Contains(mouseWorldPosition))
            {
                // Scrolling over the score area moves the visible tone window by one step per
                // frame that has scroll input.
                var scroll = Module<InputModule>.Instance.Scroll;
                if (Mathf.Abs(scroll.y) > 0)
                {
                    if (scroll.y > 0)
                    {
                        // 往上
                        MoveUp();
                    }
                    else
                    {
                        // 往下
                        MoveDown();
                    }
                }
            }

            var progress = musicScoreEditor.PlayProgress;
            worldRect = ScoreArea.GetWorldRect();

            // Play progress scaled by the score area's width positions the time marker.
            timeMark.localPosition = new Vector2(progress * ScoreArea.rect.size.x, timeMark.localPosition.y);
        }

        void RefreshTones()
        {
            if (curInstrumentalScoreEditor == null)
            {
                return;
            }

            var config = curInstrumentalScoreEditor.Config;

            if (config == null)
            {
                return;
            }

            var offset = curInstrumentalScoreEditor.ToneOffset;

            for (int i = 0; i < tonesUI.Length; i++)
            {
                // Rows past the instrument's last tone are shown blank and gray.
                if ((offset + i) >= config.tones.Count)
                {
                    tonesUI[i].toneName.text = "";
                    tonesUI[i].toneColor.color = Color.gray;
                    continue;
                }

                tonesUI[i].toneName.text = config.tones[offset + i].name.GetText();
                tonesUI[i].toneColor.color = config.tones[offset + i].ToneColor;
                var curTone = config.tones[offset + i];
                tonesUI[i].curTone = curTone;
            }
        }

        void RefreshMap()
        {
            // All blocks go back to the pool first, then only notes within the visible 7 rows are
            // drawn.
            workbench.NotePool.RecycleAll();
            if (curInstrumentalScoreEditor == null)
            {

                return;
            }
            var config = curInstrumentalScoreEditor.Config;

            var rect = new RectInt(Vector2Int.zero, new Vector2Int(musicScoreEditor.MaxTicks, 7));

            worldRect = ScoreArea.GetWorldRect();
            var gridSize = ScoreArea.rect.size / rect.size;

            var offset = curInstrumentalScoreEditor.ToneOffset;

            foreach (var note in curInstrumentalScoreEditor.ColNotes.Select(t => t.Value).SelectMany(t => t))
            {
                var block = workbench.NotePool.TakeOne();
                // Row relative to the window is note y minus ToneOffset. Example: offset 3 and
                // note y 5 give row 2, while y 10 gives 7 and is skipped.
                var physicsY = note.Position.y - offset;
                if (physicsY < 0 || physicsY >= 7)
                {
                    continue;
                }
                var relativePos = note.Position.x;
                block.SetData(note);
                // Right-clicking a block deletes its note through RemoveNote.
                block.OnRightClick = RemoveNote;
                block.gameObject.SetActive(true);
                var color = config.BlockColor;
                if (curInstrumentalScoreEditor.IsMute)
                {
                    color.a = 0.75f;
                }
                block.blockImage.color = color;
                block.transform.localPosition = new Vector2(relativePos, physicsY) * gridSize;
                block.transform.localScale = Vector3.one;
                block.rectTransform().sizeDelta = new Vector2(note.Length * gridSize.x, gridSize.y);
            }
        }

        #endregion

        public override void ClosePanel()
        {
            base.ClosePanel();

        }

        public override bool BigBack()
        {
            return false;
        }

        protected override void OnDisable()
        {
            // Leaving the panel pauses playback and brings back the seasonal background music that
            // OpenMusic muted.
            StopPlay(false);
            FrameworkNs.Singleton<BGMManager>.Instance.PlaySeason();
            base.OnDisable();
        }

        /// <summary>
        /// Tab-to-editor links start with capacity 6, one more than the five instruments the add
        /// button allows.
        /// </summary>
        Dictionary<TabTitle, InstrumentalScoreEditor> tabLink = new Dictionary<TabTitle, InstrumentalScoreEditor>(6);

    }

}
