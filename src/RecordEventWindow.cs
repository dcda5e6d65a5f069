/*
 * Holds two panels for the game event recorder. RecordEventWindow lists the recorded events in a
 * table, shows whether recording is running, and passes start and stop requests to the recorder.
 * RecordEventSaveWindow offers every KeyCode in two dropdowns and saves the current list under an
 * action name with the two chosen keys. The list window listens to the recorder's start, stop and
 * list-changed events only while enabled, and rebuilds the table when the list changes. Each row
 * is a copy of a template content block showing one event's icon and name.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Zennerix.CommonUI;
using TMPro;
using UnityEngine.UI;

public class RecordEventSaveWindow : UIPanelBase
{
    public Dropdown KeyCode1;
    public Dropdown KeyCode2;
    public string ActionName;
    public KeyCode K1;
    public KeyCode K2;
    /// <summary>
    /// data and KeyCodedata are filled in the same loop, so a dropdown index selects the KeyCode at
    /// the same index.
    /// </summary>
    private List<Dropdown.OptionData> data;
    private List<KeyCode> KeyCodedata;
    public void SetActionName(string value)
    {
        ActionName = value;
    }

    private void Awake()
    {
        data = new List<Dropdown.OptionData>();
        KeyCodedata = new List<KeyCode>();
        foreach (KeyCode VARIABLE in Enum.GetValues(typeof(KeyCode)))
        {
            data.Add(new Dropdown.OptionData(VARIABLE.ToString()));
            KeyCodedata.Add(VARIABLE);
        }
        KeyCode1.ClearOptions();
        KeyCode2.ClearOptions();
        KeyCode1.AddOptions(data);
        KeyCode2.AddOptions(data);
        // K1 and K2 change only through these listeners, so until the user picks an option they
        // keep the values they already had.
        KeyCode1.onValueChanged.AddListener(index => {
            K1 = KeyCodedata[index];
        });
        KeyCode2.onValueChanged.AddListener(index => {
            K2 = KeyCodedata[index];
        });
    }
    /// <summary>
    /// The recorder receives the current ActionName, which comes from SetActionName or the
    /// serialized field.
    /// </summary>
    public void Save()
    {
        SingletonMonoBehaviour<GameEventRecorder>.Instance.SaveCurrentRecordList(ActionName, K1, K2);
    }
}

public class RecordEventWindow : UIPanelBase
{
    public Sprite RecordIcon;
    public Sprite StopIconIcon;
    public Image StateIcon;
    public Text stateText;
    public CommonTableBoxV2 table;
    public CommonUIContentBlock contentBlock;
    public RecordEventSaveWindow saveWindow;
    void Awake()
    {
        // The row count is read from the recorder's list on each build, so a refresh reflects the
        // list's current length.
        table.SetData(() => { return SingletonMonoBehaviour<GameEventRecorder>.Instance.recordEventList.Count; },
            OnBuildElement,
            onDestoryElement);
    }

    private void HandleStartRecord()
    {
        StateIcon.sprite = RecordIcon;
        stateText.text = "录制中";
    }

    private void HandleStopRecord()
    {
        StateIcon.sprite = StopIconIcon;
        stateText.text = "暂停";
    }

    private void HandleListChanged()
    {
        table.RefreshTable();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnStartRecord += HandleStartRecord;
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnStopRecord += HandleStopRecord;
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnListChanged += HandleListChanged;
    }

    /// <summary>
    /// Unsubscribing here matches the subscriptions in OnEnable, so a disabled window stops
    /// reacting to recorder events.
    /// </summary>
    private void OnDisable()
    {
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnStartRecord -= HandleStartRecord;
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnStopRecord -= HandleStopRecord;
        SingletonMonoBehaviour<GameEventRecorder>.Instance.OnListChanged -= HandleListChanged;
    }


    public void StartRecord()
    {
        SingletonMonoBehaviour<GameEventRecorder>.Instance.StartRecord();
    }
    private void onDestoryElement(ICommonUIElement elemen)
    {
        if (elemen is Component c)
        {
            Destroy(c.gameObject);
        }
    }

    private CommonUIElement OnBuildElement(int index)
    {
        // Each row is a new copy of the template block, filled with the event's icon and name and
        // an empty third text.
        CommonUIContentBlock newBlock = Instantiate(contentBlock.gameObject).GetComponent<CommonUIContentBlock>();
        GameEvent ge = SingletonMonoBehaviour<GameEventRecorder>.Instance.recordEventList[index];
        Sprite sprite = SpriteTable.GetSprite(ge.getEventIcon);
        newBlock.SetData(sprite, ge.getEventName, "");
        return newBlock;
    }

    public void StopRecord()
    {
        SingletonMonoBehaviour<GameEventRecorder>.Instance.StopRecord();
    }

    public void saveAction()
    {
        saveWindow.OpenPanel();
    }
}
