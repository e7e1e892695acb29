/*
 * Turns a UI Button into an image button from the loaded data. It sizes the target graphic to the
 * data's sprite size and uses sprite-swap transitions for hover and press. When the data has a
 * polygon, it adds a trigger PolygonCollider2D plus a Collider2DFilter so clicks land only inside
 * the shape. Showing, hiding and the click come from UIButtonBase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.ShamelessPlug
{
    public class FancyUIButton : UIButtonBase
    {
        #region Variables

        // Serialized
        [SerializeField]
        float _pixelsPerUnit = 100;

        #endregion

        #region Methods

        protected override IEnumerator OnLoadData(DataLoader loader)
        {
            yield return loader.LoadSprites(_pixelsPerUnit, new Vector2(0.5f, 0.5f));
            if (_button.targetGraphic)
            {
                _button.targetGraphic.rectTransform.sizeDelta = loader.SpriteSize;
            }
            SetSprites(loader.IdleSprite, loader.HoverSprite);
            SetCollider(loader.Polygon);
        }

        void SetSprites(Sprite idleSprite, Sprite hoverSprite)
        {
            _button.transition = Selectable.Transition.SpriteSwap;
            _button.spriteState = new SpriteState
            {
                disabledSprite = idleSprite,
                pressedSprite = hoverSprite,
                highlightedSprite = hoverSprite
            };
            var img = _button.image;
            if (img)
            {
                img.sprite = idleSprite;
            }
        }

        void SetCollider(Vector2[] shape)
        {
            if (shape != null && shape.Length > 0)
            {
                var coll = GetComponent<PolygonCollider2D>();
                if (coll == null)
                {
                    coll = gameObject.AddComponent<PolygonCollider2D>();
                    // Added after the collider, because the filter caches the object's colliders
                    // in its Awake.
                    gameObject.AddComponent<Collider2DFilter>();
                }
                coll.isTrigger = true;
                AdjustColliderPoints(shape);
                coll.points = shape;
            }
            else
            {
                Destroy(GetComponent<PolygonCollider2D>());
                Destroy(GetComponent<Collider2DFilter>());
            }
        }

        void AdjustColliderPoints(Vector2[] shape)
        {
            // Polygon points are used as rect-local pixels centred on the rect; for example, size
            // 200x100 with pivot (0,0) gives adj=(-100,-50), so (0,0) becomes (100,50). Without a
            // target graphic the points are left unchanged.
            if (_button.targetGraphic)
            {
                var rt = _button.targetGraphic.rectTransform;
                var ext = rt.sizeDelta / 2;
                var adj = (rt.pivot - new Vector2(0.5f, 0.5f)) * 2;
                adj.x *= ext.x;
                adj.y *= ext.y;
                for (int count = shape.Length, i = 0; i < count; ++i)
                {
                    shape[i] -= adj;
                }
            }
        }

        #endregion

    }
}
