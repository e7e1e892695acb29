/*
 * Restricts UI raycasts on this RectTransform to points inside its own 2D colliders, converting
 * the screen point to world space on the rect's plane. Colliders are cached in Awake, so ones
 * added later are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.ShamelessPlug
{
    public class Collider2DFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        Collider2D[] _colliders = null;

        void Awake()
        {
            _colliders = GetComponents<Collider2D>();
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)transform, sp, eventCamera, out var wp);
            for (int count = _colliders.Length, i = 0; i < count; ++i)
            {
                if (_colliders[i].OverlapPoint(wp))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
