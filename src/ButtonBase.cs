/*
 * Drives a link button's life cycle: it starts hidden, fetches plug data through a reused
 * DataLoader in a coroutine, lets a subclass prepare visuals through OnLoadData, then shows itself
 * and raises onLoad. Subclasses supply SetShown and may call OpenUrl to open the loaded link, and
 * OnDestroy frees the loader's sprites.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.ShamelessPlug
{
    public abstract class ButtonBase : MonoBehaviour
    {
        #region Variables

        // Serialized
        [SerializeField]
        string gameTag = string.Empty;
        [SerializeField]
        UnityEvent onLoad = new UnityEvent();

        // Runtime state
        DataLoader _loader = null;
        Coroutine _coroutine = null;
        #endregion

        #region Methods

        protected virtual void Awake()
        {
            SetShown(false);
        }

        protected virtual void Start()
        {
            StartLoadData(gameTag);
        }

        protected virtual void OnDestroy()
        {
            if (_loader != null)
            {
                _loader.DestroySprites();
            }
        }

        protected abstract void SetShown(bool shown);

        protected void OpenUrl()
        {
            if (_loader != null && !string.IsNullOrEmpty(_loader.Url))
            {
                Application.OpenURL(_loader.Url);
            }
        }

        /// <summary>
        /// Stops any load still running so an earlier load cannot finish after this one and
        /// overwrite its result, then starts a new one; it can be called at runtime to switch to
        /// another game tag.
        /// </summary>
        public void StartLoadData(string gameTag)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(LoadData(gameTag));
        }

        IEnumerator LoadData(string game)
        {
            SetShown(false);
            if (_loader == null)
            {
                _loader = new DataLoader();
            }
            yield return _loader.LoadData(game);
            // Without a non-empty url the button stays hidden and onLoad is not raised.
            if (!_loader.IsDataValid)
            {
                yield break;
            }
            yield return OnLoadData(_loader);
            SetShown(true);
            if (onLoad != null)
            {
                onLoad.Invoke();
            }
        }

        protected virtual IEnumerator OnLoadData(DataLoader loader)
        {
            yield break;
        }
        #endregion
    }
}
