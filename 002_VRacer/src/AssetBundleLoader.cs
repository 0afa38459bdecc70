/*
 * Downloads an asset bundle at startup, loads every gear settings asset in it and hands them to
 * the build settings, logging each description. A failed download only logs the error. In the
 * editor nothing happens unless loadInEditor is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class AssetBundleLoader : MonoBehaviour
{
    public string url = "https://www.studio.example/vracer/gearSettings.assetbundle";
    public bool loadInEditor = false;

    IEnumerator Start ()
    {
        if (Application.isEditor && !loadInEditor)
            yield break;

        WWW www = new WWW (SecureUrl(url));
        yield return www;
        if (string.IsNullOrEmpty(www.error)) {
            Debug.Log("Loading test gear settings, asset count="+www.assetBundle.GetAllAssetNames().Length);
            GearSettingsData[] objs = www.assetBundle.LoadAllAssets<GearSettingsData> ();
            foreach (GearSettingsData data in objs) {
                Debug.Log("Assetbundle gearsettings "+data.desc);
            }
            Globals.Settings.LoadGearSettingsFromDisk(objs);
        } else {
            Debug.LogError (www.error);
        }
    }

    static string SecureUrl(string address)
    {
        if (address != null && address.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {
            return "https://" + address.Substring("http://".Length);
        }
        return address;
    }
}
