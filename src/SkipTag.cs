/*
 * Displays a progress value as an image's fill amount.
 */
using UnityEngine;
using UnityEngine.UI;
public class SkipTag : MonoBehaviour
{
    public Image progress;

    internal void SetProgress(float v)
    {
        progress.fillAmount = v;
    }
}
