/*
 * Keeps a reference-counted cache of ship sprites and normal-map textures from Resources, keyed by
 * name in static lists. These lists are shared by every instance and survive scene changes. Load
 * and LoadNormal return a cached asset and increment its use count, or load it synchronously and
 * add an entry with one use. UnloadSprite and UnloadTexture decrement the counts and unload any
 * asset that reaches zero. Update finishes queued asynchronous requests: it stores each loaded
 * asset in its cache entry, applies it to a renderer or UI image, then drops the request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShipSpriteCache : BehaviourSingleton<ShipSpriteCache>
{
    /// <summary>
    /// One cached sprite; uses counts the Load calls not yet matched by an UnloadSprite.
    /// </summary>
    private class SpriteCache
    {
        public Sprite sprite;
        public int uses;
        public string name;
    }

    private class TextureCache
    {
        public Texture2D texture;
        public int uses;
        public string name;
    }

    /// <summary>
    /// One pending asynchronous load. Update treats a request with a null spriteCache as a texture
    /// request.
    /// </summary>
    private class PendingRequests
    {
        public SpriteRenderer renderer;
        public SpriteCache spriteCache;
        public TextureCache textureCache;
        public AssetBundleRequest request;
        public Image img;
    }

    static List<SpriteCache> m_spriteCache = new List<SpriteCache>();
    static List<TextureCache> m_textureCache = new List<TextureCache>();
    static List<PendingRequests> m_requests = new List<PendingRequests>();
    /// <summary>
    /// Counts texture unloads; every sixth one also triggers a Resources.UnloadUnusedAssets sweep.
    /// </summary>
    static int m_destroys = 0;

    public static Sprite Load(string spriteName, SpriteRenderer r, Image img = null)
    {
        foreach (SpriteCache cache in m_spriteCache)
        {
            if (cache.name == spriteName)
            {
                cache.uses++;
                return cache.sprite;
            }
        }
        Sprite result = Resources.Load<Sprite>(spriteName);
        SpriteCache cacheElem = new SpriteCache
        {
            name = spriteName,
            uses = 1,
            sprite = result
        };
        m_spriteCache.Add(cacheElem);
        return result;
    }

    public static Texture2D LoadNormal(string shipName, SpriteRenderer r)
    {
        foreach (TextureCache cache in m_textureCache)
        {
            if (cache.name == shipName)
            {
                cache.uses++;
                return cache.texture;
            }
        }
        // The cache key is the bare ship name, but the resource path has "_normal" appended, so
        // "Scout" loads "Scout_normal".
        Texture2D result = Resources.Load<Texture2D>(shipName + "_normal");
        TextureCache cacheElem = new TextureCache
        {
            name = shipName,
            uses = 1,
            texture = result
        };
        m_textureCache.Add(cacheElem);
        return result;
    }

    private void Update()
    {
        if (m_isDestroyed)
            return;
        // Finished requests are removed after the loop, because removing from m_requests while
        // enumerating it would throw.
        List<PendingRequests> toDelete = new List<PendingRequests>();
        foreach (PendingRequests req in m_requests)
        {
            if ( req.request.isDone )
            {
                toDelete.Add(req);
                if (req.spriteCache != null)
                {
                    req.spriteCache.sprite = (Sprite)req.request.asset;
                    // When both are set, the renderer takes priority over the UI image.
                    if (req.renderer != null)
                        req.renderer.sprite = req.spriteCache.sprite;
                    else if (req.img != null)
                        req.img.sprite = req.spriteCache.sprite;
                }
                else
                {
                    req.textureCache.texture = (Texture2D)req.request.asset;
                    if (req.renderer != null)
                        req.renderer.material.SetTexture("_BumpMap", req.textureCache.texture);
                }   
            }
        }
        foreach (PendingRequests req in toDelete)
        {
            m_requests.Remove(req);
        }
    }

    internal static void UnloadSprite(Sprite toUnload)
    {
        // Every entry holding this sprite is decremented. The purge below then removes all entries
        // at zero or below, including any that reached zero earlier.
        foreach (SpriteCache cache in m_spriteCache)
        {
            if (cache.sprite == toUnload)
            {
                cache.uses--;
            }
        }

        for (int i = 0; i < m_spriteCache.Count; ++i)
        {
            if (m_spriteCache[i].uses <= 0)
            {
                Sprite toFree = m_spriteCache[i].sprite;
                m_spriteCache.RemoveAt(i);
                // Stepping i back after RemoveAt makes sure the element that shifted into slot i
                // is not skipped.
                --i;
                Resources.UnloadAsset(toFree);
            }
        }
    }

    internal static void UnloadTexture(Texture2D toUnload)
    {
        foreach (TextureCache cache in m_textureCache)
        {
            if (cache.texture == toUnload)
            {
                cache.uses--;
            }
        }
        for (int i = 0; i < m_textureCache.Count; ++i)
        {
            if (m_textureCache[i].uses <= 0)
            {
                Texture2D toFree = m_textureCache[i].texture;
                m_textureCache.RemoveAt(i);
                --i;
                Resources.UnloadAsset(toFree);
                m_destroys++;
                // Starting from 0, the sixth removal raises the counter to 6, which exceeds 5, so
                // the sweep runs and the counter resets.
                if ( m_destroys > 5 )
                {
                    m_destroys = 0;
                    Resources.UnloadUnusedAssets();
                }   
            }
        }
    }
}
