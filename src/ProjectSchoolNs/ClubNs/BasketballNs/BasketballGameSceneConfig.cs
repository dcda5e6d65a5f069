/*
 * Scene component marking a basketball court: its event circle, each team's basket and pivot
 * transforms, and the local-space bounds the ball is kept within.
 */
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;
using EventCircle;

namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BasketballGameSceneConfig : MonoBehaviour
    {
        [SerializeField] public EventCircleInstanceV2 ec;
        public Transform Abasketry;
        public Transform Bbasketry;
        public Transform APovite;
        public Transform BPovite;

        public Bounds bound;

    }   
}
