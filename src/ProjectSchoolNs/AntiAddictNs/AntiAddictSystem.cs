/*
 * Talks to a remote anti-addiction service with HTTP form posts to register an account, log in,
 * and refresh a session token that decides whether play is allowed. Each public entry point stores
 * its inputs, stops any earlier run of the same kind and starts a coroutine through
 * CoroutineManager. That coroutine posts, parses the JSON reply into a string dictionary and
 * updates Token, CouldPlay, IsLogin and WeiChengNian. It then reports to the caller's callback and
 * then to the matching event, with code 0 meaning success and -1 meaning a transport failure.
 * Refresh posts the Token that a successful login stored, so a login must succeed first.
 */
using FrameworkNs;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectSchoolNs.AntiAddictNs
{
    public class AntiAddictSystem : Singleton<AntiAddictSystem>
    {
        /// <summary>
        /// Each handle is non-null only while a request of that kind is in flight; it backs the
        /// In... properties and lets a repeated call stop the older run.
        /// </summary>
        CoroutineOperate registerOperate;
        CoroutineOperate loginOperate;
        CoroutineOperate updateStateOperate;

        static string url => "https://antiaddict.example/portia/";
        static string registerUrl => url + "regist.php";
        static string loginUrl => url + "login.php";
        static string updateStateUrl => url + "updatestate.php";

        public string Account { get; private set; }
        public string Password { get; private set; }
        public string Name { get; private set; }
        public string Id { get; private set; }
        public string Token { get; private set; }
        /// <summary>
        /// 是否为未成年
        /// </summary>
        public bool WeiChengNian { get; private set; }

        public event AntiAddictCallback OnRegister;
        public event AntiAddictCallback OnLogin;
        public event AntiAddictCallback OnUpdate;
        public event AntiAddictCallback OnLogout;

        /// <summary>
        /// Restores the last account and password from PlayerPrefs, but a successful login deletes
        /// the password key, so after that only the account name comes back.
        /// </summary>
        public void Init()
        {
            Account = PlayerPrefs.GetString("UserName", "");
            Password = PlayerPrefs.GetString("Password", "");
        }

        public bool InRegistring => registerOperate != null;
        public bool InLoggingIn => loginOperate != null;
        public bool InUpdatingStatus => updateStateOperate != null;
        public bool IsLogin { get; private set; }
        public bool CouldPlay { get; private set; }

        public void Register(string account, string pass, string name, string id, AntiAddictRegisterCallback registerCallback)
        {
            Account = account;
            Password = pass;
            Name = name;
            Id = id;
            // Stopping the earlier coroutine keeps a single register request in flight; the
            // stopped run never invokes its callback or clears the handle itself, so the new
            // handle overwrites it.
            if (registerOperate != null)
            {
                CoroutineManager.Instance.StopCoroutine(registerOperate);
            }
            this.registerOperate = CoroutineManager.Instance.StartCoroutine(StartRegister(registerCallback));
        }

        public void Login(string account, string pass, AntiAddictLoginCallback loginCallback)
        {
            Account = account;
            Password = pass;
            if (loginOperate != null)
            {
                CoroutineManager.Instance.StopCoroutine(loginOperate);
            }
            this.loginOperate = CoroutineManager.Instance.StartCoroutine(StartLogin(loginCallback));
        }

        /// <summary>
        /// Only IsLogin is cleared here; Token and CouldPlay keep their current values, and the
        /// event always reports success with code 0.
        /// </summary>
        public void Logout()
        {
            this.IsLogin = false;
            this.OnLogout?.Invoke(true, 0);
        }

        public void Refresh(AntiAddictUpdateCallback updateCallback)
        {
            if (updateStateOperate != null)
            {
                CoroutineManager.Instance.StopCoroutine(updateStateOperate);
            }
            this.updateStateOperate = CoroutineManager.Instance.StartCoroutine(StartUpdate(updateCallback));
        }

        /// <summary>
        /// CouldPlay is cleared before posting and is not set again on success, so play still needs
        /// a later login.
        /// </summary>
        IEnumerator StartRegister(AntiAddictRegisterCallback registerCallback)
        {
            CouldPlay = false;
            UnityWebRequest w = UnityWebRequest.Post(registerUrl, new Dictionary<string, string>()
            {
                { "account",Account},
                { "pass", Password},
                { "name",Name},
                { "identity_number",Id},
            });
            var operate = w.SendWebRequest();
            yield return operate;
            // On a network or HTTP failure only the callback hears (false, -1); OnRegister is not
            // raised.
            if (operate.webRequest.result != UnityWebRequest.Result.Success)
            {
                Token = "";
                registerCallback?.Invoke(false, -1);
                this.registerOperate = null;
                yield break;
            }
            string text = operate.webRequest.downloadHandler.text;

            // Stays -1 if parsing throws, so a malformed reply is reported as a failure.
            int code = -1;
            try
            {
                Dictionary<string, string> d = Defective.JSON.JSONObject.Create(text).ToDictionary();
                // An empty code value counts as success: {"code":""} reports (true, 0), while
                // {"code":"3"} reports (false, 3).
                code = string.IsNullOrEmpty(d["code"]) ? 0 : int.Parse(d["code"]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            registerCallback?.Invoke(code == 0, code);
            this.OnRegister?.Invoke(code == 0, code);
            this.registerOperate = null;
        }

        IEnumerator StartLogin(AntiAddictLoginCallback loginCallback)
        {
            CouldPlay = false;
            UnityWebRequest w = UnityWebRequest.Post(loginUrl, new Dictionary<string, string>()
            {
                { "account",Account},
                { "pass", Password},
            });
            var operate = w.SendWebRequest();
            yield return operate;
            if (operate.webRequest.result != UnityWebRequest.Result.Success)
            {
                Token = "";
                loginCallback?.Invoke(false, -1);
                this.loginOperate = null;
                this.CouldPlay = false;
                yield break;
            }
            string text = operate.webRequest.downloadHandler.text;

            int code = -1;
            try
            {
                Dictionary<string, string> d = Defective.JSON.JSONObject.Create(text).ToDictionary();
                // Unlike register and refresh, a reply without a code key is also treated as
                // success.
                code = d.ContainsKey("code") && !string.IsNullOrEmpty(d["code"]) ? int.Parse(d["code"]) : 0;
                // Reset on every parsed reply so a previous account's value does not carry over.
                WeiChengNian = false;
                if (code == 0)
                {
                    Token = d["token"];
                    this.CouldPlay = true;
                    this.IsLogin = true;
                    PlayerPrefs.SetString("UserName", Account);
                    // Keeps only the account name for the next Init and removes any saved
                    // password.
                    PlayerPrefs.DeleteKey("Password");

                    #region 是否为未成年
                    // A missing or non-numeric age leaves the flag false; "17" sets it true, and
                    // "18" leaves it false.
                    if (d.TryGetValue("age", out var ageStr) && int.TryParse(ageStr, out var age))
                    {
                        WeiChengNian = age < 18;
                    }
                    #endregion
                }
                else
                {
                    Token = "";
                    this.CouldPlay = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Token = "";
                this.CouldPlay = false;
            }
            // Callback first, then event, both with the same values; the handle is cleared last so
            // a handler still sees InLoggingIn as true.
            loginCallback?.Invoke(code == 0, code);
            this.OnLogin?.Invoke(code == 0, code);
            this.loginOperate = null;
        }

        /// <summary>
        /// Sends the current Token with a five-second timeout; on transport failure Token is
        /// cleared, CouldPlay keeps its value and OnUpdate is not raised.
        /// </summary>
        IEnumerator StartUpdate(AntiAddictUpdateCallback updateCallback)
        {
            UnityWebRequest w = UnityWebRequest.Post(updateStateUrl, new Dictionary<string, string>()
            {
                { "token",Token},
            });
            w.timeout = 5;
            var operate = w.SendWebRequest();
            yield return operate;
            if (operate.webRequest.result != UnityWebRequest.Result.Success)
            {
                Token = "";
                updateCallback?.Invoke(false, -1);
                this.updateStateOperate = null;
                yield break;
            }
            string text = operate.webRequest.downloadHandler.text;

            int code = -1;
            try
            {
                Dictionary<string, string> d = Defective.JSON.JSONObject.Create(text).ToDictionary();
                code = string.IsNullOrEmpty(d["code"]) ? 0 : int.Parse(d["code"]);
                if (code == 0)
                {
                    // A successful refresh replaces the stored token with the one in the reply, so
                    // the next refresh posts the new token.
                    Token = d["token"];
                    this.CouldPlay = true;
                }
                else
                {
                    Token = "";
                    this.CouldPlay = false;
                }

                // A nonzero couldLogin overrides the code: code 0 with couldLogin "2" reports
                // (false, 2) and clears Token and CouldPlay.
                if (d.TryGetValue("couldLogin", out var stateStr) && int.TryParse(stateStr, out var state) && state != 0)
                {
                    code = state;
                    Token = "";
                    this.CouldPlay = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Token = "";
                this.CouldPlay = false;
            }
            updateCallback?.Invoke(code == 0, code);
            this.OnUpdate?.Invoke(code == 0, code);
            this.updateStateOperate = null;
        }
    }
}
