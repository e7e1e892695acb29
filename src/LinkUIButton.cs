/*
 * Shows the loaded title in the button's child Text and hides that text together with the target
 * graphic.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.ShamelessPlug
{
	public class LinkUIButton : UIButtonBase
    {
        #region Variables
        Text _buttonText = null;
        #endregion

        #region Methods

        protected override void Awake()
        {
            // Found before base.Awake, whose SetShown call already uses it.
            _buttonText = GetComponentInChildren<Text>();
            base.Awake();
        }

        protected override void SetShown(bool shown)
        {
            base.SetShown(shown);
            if (_buttonText)
            {
                _buttonText.gameObject.SetActive(shown);
            }
        }

        protected override IEnumerator OnLoadData(DataLoader loader)
        {
            if (_buttonText)
            {
                // Set during OnLoadData, so the label is filled before the base class shows the
                // button.
                _buttonText.text = loader.Title;
            }
            yield break;
        }
        #endregion
    }
}
