/*
 * Builds a Platform object for each configured platform at load time and stores it by key.
 * EnablePlatform maps a command to the first platform that lists it. If that platform's student
 * source exists and is disabled, the source is switched on and a tip is shown. The studentSource
 * field is never set here, so it must be filled in by other code before a command can have any
 * effect.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectSchoolNs.CharacterNs
{
    public class PlatformUserSubmodule : CharacterSubModule
    {
        public PlatformUserModuleConfig config;
        public readonly Dictionary<string, Platform> platformDict = new();


        protected override void OnLoad()
        {
            base.OnLoad();
            config = this.GetConfig<PlatformUserModuleConfig>();
            foreach (var item in config.platforms)
            {
                var platform = new Platform(item);
                platformDict[item.key] = platform;
                // The platform is stored before its users load, so a later entry with the same key
                // overwrites this one.
                platform.Load();
            }
        }

        public void EnablePlatform(string command)
        {
            var platform = platformDict.Values.FirstOrDefault(p => p.config.commands.Contains(command));
            // Unknown commands are ignored.
            if (platform == null) return;
            //启用平台
            if (!platform.studentSource?.enabled ?? false)
            {
                // This is reached only when studentSource is non-null and disabled; a null source
                // makes the whole condition false, so nothing happens.
                Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key解锁社区生源点", "解锁社区生源点{0}", platform.studentSource.config.siteNameI18n.GetText()));
                platform.studentSource.SetState(true);
            }
        }

        public readonly Dictionary<Character, UnityWebRequestAsyncOperation> requestDict = new();
    }
}
