/*
 * Keeps avatar sprites per user, built from JPEG bytes, and hands each new sprite to the runner,
 * alliance and player-detail managers through OnAvatarUpdated. PrePopulate fills bundledAvatar
 * from resources named by the hero list. QueryAvatarInfo resolves a key from the stored sprite,
 * from those bundled bytes, from Util.getAvatarJPG, or, for keys containing "ZB03", from a network
 * request. GC drops the sprites of every user except the local player but keeps keys and stored
 * bytes, so a later query can rebuild them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Core.Class.Heroes;

namespace Core
{
    public class AvatarCache
    {
        /// <summary>
        /// One cached avatar. key is the key the entry was built for, jpg holds bytes only when
        /// they came from Util.getAvatarJPG, and cacheSprite is the built sprite.
        /// </summary>
        public class AvatarCacheItem
        {
            public string key;
            public byte[] jpg;
            public Sprite cacheSprite;

            public AvatarCacheItem()
            {
                this.key = null;
                this.jpg = null;                
                this.cacheSprite = null;
            }

            /// <summary>
            /// Drops only the sprite; key and jpg stay so the sprite can be rebuilt from them.
            /// </summary>
            public void GC()
            {
                this.cacheSprite = null;
            }

            private Sprite getTexture() {
                if (cacheSprite != null) {
                    return cacheSprite;
                }
                return null;
            }
        }

        // como o fb nao avisa quando nao houver photo, esse dicionario deve ficar na memoria do cliente

        /// <summary>
        /// key: userid (who)
        /// value: hero avatar
        /// </summary>
        public Dictionary<string, AvatarCacheItem> data;

        /// <summary>
        /// key: hero avatar jpg
        /// value: bytes[]
        /// </summary>
        public Dictionary<string, byte[]> bundledAvatar;

        public AvatarCache()
        {
            data = new Dictionary<string, AvatarCacheItem>();
            this.bundledAvatar = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Rebuilds bundledAvatar from scratch. For each name it stores "jpg/&lt;name&gt;.jpg"
        /// under name and "jpg/&lt;name&gt;_e.jpg" under name + "_e". A name that appears twice
        /// makes Add throw on the duplicate key.
        /// </summary>
        public void PrePopulate()
        {
            bundledAvatar = new Dictionary<string, byte[]>();
            var list = App.getHeroList().getAssetBundleList();

            foreach (string avatarRootName in list)
            {
                string resLocation = String.Format("jpg/{0}", avatarRootName);

                TextAsset asset = UnityEngine.Resources.Load<TextAsset>(resLocation + ".jpg");
                // The double negation uses UnityEngine.Object's bool conversion, so only an asset
                // that actually loaded passes.
                if (!!asset)
                {
                    bundledAvatar.Add(avatarRootName, asset.bytes);
                }

                asset = UnityEngine.Resources.Load<TextAsset>(resLocation + "_e.jpg");
                if (!!asset)
                {
                    bundledAvatar.Add(avatarRootName + "_e", asset.bytes);
                }
            }
        }

        public void QueryAvatarInfo(string userID)
        {
            AvatarCacheItem cache;
            if (data.TryGetValue(userID, out cache))
            {
                QueryAvatarInfo(userID, cache.key);
            }
        }

        public void GC()
        {
            var save = App.getSaveGame();
            // With no save game the id becomes "unknown", so every loaded entry loses its sprite.
            var playerID = (save == null) ? "unknown" : save.getPlayerID();

            var copy = data;

            foreach (var el in copy)
            {
                if (el.Key == playerID) continue;
                if(el.Value.cacheSprite != null)
                {
                    el.Value.cacheSprite = null;
                }
            }
        }

        public void QueryAvatarInfo(string userID, string key)
        {
            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(key))
            {
                return;
            }

            Runner runner = App.getNetworkManager().GetRunner();
            AllianceManager aliance = App.getNetworkManager().GetAllianceManager();
            PlayerDetailInfo playerDetailInfo = App.getNetworkManager().GetPlayerDetailInfoManager();

            AvatarCacheItem cache;
            // This is a hit only when the entry was built for the same key and GC has not dropped
            // its sprite. A new key for the same user falls through and replaces the entry.
            if (data.TryGetValue(userID, out cache) && cache != null && cache.key == key && cache.cacheSprite != null)
            {
                // encontrou o item cacheado, retornar o mesmo

                if (!!runner)
                {
                    runner.OnAvatarUpdated(userID, cache.cacheSprite);
                }
                if(!!aliance)
                {
                    aliance.OnAvatarUpdated(userID, cache.cacheSprite);
                }

                if(!!playerDetailInfo)
                {
                    playerDetailInfo.OnAvatarUpdated(userID, cache.cacheSprite);
                }

                return;
            }

            // nao achou no cache, criar uma estrutura para cachear
            AvatarCacheItem newCache = new AvatarCacheItem();
            newCache.key = key; // heroid+evolved
            // For these keys, an entry with the same key and kept bytes is rebuilt in place and
            // returned without being replaced. Otherwise the image is requested from the network,
            // and the entry stored at the end has no sprite.
            if (key.Contains("ZB03"))
            {
                if (cache != null)
                {
                    if (cache.key == key && cache.jpg != null)
                    {
                        Texture2D tex = new Texture2D(4, 4, TextureFormat.BGRA32, false, true);
                        tex.LoadImage(cache.jpg, true);

                        cache.cacheSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));

                        if (!!runner)
                        {
                            runner.OnAvatarUpdated(userID, cache.cacheSprite);
                        }
                        if(!!aliance)
                        {
                            aliance.OnAvatarUpdated(userID, cache.cacheSprite);
                        }
                        if(!!playerDetailInfo)
                        {
                            playerDetailInfo.OnAvatarUpdated(userID, cache.cacheSprite);
                        }
                        return;
                    }
                }

                // Keys of four characters or fewer return here without storing anything. Longer
                // keys send the remainder, so "ZB03abc" sends "abc".
                if (key.Length <= 4) return;
                App.getNetworkManager().queryAvatarFB(userID, key.Substring(4), false);
            }
            else
            {

                newCache.key = key;
                try
                {
                    // For the key "H1.2_1" the parts are "H1.2" and "1". The hero is looked up by
                    // "H1.2", 1 > 0 makes it evolved, and the bundled key becomes "H1_1". A key
                    // with no '_' or with a non-numeric second part throws into the catch.
                    string[] fb_key_splited = key.Split('_');
                    HeroDefinition hero = App.getHeroList()[fb_key_splited[0]];

                    int fb_key_split_evo = System.Convert.ToInt32(fb_key_splited[1]);

                    bool evoluded = (fb_key_split_evo > 0) ? true : false;

                    HeroBasicInfo hb;

                    hb = new HeroBasicInfo(hero, evoluded, 0);

                    // durante o cache miss, devemos buscar os bytes da textura
                    byte[] jpg = null;

                    string[] fb_key_split_mpi = fb_key_splited[0].Split('.');

                    string fb_key_red = fb_key_split_mpi[0];
                    if (fb_key_splited.Length > 1)
                    {
                        fb_key_red = fb_key_split_mpi[0] + "_" + fb_key_splited[1];
                    }

                    // Bytes from the bundle are used directly and are not kept in newCache.jpg.
                    if (!bundledAvatar.TryGetValue(fb_key_red, out jpg))
                    {
                        // slow! nao achou nos preloads, entao deve estar pra baixar
                        // vide codigo do getAvatarJPG
                        newCache.jpg = Util.getAvatarJPG(hb);
                        jpg = newCache.jpg;
                    }

                    if (jpg != null)
                    {
                        // para imagens do bundle, o tempo de load eh insignificante
                        Texture2D tex = new Texture2D(4, 4, TextureFormat.BGRA32, false, true);
                        // LoadImage resizes the 4x4 placeholder to the size of the image and, with
                        // true, leaves the texture non-readable.
                        tex.LoadImage(jpg, true);

                        newCache.cacheSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));

                        if (!!runner)
                        {
                            runner.OnAvatarUpdated(userID, newCache.cacheSprite);
                        }

                        if(!!aliance)
                        {
                            aliance.OnAvatarUpdated(userID, newCache.cacheSprite);
                        }

                        if(!!playerDetailInfo)
                        {
                            playerDetailInfo.OnAvatarUpdated(userID, newCache.cacheSprite);
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Any failure leaves the entry with no sprite, but the entry is still stored
                    // below, so the next query for this user misses again.
                    newCache.cacheSprite = null;
                }
            }

            // adicionar ao cache
            data[userID] = newCache;
        }

        /// <summary>
        /// Returns null when the user has no entry.
        /// </summary>
        public AvatarCacheItem getItem(string userID)
        {
            AvatarCacheItem cache;
            data.TryGetValue(userID, out cache);
            return cache;
        }
    }
}
