/*
 * Opens and closes the school gate with the game day and shows the school name on it. The gate
 * starts open unless the time module reports rest, and it opens again when rest ends. After the
 * day ends it stays open until the attendance list is empty, and Update then closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.SchoolNs;
using UnityExtensions.Tween;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using TMPro;
using ProjectSchoolNs.CharacterNs;

public class SchoolGate : MonoBehaviour {
    private bool isOpen = false;
    private bool gameDayEnd = false;
    public TweenPlayer tween;

    public TextMeshPro text;

    void Awake() {
        Module<TimeModule>.Instance.OnEndRest += OnEndRest;
        Module<TimeModule>.Instance.OnGameDayEnd += OnDayEnd;
        // Starting during rest counts as after the day's end, so the gate closes once attendance
        // is empty.
        gameDayEnd = Module<TimeModule>.Instance.IsRest;

        UpdateState(!Module<TimeModule>.Instance.IsRest, true);

        Module<SchoolModule>.Instance.onChangeSchoolName += ChengeName;

        ChengeName(Module<SchoolModule>.Instance.SchoolName);
    }

    private void ChengeName(string obj) {
        text.text = obj;
    }

    private void UpdateState(bool open, bool force) {
        // force skips the no-change check, so Awake always plays the tween that matches the
        // starting state.
        if(isOpen == open && !force) {
            return;
        }

        isOpen = open;
        if(!isOpen) {
            // Playing forward closes the gate and playing backward opens it.
            tween.SetForwardDirectionAndEnabled();
        } else {
            tween.SetBackDirectionAndEnabled();
        }
    }

    void Update() {
        if(gameDayEnd && isOpen && Module<CharacterModule>.Instance.AttendanceList.Count <= 0) {
            UpdateState(false, false);
        }
    }

    private void OnDestroy() {
        Module<TimeModule>.Instance.OnEndRest -= OnEndRest;
        Module<TimeModule>.Instance.OnGameDayEnd -= OnDayEnd;
        Module<SchoolModule>.Instance.onChangeSchoolName -= ChengeName;
    }

    private void OnEndRest(int day) {
        gameDayEnd = false;
        UpdateState(true, false);
    }

    private void OnDayEnd(int day) {
        gameDayEnd = true;
    }
}
