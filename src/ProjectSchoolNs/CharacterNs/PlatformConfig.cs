/*
 * Serialized data describing a platform and the users it can supply.
 */
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable, I18nText]
    public class PlatformConfig
    {
        [Tooltip("配在生源点上")]
        public string key;
        /// <summary>
        /// Key under which PlatformUserSubmodule stores this platform; a repeated key replaces the
        /// earlier platform.
        /// </summary>
        public I18nText displayNameI18n;
        /// <summary>
        /// EnablePlatform picks the first platform whose commands contain the given command.
        /// </summary>
        public string[] commands;
        public string filePath;
        /// <summary>
        /// Platform.Load skips users whose id is null or whitespace.
        /// </summary>
        public PlatformUser[] users;
    }

    [System.Serializable]
    public class PlatformUser
    {
        [ExcelUtilities.SimpleExcelProperty]
        public string id;
        [ExcelUtilities.SimpleExcelProperty]
        public string name;
        [ExcelUtilities.SimpleExcelProperty]
        public string iconURL;
    }
}
