/*
 * Instantiates the user-reporting prefab from config and keeps it across scene loads. Each frame,
 * through a MonoProxy update hook, it starts a report when F8 is pressed and the reporting script
 * is idle.
 */
using FrameworkNs;
using FrameworkNs.ManagerNs;
using System.Collections;
using UnityEngine;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.UserReportNs
{
    public class UserReportManager : Singleton<UserReportManager>, IManager
    {
        UserReportConfig config;

        FrameworkNs.UtilitiesNs.MonoProxy monoProxy;

        GameObject userReportingGo;

        UserReportingScript userReportingScript;

        void Init()
        {
            config = Framework.ConfigMgr.GetConfig<UserReportConfig>();

            // The proxy supplies the per-frame OnUpdate event this class subscribes to.
            MonoProxyUtil.Create(this,out monoProxy);
            monoProxy.OnUpdate += OnUpdate;

            userReportingGo = GameObject.Instantiate(config.Prefab);
            GameObject.DontDestroyOnLoad(userReportingGo);

            // GetComponentInChildren also checks the root object, so the script may sit on the
            // prefab root or on any child.
            userReportingScript = userReportingGo.GetComponentInChildren<UserReportingScript>();
        }

        void OnUpdate()
        {
            // The IDLE check keeps F8 from starting a new report while one is still in progress.
            if(Input.GetKeyDown(KeyCode.F8) && userReportingScript.State == UserReportingState.IDLE)
            {
                userReportingScript.CreateUserReport();
            }
        }

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
            
        }
    }
}
