/*
 * Shows the confirm object for a positive state, the reject object for a negative one, and neither
 * for zero.
 */
using UnityEngine;

public class DragCallBackFrame : MonoBehaviour
{
    public GameObject confirm;

    public GameObject reject;

    public void SetState(int state)
    {
        confirm.gameObject.SetActive(state > 0);
        reject.gameObject.SetActive(state < 0);
    }
}
