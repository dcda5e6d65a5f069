/*
 * Holds the serialized references one stage reward entry uses: its reward currency group and two
 * state images.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.SchoolNs;
namespace ProjectSchoolNs
{
    public class MajorStageRewardUIBlock : MonoBehaviour
    {
        public SchoolCurrencyGroupUI reward;
        public Image currentState;
        public Image finished;
    }
}
