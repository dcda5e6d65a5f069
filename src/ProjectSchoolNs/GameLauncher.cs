/*
 * Launcher opens the main menu through GameManagerV2, then plays the task sequence with a null
 * argument.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GameLauncher : MonoBehaviour
    {
        public void Launcher()
        {
            ToMainMenu();
        }

        private void ToMainMenu()
        {
            GameManagerV2.Instance.MainMenu(() =>
            {
                TaskSequenceNs.TaskSequenceManager.Instance.Play(null);
            });
        }
    }
}
