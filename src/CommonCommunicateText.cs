/*
 * Shows a speech balloon that reveals its text a few characters at a time. `SetData` runs the
 * string through `TextUtility.TextProcess` and then calls `RefreshData`, which restarts the
 * reveal, destroys the children under `buttonRoot`, and shows or hides the balloon. `Update`
 * repeats the show/hide check every frame and advances `Progress` by unscaled time multiplied by
 * `TextSpeed`. Setting `Progress` reassigns the full text and limits how many characters are
 * visible.
 */
using TMPro;
using UnityEngine;
using UnityExtensions;
using CydaLin;
using Sirenix.OdinInspector;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
public class CommonCommunicateText : SerializedMonoBehaviour
{
    public TextMeshProUGUI text;
    public Transform buttonRoot;
    public string data;
    private CharacterEntity currentCharacter;
    public float TextSpeed = 2;
    public GameObject balloon;

    [SerializeField]
    private UnityExtensions.Tween.TweenPlayer tween;

    public float progress;
    public float Progress
    {
        get
        {
            return progress;
        }
        set
        {
            progress = value;
            //动态换行
            float f = progress;
            text.text = data;
            // The cast truncates the fraction, and the count is capped at the text length. For
            // example, with `TextSpeed` 2, 1.45 unscaled seconds give a progress of 2.9, so 2
            // characters are shown.
            text.maxVisibleCharacters = (int)Mathf.Min(f, data.Length);
        }
    }

    public void SetData(string data)
    {
        this.data = TextUtility.TextProcess(data);
        RefreshData();
    }


    public void RefreshData()
    {
        // The backing field is written directly, so the visible count is not updated until the
        // next `Update` assigns `Progress`.
        progress = 0;
        CydaLin.Kit.DestoryAllChild(buttonRoot);
        // The balloon stays visible while there is text or at least one child is still under
        // `buttonRoot`. Hiding it also rewinds the tween to its start.
        if (string.IsNullOrEmpty(data) && buttonRoot.childCount == 0)
        {
            balloon.SetActive(false);
            tween.normalizedTime = 0;
            return;
        }
        else
        {
            balloon.SetActive(true);
            tween.SetForwardDirectionAndEnabled();
        }

    }


    void Update()
    {
        if (string.IsNullOrEmpty(data) && buttonRoot.childCount == 0)
        {
            balloon.SetActive(false);
            tween.normalizedTime = 0;
        }
        else
        {
            balloon.SetActive(true);
            tween.SetForwardDirectionAndEnabled();
        }
        // Unscaled time keeps the reveal running while `Time.timeScale` is zero.
        Progress += Time.unscaledDeltaTime * TextSpeed;
    }


}
