/*
 * Two small components: one holds a description string, the other destroys its GameObject once its
 * timer reaches the set time.
 */
using UnityEngine;

public class Description : MonoBehaviour
{
    public string description;
}

public class Destory : MonoBehaviour
{
    public float time = 5;
    public float curTime;
    public bool scaleTime=false;

    private void Update()
    {
        if (curTime >= time)
        {
            Destroy(gameObject);
        }
        // True counts scaled deltaTime; false counts unscaled time.
        curTime += scaleTime?Time.deltaTime:Time.unscaledDeltaTime;
    }
}
