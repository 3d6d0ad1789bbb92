using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

public class ServiceController : MonoBehaviour
{
    public static ServiceController instance;
    private Coroutine getIdCoroutine;
    private Coroutine getHiscoreCoroutine;
    private Coroutine findHiscoreCoroutine;
    private Coroutine postHiscoreCoroutine;
    private Coroutine findHistarCoroutine;
    private Coroutine getFriendHiscoreCoroutine;

    public delegate void GetNetworkIdCallback(bool successful, int id);
    public delegate void PostHiscoreCallback(bool successful);
    public delegate void FindHiscoreCallback(bool successful, int rank, int total);
    public delegate void GetHiscoreCallback(bool successful, Hiscore[] hiscores);
    public delegate void FindHistarCallback(bool successful, int rank);
    public delegate void GetFriendHiscoreCallback(bool successful, Hiscore[] hiscores);
    
    private const string SECRET_KEY = "YOUR_SECRET_KEY";
    public static string SERVICE_URL = "https://multitasker.lorrirel.example/api/service.php";

    [DllImport("__Internal")]
    private static extern int getNetworkId();
    
    [DllImport("__Internal")]
    private static extern void setNetworkId(int id);
    
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    private IEnumerator GetNetworkId(GetNetworkIdCallback callback)
    {
        if (ZPlayerPrefs.HasKey("network_id"))
        {
            callback?.Invoke(true, ZPlayerPrefs.GetInt("network_id"));
            yield break;
        }

        string hash = Md5("get-id" + SystemInfo.deviceUniqueIdentifier + SECRET_KEY);
        string url = SERVICE_URL + "?request=get-id&uuid=" + SystemInfo.deviceUniqueIdentifier + "&hash=" + hash;

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            
            if (request.isNetworkError || request.isHttpError)
            {
                callback?.Invoke(false, -1);
            }
            else
            {
                JSONNode result = JSON.Parse(request.downloadHandler.text);
                int id = result[0]["id"].AsInt;
                
                ZPlayerPrefs.SetInt("network_id", id);
                
                SaveNetworkIdToKeychain();
                
                callback?.Invoke(true, id);
            }
        }
        // Ended: the next caller without an id asks again.
        getIdCoroutine = null;
    }

    public void PostHiscore(PostHiscoreCallback callback)
    {
        Hiscore hiscore = new Hiscore(0,
            PlayerPrefs.GetString("player_name"), 
            ZPlayerPrefs.GetInt("hiscore"),
            ZPlayerPrefs.GetInt("sd_hiscore"),
            ZPlayerPrefs.GetInt("trophy_points"), 
            "");

        if (postHiscoreCoroutine != null)
        {
            StopCoroutine(postHiscoreCoroutine);
        }
        postHiscoreCoroutine = StartCoroutine(PostHiscoreRoutine(hiscore, callback));
    }

    private IEnumerator PostHiscoreRoutine(Hiscore hiscore, PostHiscoreCallback callback)
    {
        // Need a networkId
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            // Start request one if it's not requesting already
            if (getIdCoroutine == null)
            {
                getIdCoroutine = StartCoroutine(GetNetworkId(null));
            }
            yield return getIdCoroutine;
        }
        
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            callback(false);
            yield break;
        }

        int networkId = ZPlayerPrefs.GetInt("network_id");
        string encodedName = UnityWebRequest.EscapeURL(hiscore.name);
        string fbId = ZPlayerPrefs.GetString("facebook_id");
        string uniqueId = SystemInfo.deviceUniqueIdentifier;

        string hash = Md5($"{networkId}-{Md5(hiscore.name)}-{hiscore.score}-{hiscore.star}-{fbId}-{uniqueId}-{hiscore.sdScore}{SECRET_KEY}");
        
        WWWForm form = new WWWForm();
        form.AddField("id", networkId);
        form.AddField("name", encodedName);
        form.AddField("hiscore", hiscore.score);
        form.AddField("sd", hiscore.sdScore);
        form.AddField("star", hiscore.star);
        form.AddField("fbid", fbId);
        form.AddField("uuid", uniqueId);
        form.AddField("hash", hash);

        string url = SERVICE_URL + "?request=post-hiscore";
        
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();
            
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                callback(false);
            }
            else
            {
                var result = JSON.Parse(request.downloadHandler.text);
                string completion = result["completion"].ToString();
                
                if ("\"Updated.\"".Equals(completion))
                {
                    callback(true);    
                }
                else
                {
                    callback(false);
                }
            }
        }
    }

    public void FindHiscore(bool isSD, FindHiscoreCallback callback)
    {
        if (findHiscoreCoroutine != null)
        {
            StopCoroutine(findHiscoreCoroutine);
        }
        
        findHiscoreCoroutine = StartCoroutine(FindHiscoreRoutine(isSD, callback));
    }

    private IEnumerator FindHiscoreRoutine(bool isSD, FindHiscoreCallback callback)
    {
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            // Start request one if it's not requesting already
            if (getIdCoroutine == null)
            {
                getIdCoroutine = StartCoroutine(GetNetworkId(null));
            }
            yield return getIdCoroutine;
        }
        
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            callback(false, -1, -1);
            yield break;
        }

        int networkId = ZPlayerPrefs.GetInt("network_id");
        string hash = Md5($"{networkId}{SECRET_KEY}");

        string requestName = isSD ? "find-sdhiscore" : "find-hiscore";
        string url = $"{SERVICE_URL}?request={requestName}&id={networkId}&hash={hash}";
        
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                callback(false, -1, -1);
            }
            else
            {
                JSONNode result = JSON.Parse(request.downloadHandler.text);
                callback(true, result["rank"].AsInt, result["total"].AsInt);
            }
        }
    }

    public void FindHistar(FindHistarCallback callback)
    {
        if (findHistarCoroutine != null)
        {
            StopCoroutine(findHistarCoroutine);
        }
        findHistarCoroutine = StartCoroutine(FindHistarRoutine(callback));
    }
    
    private IEnumerator FindHistarRoutine(FindHistarCallback callback)
    {
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            // Start request one if it's not requesting already
            if (getIdCoroutine == null)
            {
                getIdCoroutine = StartCoroutine(GetNetworkId(null));
            }
            yield return getIdCoroutine;
        }
        
        if (!ZPlayerPrefs.HasKey("network_id"))
        {
            callback(false, -1);
            yield break;
        }
        
        int networkId = ZPlayerPrefs.GetInt("network_id");
        string hash = Md5($"{networkId}{SECRET_KEY}");
        string url = $"{SERVICE_URL}?request=find-histar&id={networkId}&hash={hash}";
        
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                callback(false, -1);
            }
            else
            {
                JSONNode result = JSON.Parse(request.downloadHandler.text);
                int rank = result["rank"].AsInt;
                callback(true, rank);
            }
        }
    }

    public void GetHiscore(int index, int count, bool isSd, GetHiscoreCallback callback)
    {
        if (getHiscoreCoroutine != null)
        {
            StopCoroutine(getHiscoreCoroutine); 
        }

        getHiscoreCoroutine = StartCoroutine(GetHiscoreRoutine(index, count, isSd, callback));
    }
    
    private IEnumerator GetHiscoreRoutine(int index, int count, bool isSd, GetHiscoreCallback callback)
    {
        string hash = Md5($"{index}{count}{SECRET_KEY}");
        string requestName = "get-hiscore";

        if (isSd)
        {
            requestName = "get-sdhiscore";   
        }
        
        string url = $"{SERVICE_URL}?request={requestName}&index={index}&length={count}&hash={hash}";
        
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                callback(false, null);
            }
            else
            {
                JSONArray result = JSON.Parse(request.downloadHandler.text).AsArray;
                Hiscore[] hsList = new Hiscore[result.Count];
                
                for (int i = 0; i < result.Count; i++)
                {
                    hsList[i] = new Hiscore(result[i]["id"].AsInt,
                        result[i]["name"].Value,
                        result[i]["score"].AsInt,
                        result[i]["sd"].AsInt,
                        result[i]["star"].AsInt,
                        result[i]["facebookId"].Value);
                }
                
                callback(true, hsList);
            }
        }
    }

    public void CheckPendingUpdate()
    {
        if (PlayerPrefs.GetInt("pending_hiscore") > 0)
        {
            PostHiscore((bool successful) =>
            {
                if (successful)
                {
                    PlayerPrefs.SetInt("pending_hiscore", 0);
                }
            });
        }
    }

    public void GetFriendHiscore(List<string> ids, bool isSD, GetFriendHiscoreCallback callback)
    {
        if (getFriendHiscoreCoroutine != null)
        {
            StopCoroutine(getFriendHiscoreCoroutine);
        }
        getFriendHiscoreCoroutine = StartCoroutine(GetFriendHiscoreRoutine(ids, isSD, callback));
    }
    
    private IEnumerator GetFriendHiscoreRoutine(List<string> fbIds, bool isSD, GetFriendHiscoreCallback callback)
    {
        string quotedIds = "'" + fbIds[0] + "'";

        for (int i = 1; i < fbIds.Count; i++)
        {
            quotedIds += ",'" + fbIds[i] + "'";
        }

        WWWForm form = new WWWForm();
        string hash = Md5(quotedIds + SECRET_KEY);
        
        form.AddField("ids", quotedIds);
        form.AddField("isSD", isSD ? 1 : 0);
        form.AddField("hash", hash);
        
        string url = SERVICE_URL + "?request=get-friend-hiscore";
        
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log("Unable to fetch friend hiscore: " + request.error);
                callback(false, null);
            }
            else
            {
                JSONArray result = JSON.Parse(request.downloadHandler.text).AsArray;
                Hiscore[] hsList = new Hiscore[result.Count];

                for (int i = 0; i < result.Count; i++)
                {
                    hsList[i] = new Hiscore(result[i]["id"].AsInt,
                        result[i]["name"].Value,
                        result[i]["score"].AsInt, 
                        result[i]["sd"].AsInt,
                        result[i]["star"].AsInt, 
                        result[i]["facebookId"].Value);
                }

                callback(true, hsList);
            }
        }
    }
    
    public static void SaveNetworkIdToKeychain()
    {
        #if UNITY_WEBGL && !UNITY_EDITOR
            setNetworkId(ZPlayerPrefs.GetInt("network_id"));
        #endif
    }
    
    public static void RestoreNetworkIdFromKeychain()
    {
        #if UNITY_WEBGL && !UNITY_EDITOR
            int id = getNetworkId();

            // Compare just in case it was manually cleared by user
            if (id != 0)
            {
                ZPlayerPrefs.SetInt("network_id", id);
            }
        #endif
    }
    
    public static string Md5(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
}
