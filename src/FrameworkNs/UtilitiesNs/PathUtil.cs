using System.IO;
using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    public static class PathUtil
    {
        /// <summary>
        /// The folder that holds the game's data folder (the project folder in the editor).
        /// </summary>
        public static string CurrentProjectDirectoy()
        {
            return Path.GetDirectoryName(Application.dataPath.TrimEnd('/', '\\'));
        }
    }
}
