/*
 * Turns text submitted in an input field into a command, handling a few keywords here and passing
 * any other text whole to the code command module. The input is split on spaces with empty entries
 * dropped, so the first token picks the command and later tokens are its arguments. The FTP
 * archive reader is static and is therefore shared by every panel instance.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.ArchiveNs;
using ProjectSchoolNs.CodeCommandNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class PlatformUserPanel : MonoBehaviour
    {
        public TMP_InputField inputField;
        /// <summary>
        /// Created and registered with the archive manager on the first "connect", and later
        /// connects only change its host and credentials.
        /// </summary>
        private static ArchiveNs.FTPArchiveDataReader archiveDataReader;

        private void Awake()
        {
            inputField.onSubmit.AddListener(Apply);           
        }

        private void Apply(string str)
        {
            // Blank or whitespace-only text is ignored and never reaches the command module.
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            var split = str.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Length >= 1)
            {
                string mod = split[0];
                switch (mod)
                {
                    case "M_Difficulty":
                        {
                            if ((object)Module<GameModeModule>.Instance == null)
                                return;
                            // Accepts only 0 to 2 before casting to GameDifficultyType. For
                            // example, "M_Difficulty 1" sets difficulty 1, while "M_Difficulty 5"
                            // or a missing number changes nothing.
                            if (split.Length >= 2 && int.TryParse(split[1], out int v))
                            {
                                if (v >= 0 && v <= 2)
                                {
                                    Module<GameModeModule>.Instance.GameStartParameter.Preset.GameDifficulty = (GameDifficultyType)v;
                                    Debug.LogError($"游戏难度设置为：{(GameDifficultyType)v}");
                                }
                            }
                        }
                        return;
                    case "unlimit":
                        {
                            // Clears the validators attached to this input field, so later input
                            // is no longer checked by them.
                            if (inputField.TryGetComponent(out InputFieldValidator validator))
                            {
                                validator.InputFieldValidates.Clear();
                                Debug.LogError("输入验证已清除");
                            }
                        }
                        return;
                    case "gputest":
                        {
                            if (split.Length >= 2 && int.TryParse(split[1], out int gpu))
                            {
                                // Any value above zero turns the test on, zero or a negative value
                                // turns it off, and a value that cannot be parsed leaves it
                                // unchanged.
                                SettingWindow.EnableGPUTest = gpu > 0;
                            }
                        }
                        return;
                    case "connect":
                        {
                            // Needs a host, a user and a password after the keyword, and with
                            // fewer tokens nothing is reloaded.
                            if (split.Length < 4)
                            {
                                return;
                            }
                            var host = split[1];
                            var username = split[2];
                            var password = split[3];

                            Debug.LogError("注册FTP存档读取器");


                            if (archiveDataReader == null)
                            {
                                archiveDataReader = new ProjectSchoolNs.ArchiveNs.FTPArchiveDataReader(host, username, password);
                                FrameworkNs.Framework.ArchiveMgr.RegisterArchiveDataReader(archiveDataReader);
                            }
                            else
                            {
                                archiveDataReader.Host = host;
                                archiveDataReader.Username = username;
                                archiveDataReader.Password = password;
                            }
                        }
                        // Archive info is reloaded after either branch so the list reflects the
                        // reader's current settings.
                        FrameworkNs.Framework.ArchiveMgr.ReloadAllArchiveInfo();
                        Debug.LogError("刷新存档完成");
                        return;
                    case "del":
                        {
                            if ((object)Module<MapModule>.Instance == null)
                            {
                                // Leaving the switch here, instead of returning, sends the whole
                                // text on to the code command module.
                                break;
                            }
                            if (split.Length >= 2 && split[1] == "library")
                            {
                                // Removes all furniture of each type in the template's furniture
                                // list before deleting the facilities and organizations with the
                                // fixed ids. If the template is not found, the deletions below
                                // still run.
                                Module<MapModule>.Instance.FacilitySubModule.TryGetFacilityTemplate(5431420849947567820L, out Facility fac);
                                if ((object)fac != null)
                                {
                                    EditorFacilityBlueprint t = fac.Templete;

                                    if ((object)t != null)
                                    {
                                        FacilityBlueprintFurniture[] f = t.furnitures;

                                        if (f != null && f.Length > 0)
                                        {
                                            foreach (var item in f)
                                            {
                                                Module<MapModule>.Instance.DeleteAllFurniture(item.typeID);
                                            }

                                        }
                                    }
                                }

                                Module<MapModule>.Instance.DeleteAllMapFacility(5431420849947567820L);
                                Module<MapModule>.Instance.DeleteAllOrganization(4891929382659953293L);
                            }
                        }
                        return;
                }
            }
            // Reached only for unrecognised keywords, or from del when no map module exists.
            Module<CodeCommandModule>.Instance.InvokeCommand(str);
        }
    }
}
