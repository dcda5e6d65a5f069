/*
 * Speech balloon for one character. SetData binds the panel to a character and subscribes
 * RefreshData to that character's special-status changes. RefreshData chooses the text and buttons
 * from the active special status, or uses a random default respects line when there is none.
 * Update reveals the text a few characters at a time through Progress, shows or hides the balloon,
 * and ends a timed special status once its duration has passed.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using UnityExtensions.Tween;
using CydaLin;

public class CharacteCommunicatePanel : SerializedMonoBehaviour
{
    public TextMeshProUGUI text;
    public Transform buttonRoot;
    public string data;
    public float TextSpeed = 2;
    CharacterEntity currentCharacter;
    public GameObject balloon;
      
    [SerializeField]
    TweenPlayer tween;

    /// <summary>
    /// This is null whenever no character is bound.
    /// </summary>
    CharacterBehaviour.CharacterStatus CurrentSpecialStatus => currentCharacter?.SpecialStatus;

    public float progress;
    
    /// <summary>
    /// The setter reveals whole characters only: progress 3.7 on a 10-character string shows 3, and
    /// the count never goes past the string's length.
    /// </summary>
    public float Progress
    {
        get => progress;
        set
        {
            progress = value;
            var writtenLength = progress;
            text.text = data;
            text.maxVisibleCharacters = (int) Mathf.Min(writtenLength, data.Length);
        }
    }
    
    public void SetData(CharacterEntity character)
    {
        // Switching characters unhooks the old character, so its status changes no longer rebuild
        // this panel.
        if (currentCharacter != null && currentCharacter != character)
        {
            currentCharacter.onSpecialStatusChanged -= RefreshData;
        }
        // A null character hides the panel completely.
        if (character==null)
        {
            currentCharacter = null;
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        if (currentCharacter!=character)
        {
            currentCharacter = character;
            // Removing the handler before adding it keeps it from being registered twice.
            currentCharacter.onSpecialStatusChanged -= RefreshData;
            currentCharacter.onSpecialStatusChanged += RefreshData;
            RefreshData();
        }
    }

    public void RefreshData()
    {
        // The character event can still call this after the component is destroyed, so a destroyed
        // panel returns at once.
        if (!(bool)this)
            return;
        // Resetting progress starts the new text from its first character.
        progress = 0;
        if (buttonRoot)
        {
            // Buttons from the previous status are removed before new ones are built.
            buttonRoot.DestoryAllChild();
        }

        if (currentCharacter.SpecialStatus!=null)
        {
            data = CurrentSpecialStatus.textCmoounicateData;
            if (CurrentSpecialStatus.ButtonsConfig!=null)
            {
                foreach (var item in CurrentSpecialStatus.ButtonsConfig)
                {
                    // Each button refreshes the panel when pressed, so the balloon shows whatever
                    // status follows.
                    var button = CommonButton.NewButton(item, RefreshData);
                    button.transform.SetParent(buttonRoot);
                    button.transform.localScale = Vector3.one;
                }
            }
        }
        else
        {
            data = Module<CharacterModule>.Instance.GetConfig<CharacterModuleConfig>().GetRandomDefaultRespectsText(currentCharacter);
        }
       
        // The balloon is hidden only when there is neither text nor any button.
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
     
    }

    

    private void Update()
    {

        if (string.IsNullOrEmpty(data)&&buttonRoot.childCount == 0)
        {
            balloon.SetActive(false);
            tween.normalizedTime = 0;
        }
        else
        {
            balloon.SetActive(true);
            tween.SetForwardDirectionAndEnabled();
        }

        // Unscaled time keeps the text typing while game time is paused or scaled; with TextSpeed
        // 2, two characters appear each second.
        Progress += Time.unscaledDeltaTime * TextSpeed;
        // A duration of zero or less means the status stays until it is changed. A positive
        // duration clears it once that many unscaled seconds have passed since StartTime.
        if (CurrentSpecialStatus!=null && CurrentSpecialStatus.duration > 0
                                       && Time.unscaledTime-CurrentSpecialStatus.StartTime> CurrentSpecialStatus.duration)
        {
            currentCharacter.SetSpecialStatus(null);
            RefreshData();
        }
    }
}
