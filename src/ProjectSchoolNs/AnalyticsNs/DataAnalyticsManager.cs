/*
 * Initializes Unity Gaming Services Analytics, keeps analytics consent in step with the user
 * agreement, and forwards custom events. IManager.InitAsync starts InitAnalyticsService on a
 * MonoProxy coroutine. That coroutine picks a user ID, waits for UnityServices.InitializeAsync,
 * subscribes to agreement changes and applies the current choice unless this is the first game.
 * Agreement runs the asynchronous consent check in AgreeConsents, while denial opts out at once.
 * stateId lets a denial cancel a consent check that is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UserAgreementNs;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Analytics;
using Unity.Services.Core.Environments;
using UnityEngine;

namespace ProjectSchoolNs.AnalyticsNs
{
    public class DataAnalyticsManager : Singleton<DataAnalyticsManager>, IManager
    {
        private const string environmentName = "production";
        /// <summary>
        /// Becomes true once the services initialization task has finished.
        /// </summary>
        public bool IsInit { get; private set; }
        /// <summary>
        /// True only after an opt-in call has succeeded for every required consent; DenyConsents
        /// resets it.
        /// </summary>
        public bool IsAgree { get; private set; }
        /// <summary>
        /// Generation counter that each denial increments; a running AgreeConsents compares its
        /// captured copy with it and stops when they differ.
        /// </summary>
        private int stateId;
        private string userId;
        private MonoProxy monoProxy;
        
        /// <summary>
        /// Raised with the same name and dictionary after each event has been handed to
        /// AnalyticsService.
        /// </summary>
        public event Action<string, Dictionary<string, object>> OnCustomEvent;

        private void Init()
        {
            // Cleared before the coroutine starts, so the service reads as not ready until
            // initialization completes.
            IsInit = false;
            
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.StartCoroutine(InitAnalyticsService());
        }
        
        private IEnumerator InitAnalyticsService()
        {
            userId = GetUserId();
            InitializationOptions options = new InitializationOptions();
            options.SetEnvironmentName(environmentName);
            options.SetAnalyticsUserId(userId);
            var initTask = UnityServices.InitializeAsync(options);
            // Polls the task once per frame instead of blocking the main thread.
            while (!initTask.IsCompleted)
                yield return null;

            IsInit = true;

            // Subscribing only after initialization means later agreement changes act on an
            // initialized service.
            Singleton<UserAgreementManager>.Instance.OnAgreeStateChanged += OnAgreeStateChanged;

            // On the first game no consent is applied here; the choice arrives later through
            // OnAgreeStateChanged.
            if (Singleton<UserAgreementManager>.Instance.IsFirstGame)
            {
                yield break;
            }

            if (Singleton<UserAgreementManager>.Instance.IsAgree)
                yield return AgreeConsents();
            else
                DenyConsents();
        }

        private void OnAgreeStateChanged()
        {
            if (Singleton<UserAgreementManager>.Instance.IsAgree)
                monoProxy.StartCoroutine(AgreeConsents());
            else
                DenyConsents();
        }
        
        private IEnumerator AgreeConsents()
        {
            // Captured so a denial made while this check is waiting can be detected.
            int curStateId = stateId;
            Task<List<string>> requiredConsents;
            try
            {
                requiredConsents = AnalyticsService.Instance.CheckForRequiredConsents();
            }
            catch (ConsentCheckException)
            {
                // Something went wrong calling requestConsentIdentifiers, please check the ConsentCheckException for more information. 
                yield break;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                yield break;
            }

            while (!requiredConsents.IsCompleted)
            {
                // A denial during the wait increments stateId, and the opt-in is abandoned.
                if (curStateId != stateId)
                    yield break;
                yield return null;
            }

            if (curStateId != stateId)
                yield break;

            List<string> consentIdentifiers;
            try
            {
                consentIdentifiers = requiredConsents.Result;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                yield break;
            }

            if (consentIdentifiers == null)
                yield break;

            try
            {
                foreach (string consentIdentifier in consentIdentifiers)
                {
                    AnalyticsService.Instance.ProvideOptInConsent(consentIdentifier, true);
                }
                // Reached only if every ProvideOptInConsent call succeeded; an exception part-way
                // leaves IsAgree unchanged.
                IsAgree = true;
            }
            catch (ConsentCheckException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void DenyConsents()
        {
            // Incremented first so any AgreeConsents still waiting sees the change and stops.
            stateId++;
            IsAgree = false;
            try
            {
                AnalyticsService.Instance.OptOut();
            }
            catch (ConsentCheckException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        
        public void ExecuteEvent(string eventName,Dictionary<string,object> dict)
        {
            // If CustomData throws, OnCustomEvent subscribers are not notified.
            AnalyticsService.Instance.CustomData(eventName, dict);
            OnCustomEvent?.Invoke(eventName, dict);
        }
        
        
        /// <summary>
        /// Prefers a network interface's physical address, then SystemInfo.deviceUniqueIdentifier,
        /// then a new GUID followed by the host name; that last fallback differs on every call.
        /// </summary>
        private string GetUserId()
        {
            string physicalAddress = null;
            string uniqueIdentifier;
            
            try
            {
                string macAddress = "";
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An interface described as "en0" ends the search at once, even with an empty
                    // address; any other interface ends it only when its address is non-empty, and
                    // an empty result falls through to the next source.
                    if (ni.Description == "en0")
                    {
                        macAddress = ni.GetPhysicalAddress().ToString();
                        break;
                    }

                    macAddress = ni.GetPhysicalAddress().ToString();
                    if (macAddress != "")
                    {
                        break;
                    }
                }


                physicalAddress = macAddress;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (!string.IsNullOrEmpty(physicalAddress))
                return physicalAddress;

            
            physicalAddress = SystemInfo.deviceUniqueIdentifier;
            if (!string.IsNullOrEmpty(physicalAddress))
                return physicalAddress;

            
            string hostName = "";
            try
            {
                hostName = Dns.GetHostName();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // If the host name lookup failed, hostName stays empty and the ID is just the GUID.
            uniqueIdentifier = Guid.NewGuid().ToString() + hostName;
            return uniqueIdentifier;
        }
        
        IEnumerator IManager.InitAsync()
        {
            // Returns at once while initialization continues in the coroutine, so IsInit may still
            // be false afterwards.
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
            // Releases the proxy that hosts this manager's coroutines.
            MonoProxyUtil.Destroy(ref monoProxy);
            
        }
    }
}
