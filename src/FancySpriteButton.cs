/*
 * Shows the loaded link as a SpriteRenderer sprite that swaps to the hover art under the mouse and
 * opens the url on click. After the base class loads data, OnLoadData builds sprites with the
 * serialized pixels-per-unit and pivot and fits a trigger PolygonCollider2D to the data's polygon,
 * which also gives the OnMouse callbacks their hit area.
 */
using System.Collections;
using UnityEngine;

namespace DORDANOR.ShamelessPlug
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FancySpriteButton : ButtonBase
    {
        #region Variables

        // Serialized
        [SerializeField]
        float _pixelsPerUnit = 100;
        [SerializeField]
        Vector2 _pivot = new Vector2(0.5f, 0.5f);

        // Runtime state
        SpriteRenderer _renderer = null;
        Sprite _idleSprite = null;
        Sprite _hoverSprite = null;
        #endregion

        #region Methods


        protected override void Awake()
        {
            // Fetched before base.Awake, which calls SetShown and so needs the renderer.
            _renderer = GetComponent<SpriteRenderer>();
            base.Awake();
        }

        protected override void SetShown(bool shown)
        {
            _renderer.enabled = shown;
        }

        protected override IEnumerator OnLoadData(DataLoader loader)
        {
            yield return loader.LoadSprites(_pixelsPerUnit, _pivot);
            SetSprites(loader.IdleSprite, loader.HoverSprite);
            SetCollider(loader.Polygon, loader.SpriteSize);
        }

        void SetSprites(Sprite idleSprite, Sprite hoverSprite)
        {
            _idleSprite = idleSprite;
            _hoverSprite = hoverSprite;
            _renderer.sprite = _idleSprite;
        }
        void SetCollider(Vector2[] shape, Vector2 spriteSize)
        {
            if (shape != null && shape.Length > 0)
            {
                var coll = GetComponent<PolygonCollider2D>();
                if (coll == null)
                {
                    coll = gameObject.AddComponent<PolygonCollider2D>();
                }
                coll.isTrigger = true;
                AdjustColliderPoints(shape, spriteSize);
                coll.points = shape;
            }
            else
            {
                Destroy(GetComponent<PolygonCollider2D>());
            }
        }

        /// <summary>
        /// Converts pixel points to units and shifts them from the sprite centre to the pivot,
        /// writing into the given array. With size 200x100, 100 pixels per unit and pivot (0,0):
        /// ext=(1,0.5) and adj=(-1,-0.5), so pixel point (0,0) becomes (1,0.5).
        /// </summary>
        void AdjustColliderPoints(Vector2[] shape, Vector2 spriteSize)
        {
            var ext = spriteSize / 2 / _pixelsPerUnit;
            var adj = (_pivot - new Vector2(0.5f, 0.5f)) * 2;
            adj.x *= ext.x;
            adj.y *= ext.y;
            for (int count = shape.Length, i = 0; i < count; ++i)
            {
                shape[i] = shape[i] / _pixelsPerUnit - adj;
            }
        }

        void OnMouseEnter()
        {
            // Falls back to the idle sprite when the data had no hover art.
            _renderer.sprite = _hoverSprite ? _hoverSprite : _idleSprite;
        }

        void OnMouseExit()
        {
            _renderer.sprite = _idleSprite;
        }

        void OnMouseUpAsButton()
        {
            OpenUrl();
        }

        #endregion
    }
}
