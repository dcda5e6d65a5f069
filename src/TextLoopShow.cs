/*
 * Scrolls a single TextMeshPro text horizontally in a loop when it is wider than its rect. It does
 * this by editing the generated character vertices directly, not by moving the transform. `Play`
 * and `Stop` switch the overflow mode between `Overflow` and `Ellipsis`; they are called by hand,
 * on enable/disable, or on pointer enter/exit, depending on `playType`. Both set `_forceUpdate`,
 * which the `OnPreRenderText` hook also sets, so the next `Update` re-measures the layout through
 * `InitData`. Each frame `UpdateText` shifts characters left, wraps those that leave the left edge
 * to the right, and slides them back in once enough blank space has opened. After `interval`
 * seconds it regenerates the mesh and the cycle restarts.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TextLoopShow : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler
{
    [Header("Config")]
    public TMP_Text tmp;
    public float speed = 1;
    public float loopSpaceWidth = 100;
    public float interval = 3;
    public PlayType playType;

    // 未播放完成的部分
    private int _startMovingIndex;
    private bool _finishedForward;
    /// <summary>
    /// Set when the wrapped characters have slid back so the first character sits at its original
    /// left inset. This marks one full loop.
    /// </summary>
    private bool _backArrived;

    //播放完一遍后等待的时间
    private float _curInterval;
    //剩余可用的空白区域
    private float _leftSpeceWidth;
    /// <summary>
    /// The original gap between the most recently wrapped character and the next one. It is reused
    /// to place that next character after it, which keeps the spacing of the text.
    /// </summary>
    private float _lastWordSpace;
    private bool _playing;

    private bool _isOverflowing;
    private int _lastVisibaleIndex;
    private int _firstVisibaleIndex;
    /// <summary>
    /// The first visible character's starting distance from the rect's left edge. Sliding back
    /// stops at this same inset.
    /// </summary>
    private float _firstSpace;
    //渲染成功后强制执行一次
    private bool _forceUpdate;

    public bool isMoveFinished
    {
        // True when playback is stopped, when a loop has just completed, or when the text does not
        // overflow and no re-measure is pending.
        get { return !_playing || _backArrived || (!_forceUpdate && !_isOverflowing); }
    }

    private Rect showRect
    {
        get
        {
            if (!targetIsNull)
            {
                return tmp.rectTransform.rect;
            }
            return Rect.zero;
        }
    }

    private bool targetIsNull { get { return tmp == null; } }

    public void Play()
    {
        if (targetIsNull || _playing) { return; }
        _playing = true;
        SetTmpOverflow();
    }

    public void Stop()
    {
        if (targetIsNull) { return; }
        _playing = false;
        _backArrived = false;
        _isOverflowing = false;
        SetTmpEllipsis();
    }

    public void InitData()
    {
        // All positions are read from the current vertices in `textInfo`. This must run after
        // TextMeshPro regenerates the mesh, which is why it is deferred to `Update` through
        // `_forceUpdate`.
        _isOverflowing = CheckTextIsOverflow();
        _lastVisibaleIndex = GetLastVisibaleCharIndex();
        _firstVisibaleIndex = GetFirstVisibaleCharIndex();
        if (_firstVisibaleIndex >= 0)
        {
            _firstSpace = GetMinX(_firstVisibaleIndex) - showRect.xMin;
        }
        else
        {
            _firstSpace = 0;
        }
        _startMovingIndex = _firstVisibaleIndex;
        _finishedForward = false;
        _backArrived = false;
        _curInterval = 0;
        _leftSpeceWidth = 0;
        _lastWordSpace = 0;
    }

    private void OnEnable()
    {
        if (targetIsNull) { return; }
        // Attached here and detached in `OnDisable`, so only an enabled component reacts to
        // re-renders.
        tmp.OnPreRenderText += OnPreRenderText;
        SetTmpEllipsis();
        if (playType == PlayType.OnEnable)
        {
            Play();
        }
    }

    private void Update()
    {
        if (targetIsNull) { return; }
        if (_forceUpdate)
        {
            InitData();
            _forceUpdate = false;
        }
        UpdateText();
    }

    private void OnDisable()
    {
        if (targetIsNull) { return; }
        tmp.OnPreRenderText -= OnPreRenderText;
        if (playType == PlayType.OnEnable)
        {
            Stop();
        }
    }

    private void OnPreRenderText(TMP_TextInfo obj)
    {
        // Only raises a flag. The actual re-measure happens in the next `Update`, after rendering
        // has produced fresh vertices.
        if (!_forceUpdate) { _forceUpdate = true; }
    }

    private void SetTmpEllipsis()
    {
        _forceUpdate = true;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
    }

    private void SetTmpOverflow()
    {
        _forceUpdate = true;
        tmp.overflowMode = TextOverflowModes.Overflow;
    }

    private void ResetShow()
    {
        _forceUpdate = true;
        // Regenerating the mesh discards every vertex offset and puts the text back at its
        // laid-out position. The flag makes the next `Update` restart the loop from there.
        tmp.ForceMeshUpdate(true, false);///re-Render Text Mesh
    }

    private bool CheckTextIsOverflow()
    {
        var info = tmp.textInfo;
        // Overflow is tested only on the right edge: the text overflows when the last visible
        // character's right side passes the rect's `xMax`.
        int lastVisibaleIndex = GetPreVisibaleCharIndex(info.characterCount);
        if (lastVisibaleIndex >= 0)
        {
            float lastMaxX = GetMaxX(lastVisibaleIndex);
            return lastMaxX > showRect.xMax;
        }
        return false;
    }

    private void UpdateText()
    {
        // `_isOverflowing` can be true only when a visible character exists. That guarantees
        // `_lastVisibaleIndex` is a valid index for the steps below.
        if (!_playing || !_isOverflowing) { return; }

        float deltaTime = Time.unscaledDeltaTime;
        if (!_backArrived)
        {
            var w = false;
            // Unscaled seconds times `speed` gives a leftward shift in local units. For example,
            // `speed` 1 at 60 fps moves about 0.017 units per frame.
            var offset = Vector3.left * deltaTime * speed;

            //移动后面的(A->B)
            if (MoveForward(offset))
            {
                w = true;
            }

            //更新剩余空白
            UpdateLeftSpace(offset);

            //头部超出显示，需要移动前面的(A)
            if (MoveHiddenWordsBack(offset))
            {
                w = true;
            }
            if (w)//当发生顶点偏移时刷新
            {
                // Changing `textInfo` vertex arrays alone does not change what is drawn; they must
                // be copied back into each mesh and uploaded.
                UpdateGeometry();
            }
        }
        else
        {
            _curInterval += deltaTime;
            if (_curInterval >= interval)
            {
                ResetShow();
            }
        }
    }

    private void UpdateGeometry()
    {
        var info = tmp.textInfo;
        // One mesh exists per material, such as fallback fonts or sprites, so every one is pushed.
        for (int i = 0; i < info.materialCount; i++)
        {
            TMP_MeshInfo mInfo = info.meshInfo[i];
            if (mInfo.mesh != null)
            {
                mInfo.mesh.vertices = mInfo.vertices;
                tmp.UpdateGeometry(mInfo.mesh, i);
            }
        }
    }

    ///开头可渲染的字符索引
    private int GetFirstVisibaleCharIndex()
    {
        return GetNextVisibaleCharIndex(-1);
    }
    ///结尾可渲染的字符索引
    private int GetLastVisibaleCharIndex()
    {
        return GetPreVisibaleCharIndex(tmp.textInfo.characterCount);
    }
    ///获取字符右边缘的位置
    private float GetMaxX(int index)
    {
        var info = tmp.textInfo;
        if (index >= 0 && index < info.characterCount)
        {
            var w = info.characterInfo[index];
            if (w.isVisible)
            {
                Vector3[] vertices = info.meshInfo[w.materialReferenceIndex].vertices;
                // A TextMeshPro character quad stores its vertices as bottom-left, top-left,
                // top-right and bottom-right. Index 3 gives the right edge, and index 0 (used in
                // `GetMinX`) gives the left edge.
                return vertices[w.vertexIndex + 3].x;
            }
        }
        // Returns 0 both for an index out of range and for an invisible character, so callers pass
        // indices found by the visibility searches.
        return 0;
    }
    ///获取字符左边缘的位置
    private float GetMinX(int index)
    {
        var info = tmp.textInfo;
        if (index >= 0 && index < info.characterCount)
        {
            var w = info.characterInfo[index];
            if (w.isVisible)
            {
                Vector3[] vertices = info.meshInfo[w.materialReferenceIndex].vertices;
                return vertices[w.vertexIndex].x;
            }
        }
        return 0;
    }

    ///获取上一个可渲染的字符索引
    private int GetPreVisibaleCharIndex(int index)
    {
        // The search starts one below the given index. Passing `characterCount` therefore finds
        // the last visible character, and -1 means none exists.
        index = index - 1;
        var info = tmp.textInfo;
        for (; index >= 0; index--)
        {
            TMP_CharacterInfo w = info.characterInfo[index];
            if (w.isVisible)
            {
                return index;
            }
        }
        return -1;
    }

    ///获取下一个可渲染的字符索引
    private int GetNextVisibaleCharIndex(int index)
    {
        // The search starts one above the given index. Passing -1 therefore finds the first
        // visible character, and -1 is returned when none follows.
        index = index + 1;
        var info = tmp.textInfo;
        for (; index < info.characterCount; index++)
        {
            TMP_CharacterInfo w = info.characterInfo[index];
            if (w.isVisible)
            {
                return index;
            }
        }
        return -1;
    }

    ///位移后面的字符
    ///@return 此次有操作
    private bool MoveForward(Vector3 offset)
    {
        if (!_finishedForward)
        {
            //右边尾部超出，需要移动后面的(A->B)
            var info = tmp.textInfo;
            // Only characters that have not yet wrapped are moved here. Wrapped ones wait off to
            // the right until `MoveHiddenWordsBack` moves them.
            for (int i = _startMovingIndex; i <= _lastVisibaleIndex; i++)
            {
                TMP_CharacterInfo w = info.characterInfo[i];
                if (w.isVisible)
                {
                    Vector3[] vertices = info.meshInfo[w.materialReferenceIndex].vertices;
                    //偏移固定位置
                    var finalOffset = offset;

                    //当前字符数据
                    var minX = vertices[w.vertexIndex + 0].x;
                    var maxX = vertices[w.vertexIndex + 3].x;

                    //整字越过左边界时，切换切换右边位置
                    if (maxX < showRect.xMin)
                    {
                        // The first character to wrap is placed at the right edge. Each later one
                        // goes after the previously wrapped character, plus the gap it originally
                        // had.
                        float x = showRect.xMax;
                        int preWordIndex = GetPreVisibaleCharIndex(i);
                        if (preWordIndex >= 0)
                        {
                            x = GetMaxX(preWordIndex) + _lastWordSpace;
                        }
                        // The jump replaces this frame's leftward shift for this character, so it
                        // lands exactly at `x`.
                        finalOffset.x = x - minX;
                        _startMovingIndex = GetNextVisibaleCharIndex(i);
                        if (_startMovingIndex >= 0)
                        {
                            // Both edges are read before either character moves this frame, so the
                            // gap matches the original layout.
                            _lastWordSpace = GetMinX(_startMovingIndex) - maxX;
                        }
                        else
                        {
                            // When nothing visible is left to wrap, the start index goes past the
                            // end, and forward movement stops for the rest of the loop.
                            _startMovingIndex = _lastVisibaleIndex + 1;
                            _finishedForward = true;
                        }
                    }

                    //重新设置字符顶点坐标
                    for (int j = 0; j < 4; j++)
                    {
                        int index = w.vertexIndex + j;
                        vertices[index] = vertices[index] + finalOffset;
                    }
                }
            }
            // Reports movement on every frame while forward movement is unfinished, even if no
            // vertex was inside the range.
            return true;
        }
        return false;
    }

    ///修改空间宽度
    private void UpdateLeftSpace(Vector3 offset)
    {
        //更新已有长度
        if (_leftSpeceWidth < loopSpaceWidth)
        {
            var info = tmp.textInfo;
            TMP_CharacterInfo w = info.characterInfo[_lastVisibaleIndex];
            float x = info.meshInfo[w.materialReferenceIndex].vertices[w.vertexIndex + 3].x;
            // While the last character is still beyond the right edge, space only accumulates once
            // forward movement has finished. Otherwise the blank space is measured directly from
            // the last character's right edge.
            if (x > showRect.xMax)//字符超出边缘
            {
                if (_finishedForward)
                {
                    _leftSpeceWidth += Mathf.Abs(offset.x);
                }
            }
            else
            {
                _leftSpeceWidth = showRect.xMax - x;
            }
        }
    }
    ///位移前面的字符
    ///@return 此次有操作
    private bool MoveHiddenWordsBack(Vector3 offset)
    {
        //左边头部文字超出，需要移动前面的(A)
        if (_startMovingIndex > 0 && _leftSpeceWidth >= loopSpaceWidth)
        {
            var info = tmp.textInfo;

            if (_firstVisibaleIndex >= 0)
            {
                //获取第一个字的左臂起始坐标
                var minx = GetMinX(_firstVisibaleIndex);

                //后退超出有效机制，
                if (minx + offset.x < showRect.xMin + _firstSpace)
                {
                    // The step is clamped so the first character lands exactly at its original
                    // inset. For example, if it is 0.3 units away and the step is -1, the step
                    // becomes -0.3.
                    offset.x = (showRect.xMin + _firstSpace) - minx;
                    //后退到头了，就先跳出
                    _backArrived = true;
                }
            }

            // The same offset moves every wrapped character, so their spacing is preserved.
            for (int i = 0; i < _startMovingIndex; i++)
            {
                TMP_CharacterInfo w = info.characterInfo[i];
                if (w.isVisible)
                {
                    Vector3[] vertices = info.meshInfo[w.materialReferenceIndex].vertices;
                    for (int j = 0; j < 4; j++)
                    {
                        int index = w.vertexIndex + j;
                        vertices[index] += offset;
                    }
                }
            }
            return true;
        }
        return false;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (playType == PlayType.OnPointerEnter)
        {
            Play();
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (playType == PlayType.OnPointerEnter)
        {
            Stop();
        }
    }

    /// <summary>
    /// `Manual` means only external `Play` and `Stop` calls start and stop scrolling.
    /// </summary>
    public enum PlayType
    {
        Manual,
        OnEnable,
        OnPointerEnter,
    }
}
