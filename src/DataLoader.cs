/*
 * Fetches a JSON description of a link (title, url, button art and hit polygon) from a base
 * address and downloads its idle and hover textures as sprites. LoadData must run first:
 * LoadSprites refuses to work unless IsDataValid, which needs a non-empty url. Both are coroutines
 * meant to be yielded from a MonoBehaviour, and the sprites and their textures stay owned here
 * until DestroySprites or the next LoadSprites call destroys them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace DORDANOR.ShamelessPlug
{
    public class DataLoader
    {
        #region Variables

        /// <summary>
        /// Read once when the class is first used; the PLUG_BASE_URI environment variable overrides
        /// the built-in address, and both the data query and the texture paths are appended to it.
        /// </summary>
        public static readonly Uri BaseUri = new Uri(Environment.GetEnvironmentVariable("PLUG_BASE_URI") ?? "https://plug.example/");
        /// <summary>
        /// PlayerPrefs key: any nonzero int stored under it makes LoadData return without a
        /// request; a missing key reads as 0.
        /// </summary>
        public const string DisableKey = "dordanor_plug_disable";


        /// <summary>
        /// Field names must match the JSON keys, since JsonUtility maps values by field name.
        /// </summary>
        class PlugData
        {
            [Serializable]
            public struct FancyButton
            {
                public float width;
                public float height;
                public string idle;
                public string hover;
                /// <summary>
                /// The button classes treat these as pixel offsets from the sprite centre when
                /// building their colliders.
                /// </summary>
                public Vector2[] polygon;
            }

            public string title;
            public string url;
            public FancyButton fancy_button;

        }
        PlugData _data = null;
        Sprite _idleSprite = null;
        Sprite _hoverSprite = null;
        #endregion

        #region Properties
        public bool IsDataValid { get { return _data != null && !string.IsNullOrEmpty(_data.url); } }

        public string Title { get { return _data != null ? _data.title : null; } }

        public string Url { get { return _data != null ? _data.url : null; } }

        public Sprite IdleSprite { get { return _idleSprite; } }
        public Sprite HoverSprite { get { return _hoverSprite; } }

        public Vector2 SpriteSize { get { return new Vector2(_data != null ? _data.fancy_button.width : 0, _data != null ? _data.fancy_button.height : 0); } }
        public Vector2[] Polygon { get { return _data != null ? _data.fancy_button.polygon : new Vector2[] { }; } }

        #endregion

        #region Methods

        public IEnumerator LoadData(string game)
        {
            // Cleared first so a failed or skipped load leaves IsDataValid false instead of
            // keeping older data.
            _data = null;
            if (PlayerPrefs.GetInt(DisableKey) != 0)
            {
                yield break;
            }
            // The query is added only for a non-empty game; for example, game "My Game" requests
            // the base address followed by ?game=My%20Game.
            using (var req = UnityWebRequest.Get(string.Format("{0}{1}", BaseUri, string.IsNullOrEmpty(game) ? string.Empty : string.Format("?game={0}", Uri.EscapeUriString(game)))))
            {
                yield return req.Send();

                if (req.isNetworkError || req.isHttpError)
                {
                    Debug.LogWarningFormat("Failed to get plug data: {0}", req.error);
                    yield break;
                }
                _data = JsonUtility.FromJson<PlugData>(req.downloadHandler.text);
            }
        }

        public IEnumerator LoadSprites(float pixelsPerUnit, Vector2 pivot)
        {
            if (!IsDataValid)
            {
                Debug.LogWarning("Load data first");
                yield break;
            }

            // The previous sprite's texture is destroyed along with the sprite, since each texture
            // here is downloaded for that one sprite.
            UnityEngine.Object.Destroy(_idleSprite ? _idleSprite.texture : null);
            UnityEngine.Object.Destroy(_idleSprite);
            _idleSprite = null;

            if (!string.IsNullOrEmpty(_data.fancy_button.idle))
            {
                // Passing true requests a non-readable texture, which keeps no CPU-side copy of
                // the pixels.
                using (var req = UnityWebRequestTexture.GetTexture(string.Format("{0}{1}", BaseUri, _data.fancy_button.idle), true))
                {
                    yield return req.Send();

                    if (req.isNetworkError || req.isHttpError)
                    {
                        Debug.LogWarningFormat("Failed to get idle texture: {0}", req.error);
                        yield break;
                    }
                    _idleSprite = SpriteFromTexture(DownloadHandlerTexture.GetContent(req), "FancyButton idle sprite", pixelsPerUnit, pivot);
                }
            }
            UnityEngine.Object.Destroy(_hoverSprite ? _hoverSprite.texture : null);
            UnityEngine.Object.Destroy(_hoverSprite);
            _hoverSprite = null;
            if (!string.IsNullOrEmpty(_data.fancy_button.hover))
            {
                using (var req = UnityWebRequestTexture.GetTexture(string.Format("{0}{1}", BaseUri, _data.fancy_button.hover), true))
                {
                    yield return req.Send();

                    if (req.isNetworkError || req.isHttpError)
                    {
                        Debug.LogWarningFormat("Failed to get hover texture: {0}", req.error);
                        yield break;
                    }
                    _hoverSprite = SpriteFromTexture(DownloadHandlerTexture.GetContent(req), "FancyButton hover sprite", pixelsPerUnit, pivot);
                }
            }
        }

        public void DestroySprites()
        {
            UnityEngine.Object.Destroy(_idleSprite ? _idleSprite.texture : null);
            UnityEngine.Object.Destroy(_idleSprite);
            UnityEngine.Object.Destroy(_hoverSprite ? _hoverSprite.texture : null);
            UnityEngine.Object.Destroy(_hoverSprite);
        }

        static Sprite SpriteFromTexture(Texture2D tex, string name, float pixelsPerUnit, Vector2 pivot)
        {
            // Uses the whole texture, one pixel of extrusion, a full-rect mesh and no border.
            var res = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, pixelsPerUnit, 1, SpriteMeshType.FullRect, Vector4.zero);
            res.name = name;
            return res;
        }

        #endregion
    }
}
