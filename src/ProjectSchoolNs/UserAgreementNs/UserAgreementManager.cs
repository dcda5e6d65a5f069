/*
 * Tracks whether the player accepted the user agreement, stored in PlayerPrefs as the text of a
 * bool under one key. Init treats a missing key as the first game, not yet agreed, and otherwise
 * parses the stored value. Agree and Deny persist the new state and raise OnAgreeStateChanged,
 * logging any exception a listener throws so the state change still stands.
 */
using System;
using System.Collections;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using UnityEngine;

namespace ProjectSchoolNs.UserAgreementNs
{
    public class UserAgreementManager : Singleton<UserAgreementManager>, IManager
    {
        private const string agreeKey = "UserAgreement";

        private bool isFirst = false;

        public bool IsFirstGame => isFirst;

        private bool isAgree = false;

        public bool IsAgree => isAgree;

        public event Action OnAgreeStateChanged;

        void Init()
        {
            isFirst = true;
            isAgree = false;
            if(!PlayerPrefs.HasKey(agreeKey))
            {
                isFirst = true;
                return;
            }
            isFirst = false;
            // An unparsable stored value leaves isAgree false, because TryParse writes false on
            // failure.
            bool.TryParse(PlayerPrefs.GetString(agreeKey,"True"),out isAgree);
        }

        public void Agree()
        {
            if(isAgree)
            {
                return;
            }
            isAgree = true;
            isFirst = false;
            PlayerPrefs.SetString(agreeKey,isAgree.ToString());
            try
            {
                OnAgreeStateChanged?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
        }

        public void Deny()
        {
            // On the first game Deny still runs although isAgree is already false, so "False" is
            // stored and later launches are no longer first; a repeated Deny returns early.
            if(!isAgree && !isFirst)
            {
                return;
            }
            isAgree = false;
            isFirst = false;
            PlayerPrefs.SetString(agreeKey,isAgree.ToString());
            try
            {
                OnAgreeStateChanged?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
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
