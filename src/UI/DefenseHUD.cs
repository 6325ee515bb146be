/*
 * Shows a turn slider and an optional overlay. SetTurn stores a target clamped to 0–100, and
 * LateUpdate moves the slider half the remaining distance toward it each frame. Going from 0 to
 * 80, the slider shows 40, then 60.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/HUD/DefenseHUD")]
    public class DefenseHUD : MonoBehaviour
    {
        [Header("Referencia a nodos hijos")]
        public Slider TurnSlider = null;
        public GameObject Overlay = null;

        [Header("Runtime (Debug)")]
        [Range(0, 100)]
        public float nextTurn = 100f;

        public void Awake()
        {
            nextTurn = 0f;
        }

        public void ShowOverlay(bool mode)
        {
            if (Overlay)
            {
                Overlay.gameObject.SetActive(mode);
            }
        }

        public void SetTurn(float _nextTurn)
        {
            nextTurn = Mathf.Clamp(_nextTurn, 0, 100);
        }

        void LateUpdate()
        {
            if (TurnSlider && !Mathf.Approximately(TurnSlider.value, nextTurn))
            {
                TurnSlider.value = Mathf.LerpUnclamped(TurnSlider.value, nextTurn, 0.5f);
            }

        }
    }
}
