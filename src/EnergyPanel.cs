/*
 * Displays the player's energy, its maximum and a countdown to the next energy point, all read
 * from the save game. A polling coroutine, restarted by Start and OnEnable, updates the timer each
 * second. It asks the server for a player sync when the timer runs out and reloads the labels
 * through SyncData once a new timer appears. onReceived animates the energy label toward its new
 * total with a scale pulse.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Core;
using Core.GFX;

public class EnergyPanel : MonoBehaviour
{
    [Header("Properties")]
    public int value;
    public int maxValue;

    [Range(0f, 0.5f)]
    [Tooltip("Velocidad del contador")]
    public float deltaTime = 0.1f;

    public Text timerText;
    public Text currentEnergyText;
    public Text maxEnergyText;

    // Particle Node.
    public Transform tInfoPanel;
    public Transform icon;
    public GFXNode fxTemplate;

    public void SyncData()
    {
        value = App.getSaveGame().getEnergy();
        maxValue = App.getSaveGame().getMaxEnergy();
        currentEnergyText.text = value.ToString("N0", App.getCultureInfo());
        maxEnergyText.text = maxValue.ToString("N0", App.getCultureInfo());
    }

    // Use this for updating especific game conditions.
    void Start()
    {
        if(App.HasRunnerError())
        {
            // Ignora la actualizacion de este componente, tenemos un error.
            return;
        }

        // Default State:
        if (fxTemplate != null)
        {
            fxTemplate.gameObject.SetActive(false);
        }
        this.SyncData();
        // Stops the loop that OnEnable already started, leaving one instance.
        StopAllCoroutines();
        StartCoroutine(this.iUpdateCounter());
    }

    public void onReceived(int amount, bool showParticles = true)
    {
        if (amount == 0)
        {
            return;
        }
        if (showParticles && fxTemplate != null)
        {
            GFXNode copy = Instantiate(fxTemplate);
            copy.transform.SetParent(tInfoPanel, false);
            copy.gameObject.SetActive(true);
        }
        // Builds on value, which already holds the last target, so overlapping calls add up.
        StartCoroutine(iSetValue(value + amount));
    }

    public void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(this.iUpdateCounter());
    }

    public IEnumerator iUpdateCounter()
    {
        string timeLeftStr = string.Empty;
        bool isPendingRequest = false;
        for (; ; ) // loop inifnito.
        {
            if(// Check if we have enough energy:
                App.getSaveGame() != null && App.getSaveGame().getEnergy() >= App.getSaveGame().getMaxEnergy())
            {
                // Update UI Timer:
                timerText.text = string.Empty;
                // Wait 5 seconds more for next update:
                yield return new WaitForSeconds(5f);
                // Return to point;
                continue;
            }
            else
            {
                // Check if the saveGame is ready:
                while(App.getSaveGame() == null)
                {
                    yield return new WaitForSeconds(1f);
                }

                // Calculate Time:
                long timeLeft = App.getTime().SecondsTo(App.getSaveGame().getTimer("nextEnergy"), ref timeLeftStr, true);

                // Request pending to server
                if(timeLeft < 1)
                {
                    // The flag is set only if queryEvent accepted the request, so a refused one is
                    // retried the next second.
                    if (!isPendingRequest && App.getNetworkManager().queryEvent("syncPlayer", null))
                    {
                        isPendingRequest = true;
                    }
                    // Only the last five characters of the timer string are shown below. If the
                    // string is 01:04:59, only 04:59 appears, so this zero text needs just that
                    // length.
                    timeLeftStr = "00:00";
                }

                // Check if clock is wrong.
                if (timeLeft == -10 || timeLeft == -20 || timeLeft == -60)
                {
                    // These exact values resend the sync regardless of the pending flag.
                    App.getNetworkManager().queryEvent("syncPlayer", null);
                }

                // Sync on new state;
                if (timeLeft > 1)
                {
                    // A timer more than one second away means the server answered, so the labels
                    // reload once and the flag clears.
                    if (isPendingRequest)
                    {
                        isPendingRequest = false;
                        this.SyncData();
                    }

                }

                // Update UI Timer:
                timerText.text = timeLeftStr.Substring(timeLeftStr.Length-5);

                // Wait 1 second to next update:
                yield return new WaitForSeconds(1f);

            }
        }
    }

    private IEnumerator iSetValue(int newValue)
    {
        float cValue = value;
        float fValue = newValue;
        // value takes the target immediately; the label follows over the next frames.
        value = newValue;

        float t = 0.0f;
        while (t < 1.0f)
        {
            // Each frame adds deltaTime, so at 0.1 the animation takes ten frames. Going from 3 to
            // 5, the first frame shows Ceil(3.2) = 4.
            t += deltaTime;
            if (t > 1.0f) t = 1.0f;

            if (currentEnergyText == null)
            {
                continue;
            }

            // Update the number:
            currentEnergyText.text = Mathf.Ceil(Mathf.LerpUnclamped(cValue, fValue, t)).ToString("N0", App.getCultureInfo());

            // Do the scale-pulse over the icon
            float sc = Mathf.LerpUnclamped(1.4f, 1.0f, t);
            Vector3 scaleVector = new Vector3(sc, sc, sc);
            currentEnergyText.transform.localScale = scaleVector;
            if (icon)
            {
                // The icon pulse doubles the text's: the text goes from 1.4 to 1.0, and the icon
                // from about 1.8 to 1.0 with a ±0.05 jitter.
                float tc = (sc - 1) * 2 + 1 + UnityEngine.Random.Range(-0.05f, 0.05f);
                icon.transform.localScale = new Vector3(tc, tc, tc);
            }

            yield return null;
        }

        // Set the final value: 
        if (currentEnergyText)
            currentEnergyText.transform.localScale = Vector3.one;

        if (icon)
            icon.transform.localScale = Vector3.one;

        yield return null;
    }
}
