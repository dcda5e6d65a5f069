/*
 * Converts version strings to System.Version, accepting both standard dotted versions and an older
 * format handled by GameVersion_Obsolete. The old format is Type.VersionNumber.UpdateNumber, with
 * an optional V before Type and an optional suffix after a third separator, and each number must
 * fit in a byte. A converted old version keeps only VersionNumber and UpdateNumber, as build and
 * revision under a fixed 1.0. ToDisplayString adds a V prefix for display.
 */
using System;

namespace ProjectSchoolNs
{
    public static class GameVersionUtil
    {
        public static bool TryConvert2Version(string versionString, out Version version)
        {
            version = null;
            if (string.IsNullOrEmpty(versionString))
            {
                return false;
            }

            // Standard versions such as 1.2.3 succeed here; a leading V makes Version.TryParse
            // fail, so the string falls through to the old format.
            if (Version.TryParse(versionString, out version))
            {
                return true;
            }

            if (GameVersion_Obsolete.TryParse(versionString, out var obsolete))
            {
                if (obsolete.UpdateNumber == 0)
                {
                    version = new Version(1, 0, obsolete.VersionNumber);
                }
                else
                {
                    version = new Version(1, 0, obsolete.VersionNumber, obsolete.UpdateNumber);
                }
                return true;
            }
            
            version = null;
            return false;
        }
        
        public static string ToDisplayString(this Version version)
        {
            return $"V{version}";
        }
    }

    [Obsolete("use Version")]
    public struct GameVersion_Obsolete
    {
        public const string VerionPrefix = "V03.02.02";
        public const char Separator = '.';
        public const char DisplaySeparator = ',';

        public readonly byte Type;
        public readonly byte VersionNumber;
        public readonly byte UpdateNumber;

        public string Suffix;

        public static readonly GameVersion_Obsolete Unknown = new GameVersion_Obsolete(0, 0, 0, "");

        //构造函数

        /// <summary>
        /// 构造游戏版本结构体
        /// </summary>
        /// <param name="type">版本类型
        /// 0-255（byte）
        /// </param>
        /// <param name="versionNumber">版本号
        /// 0-255（byte），一类版本中的256个序列
        /// </param>
        /// <param name="updateNumber">版本号内的更新号
        /// 0-255（byte），在某个版本号中，对版本内容修补的固定数字
        /// </param>
        /// <param name="suffix">版本号后缀，额外版本说明
        /// </param>
        public GameVersion_Obsolete(byte type, byte versionNumber, byte updateNumber,string suffix = "")
        {
            Type = type;
            VersionNumber = versionNumber;
            UpdateNumber = updateNumber;
            Suffix = suffix;
        }
        
        public static bool TryParse(string version, out GameVersion_Obsolete gameVersion)
        {
            gameVersion = default;
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }
            
            int pos = 0;
            
            int index = 0;
            index = version.IndexOf(Separator,pos);//第一个小数点
            
            // pos is 0 here, so index serves as the length of the first segment, or the whole
            // string is used when there is no separator.
            var tempVersionType = version.Substring(pos, index < 0 ? version.Length: index);
            if (tempVersionType[0] == 'V') pos++;

            // byte.TryParse rejects non-digits and values above 255, so every field must fit in a
            // byte.
            if (!byte.TryParse(tempVersionType.Substring(pos, tempVersionType.Length - pos), out var tempType)) return false;
            // At least two separators are required: V03 or V03.02 on its own fails even when its
            // numbers parse.
            if (index < 0) return false;
            pos = index + 1;
            
            index = version.IndexOf(Separator,pos);
            if (!byte.TryParse(version.Substring(pos, index < 0 ? version.Length - pos : index - pos), out var tempVersionNumber)) return false;
            if (index < 0) return false;
            pos = index + 1;

            index = version.IndexOf(Separator, pos);
            if (!byte.TryParse(version.Substring(pos, index < 0 ? version.Length - pos : index - pos), out var tempUpdateNumber)) return false;

            //get suffix
            var tempSuffix = "";
            // Only a third separator starts a suffix. Trace: V03.02.05.beta gives type 3, version
            // 2, update 5 and suffix beta.
            if (index > 0)
            {
                pos = index + 1;
                tempSuffix = version.Substring(pos);
            }
            
            gameVersion = new GameVersion_Obsolete(tempType,tempVersionNumber,tempUpdateNumber,tempSuffix);
            return true;
        }

        public string ToVersionString()
        {
            // Pads each number to two digits, so Type 3, VersionNumber 2, UpdateNumber 5 and
            // suffix beta produce V03.02.05.beta, which TryParse reads back.
            return $"V{Type.ToString().PadLeft(2,'0')}" //V
                   + $"{Separator}" //.
                   + $"{VersionNumber.ToString().PadLeft(2, '0')}" //版本
                   + $"{Separator}" //.
                   + $"{UpdateNumber.ToString().PadLeft(2,'0')}" //更新
                   + $"{(string.IsNullOrWhiteSpace(Suffix) ? "" : $"{Separator}{Suffix}")}"; //后缀
        }

        public string ToDisplayString()
        {
            string displayType;
            // Type codes 1 to 5 map to named release stages; any other value displays as Unknown.
            switch (Type)
            {
                case 0x01:
                    displayType = "Alpha";
                    break;
                case 0x02:
                    displayType = "Beta";
                    break;
                case 0x03:
                    displayType = "EA";
                    break;
                case 0x04:
                    displayType = "Release";
                    break;
                case 0x05:
                    displayType = "DLC";
                    break;
                default:
                    displayType = "Unknown";
                    break;
            }
            return $"Type:{displayType}{DisplaySeparator}" //类型
                   + $"VersionNumber:{VersionNumber}{Separator}" //版本
                   + $"UpdateNumber:{UpdateNumber}" //更新
                   + $"Suffix:{(!string.IsNullOrWhiteSpace(Suffix) ? $"{Suffix}" : "Empty")}"; //后缀
        }



        public override string ToString()
        {
            return ToVersionString();
        }
    }

}
