/*
 * Shows one currency or resource counter on the HUD, chosen by counterType. SyncData copies the
 * amount from the save game into value and the text. Each LateUpdate turns the counter's screen
 * layout into worldPosition for other code to read. onCoinReceived and onCoinConsumed run
 * iSetValue, which counts the text toward the new total while pulsing the text and icon. Received
 * amounts are counted once per spawn UID.
 */
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/HUD/HUDCoinCounter")]
    public class HUDCoinCounter : MonoBehaviour
    {
        public enum CounterType
        {
            Gold,
            Gem,
            Energy,
            Honor,
            Tower,
            Key
        }

        #region Inspector fields
        [Tooltip("Efecto al activar el contador")]
        public Core.GFX.GFXNode fxTemplate;

        [HideInInspector]
        public Vector3 worldPosition;

        [Range(0f, 100f)]
        public float zPosition = 75f;

        [Tooltip("Puede ser para oro, gemas...")]
        public CounterType counterType;

        [Tooltip("Monedas van sumando en el contador de monedas")]
        public AudioClip sndReceived;

        [Range(0f, 0.5f)]
        [Tooltip("Velocidad del contador")]
        public float deltaTime = 0.1f;

        /// <summary>
        /// This is the target amount, not the number currently on screen. iSetValue sets it
        /// immediately while the text catches up.
        /// </summary>
        public int value = 1234;

        [Header("Debug")]
        public GameObject DebugObject;
        #endregion Inspector fields

        #region Local fields

        Transform ico;

        Vector3 p;

        RectTransform rc;

        /// <summary>
        /// Maps each spawn UID to its amount. Nothing removes entries here, so a UID adds to the
        /// counter at most once for the component's lifetime.
        /// </summary>
        Dictionary<int, int> receivedUID = new Dictionary<int, int>();

        Text tx;
        #endregion Local fields

        #region Unity lifecycle
        public void SyncData()
        {
            // Without a save game, value and text keep their current contents.
            if (App.getSaveGame() == null) return;

            switch (counterType)
            {
                case CounterType.Gold:
                    value = App.getSaveGame().getGold();
                    break;

                case CounterType.Gem:
                    value = App.getSaveGame().getGems();
                    break;

                case CounterType.Honor:
                    value = App.getSaveGame().getHonor();
                    break;

                case CounterType.Tower:
                    value = App.getSaveGame().getTowerCoins();
                    break;

                case CounterType.Key:
                    value = App.getSaveGame().getQuickKeys();
                    break;

                case CounterType.Energy:
                    value = App.getSaveGame().getEnergy();
                    break;
            }

            if (tx)
                tx.text = Math.Ceiling((double)value).ToString("N0", App.getCultureInfo());
        }

        void Start()
        {
            // Only this component is removed; the game object stays.
            if (App.HasRunnerError())
            {
                Destroy(this);
                return;
            }

            if (fxTemplate != null)
                fxTemplate.gameObject.SetActive(false);

            rc = GetComponent<RectTransform>();
            tx = GetComponentInChildren<Text>();

            ico = transform.Find("icon");
            p = Vector3.zero;

            // Calling LateUpdate directly makes worldPosition valid before the first frame.
            LateUpdate();
            SyncData();
        }

        void LateUpdate()
        {
            Camera c = Camera.main;
            if (c == null) return;

            // Adds the anchor's pixel offset to the anchored position. For example, anchorMin
            // (1,1) on a 1920x1080 camera with anchored (-100,-50) gives screen (1820,1030).
            // zPosition is added to z, which ScreenToWorldPoint reads as the distance from the
            // camera.
            p.Set(rc.anchoredPosition3D.x + c.pixelWidth * rc.anchorMin.x, rc.anchoredPosition3D.y + c.pixelHeight * rc.anchorMin.y, rc.anchoredPosition3D.z + zPosition);
            worldPosition = c.ScreenToWorldPoint(p);

            if (DebugObject != null)
                DebugObject.transform.position = worldPosition;
        }
        #endregion Unity lifecycle

        #region Local methods

        public void onCoinReceived(int _spawnUID, int _value, bool showParticles = true)
        {
            // A zero amount does nothing at all, not even a resync.
            if (_value == 0)
                return;

            // Without particles there is no sound, no UID check and no animation; the counter
            // jumps to the save-game value.
            if (!showParticles)
            {
                SyncData();
                return;
            }

            // The sound plays before the duplicate check, so a repeated UID still plays it.
            App.PlaySound(sndReceived);

            if (receivedUID.ContainsKey(_spawnUID)) return;
            receivedUID.Add(_spawnUID, _value);

            if (showParticles && fxTemplate != null)
            {
                Core.GFX.GFXNode go = Instantiate(fxTemplate);
                go.transform.SetParent(transform, false);
                go.gameObject.SetActive(true);
            }

            // If the counter is inactive, the UID is recorded but value does not change until the
            // next SyncData.
            if (isActiveAndEnabled)
                StartCoroutine(iSetValue(value + _value));
        }

        public void onCoinConsumed(int _value)
        {
            // Consumption has no UID tracking or sound, and subtracts from the current target.
            StartCoroutine(iSetValue(value - _value));
        }

        IEnumerator iSetValue(int newValue)
        {
            float cValue = value;
            float fValue = newValue;

            // Updating value now means a second call starts from the new target. For example, two
            // +10 calls from 100 aim for 110, then 120.
            value = newValue;

            float t = 0;
            while (t < 1f)
            {
                // t advances by deltaTime per frame, not per second, so the default 0.1 finishes
                // in ten frames.
                t += deltaTime;
                if (t > 1f) t = 1f;
                // The continue skips the yield, so without a text component the loop ends in a
                // single frame.
                if (tx == null) continue;
                tx.text = Math.Ceiling(Mathf.LerpUnclamped(cValue, fValue, t)).ToString("N0", App.getCultureInfo());

                // The text shrinks from 1.4 to 1 as the count finishes.
                float sc = Mathf.LerpUnclamped(1.4f, 1f, t);
                var scaleVector = new Vector3(sc, sc, sc);
                tx.transform.localScale = scaleVector;

                if (ico)
                {
                    // The icon pulse is twice as strong as the text's: from 1.8 down to 1, with a
                    // random jitter of 0.05 either way.
                    float icoScale = (sc - 1) * 2f + 1f + UnityEngine.Random.Range(-0.05f, 0.05f);
                    ico.transform.localScale = new Vector3(icoScale, icoScale, icoScale);
                }

                yield return null;
            }

            if (tx)
                tx.transform.localScale = Vector3.one;

            if (ico)
                ico.transform.localScale = Vector3.one;

            yield return null;
        }
        #endregion Local methods
    }
}
