/*
 * Shows a short floating text. Setup places it at an offset from a parent, moves it under that
 * parent's parent, sets text and colour, and starts a coroutine. The coroutine moves or shrinks it
 * by mode, starts a colour fade at startFade, and destroys it when the duration ends. Disabling
 * the object also destroys it.
 */
using Core;
using Core.GFX;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/HUD/HUDText")]
    public class HUDText : MonoBehaviour
    {
        public enum MoveClass
        {
            Static,
            YUp,
            Shake,
            ZoomOut
        }

        /// <summary>
        /// The fade starts only if startFade is reached before totalDuration runs out.
        /// </summary>
        [Range(0.5f, 15f)]
        [Tooltip("Inicio del fadeout del texto (en segundos)")]
        public float startFade = 1f;

        [Range(0.5f, 15f)]
        [Tooltip("Duración total del efecto (en segundos)")]
        public float totalDuration = 2f;

        [Range(0.1f, 5f)]
        [Tooltip("Velocidad de desplazamiento")]
        public float speed = 1.5f;

        [Header("BONUS SUSTANCE")]
        public Image strongRow;
        public Image weakRow;
        public Text strongRowText;
        public Text weakRowText;

        #region Animations

        public MoveClass move;
        public Text textNode;
        #endregion Animations

        void Start()
        {
            if (textNode == null)
            {
                Debug.LogWarning("<b>No se ha encontrado el texto</b>");
                return;
            }
        }

        public void Setup(Transform _parent, string _text, Color _color, MoveClass _move, Vector3 offset)
        {
            // Both bonus rows are hidden on every setup.
            if (strongRow) strongRow.gameObject.SetActive(false);
            if (weakRow) weakRow.gameObject.SetActive(false);

            // A grandparent is required because the text ends up under _parent.parent.
            if (_parent == null || _parent.parent == null)
            {
                Debug.LogWarning("HUDText - Invalid Parent. Delete");
                Destroy(gameObject, 0.1f);
                return;
            }

            // Parenting with false takes the offset in _parent's local space. The reparent below
            // keeps the resulting world position under the grandparent.
            transform.SetParent(_parent, false);
            transform.Translate(offset);
            transform.SetParent(_parent.parent);

            if (textNode == null)
            {
                Debug.LogWarning("<b>No se ha encontrado el texto</b>");
                return;
            }

            move = _move;
            textNode.color = _color;
            textNode.text = _text;

            if (_move == MoveClass.ZoomOut)
            {
                // ZoomOut shortens the timing and doubles the scale. With the defaults the fade
                // starts at 0.35 s and the effect lasts 1 s, while the coroutine shrinks it each
                // frame.
                startFade *= 0.35f;
                totalDuration *= 0.5f;
                transform.localScale *= 2f;
            }

            // An inactive text gets its content but no coroutine, so only OnDisable can destroy
            // it.
            if (!this.isActiveAndEnabled)
            {
                Debug.LogWarning("HUDText - Inactive. Delete");
                return;
            }
            //Para que no pasen todos a la vez
            StartCoroutine(updateMoveStatic(totalDuration, speed * UnityEngine.Random.Range(1f, 1.1f)));
        }

        void OnDisable()
        {
            // Any disable destroys the object half a second later.
            Destroy(gameObject, 0.5f);
        }

        IEnumerator updateMoveStatic(float duration, float speed)
        {
            float currentSpeed = 0;

            bool makingFade = false;
            var fadeOut = new Color(1f, 1f, 1f, 0f);

            float ts = 0;
            while (ts < duration)
            {
                ts += Time.deltaTime;
                if (ts >= startFade && !makingFade)
                {
                    // The fade ends 0.1 s before the loop does. The defaults give 2 - 1 - 0.1 =
                    // 0.9 s, and ZoomOut gives 1 - 0.35 - 0.1 = 0.55 s.
                    float fadeDuration = duration - startFade - 0.1f;
                    makingFade = true;
                    textNode.CrossFadeColor(fadeOut, fadeDuration, false, true);
                }

                // Only YUp and ZoomOut move or scale the text; other modes only fade.
                if (move == MoveClass.YUp)
                {
                    // The rise speeds up by 5% of the final speed per frame. At speed 1.5 it gains
                    // 0.075 per frame and hits the cap after 20 frames. The rise is per frame, so
                    // it depends on frame rate.
                    currentSpeed += speed * 0.05f;
                    if (currentSpeed > speed) currentSpeed = speed;
                    transform.Translate(0, currentSpeed, 0);
                }

                if (move == MoveClass.ZoomOut)
                {
                    // The shrink is per frame. After 60 frames the scale is about 0.16 of its
                    // start.
                    transform.localScale *= 0.97f;
                }

                yield return null;
            }

            Destroy(gameObject, 0.5f);
        }
    }
}
