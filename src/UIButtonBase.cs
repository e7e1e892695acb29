/*
 * Base for Button-driven variants: clicks open the loaded url, and showing or hiding toggles only
 * the button's target graphic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.ShamelessPlug
{
    [RequireComponent(typeof(Button))]
    public class UIButtonBase : ButtonBase
    {
        #region Variables

        // Runtime state
        protected Button _button = null;

        #endregion

        #region Methods
        
        protected override void Awake()
        {
            _button = GetComponent<Button>();
            // Added in Awake, once per component, so repeated loads do not stack click listeners.
            _button.onClick.AddListener(OpenUrl);
            base.Awake();
        }

        protected override void SetShown(bool shown)
        {
            if (_button.targetGraphic)
            {
                _button.targetGraphic.enabled = shown;
            }
        }

        #endregion
    }
}
