using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Gives the pictures of the game's asset bundles by bundle and asset name, opening each bundle
/// from StreamingAssets the first time it is asked for. Missing bundles and assets give null.
/// </summary>
public class MyAssetBundleManager : SingletonMonoBehaviour<MyAssetBundleManager>
{
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    public Sprite GetSpriteData(string bundle_name, string asset_name)
    {
        AssetBundle bundle = LoadAssetBundleData.LoadAssetBundle(bundle_name);
        return bundle == null ? null : bundle.LoadAsset<Sprite>(asset_name);
    }

    public Object GetData(string bundle_name, string asset_name)
    {
        AssetBundle bundle = LoadAssetBundleData.LoadAssetBundle(bundle_name);
        return bundle == null ? null : bundle.LoadAsset(asset_name);
    }

    /// <summary>
    /// Null when the bundle has no such asset, so callers can fall back to another bundle.
    /// </summary>
    public AssetBundleRequest GetDataAsync(string bundle_name, string asset_name)
    {
        if (GetData(bundle_name, asset_name) == null)
        {
            return null;
        }
        return LoadAssetBundleData.LoadAssetBundle(bundle_name).LoadAssetAsync(asset_name);
    }
}

/// <summary>
/// Opens the asset bundles under StreamingAssets once each and keeps them open.
/// </summary>
public static class LoadAssetBundleData
{
    static Dictionary<string, AssetBundle> bundles_ = new Dictionary<string, AssetBundle>();

    public static AssetBundle LoadAssetBundle(string name)
    {
        AssetBundle bundle;
        if (!bundles_.TryGetValue(name, out bundle))
        {
            bundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, name));
            bundles_[name] = bundle;
        }
        return bundle;
    }
}
