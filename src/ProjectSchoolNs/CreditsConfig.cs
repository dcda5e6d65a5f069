/*
 * Asset holding the credits rows, an image folder path, and a table path that defaults to
 * Tables/credits.xlsx.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/Misc/CreditsConfig", fileName = "CreditsConfig")]
    public class CreditsConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public CreditRow[] rows;
        public string imageFolderPath;

        public string path = "Tables/credits.xlsx";
    }

    [Serializable]
    public class CreditRow
    {
        /// <summary>
        /// Chinese and English text for one row; the flags mark the row as a title or an image.
        /// </summary>
        public string chinese;
        public string english;
        public bool isTitle;
        public bool isImage;
        
        /// <summary>
        /// 插入空行
        /// </summary>
        public bool isEmpty;
    }
}
