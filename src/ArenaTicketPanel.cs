/*
 * Displays the player's arena tickets, their maximum and a countdown to the next ticket, all read
 * from the save game. SyncData copies the saved counts into value and maxValue and onto the
 * labels. iUpdateCounter runs while the component is active: it polls the timer, asks the server
 * for a player sync when the timer runs out, and calls SyncData once the refresh arrives.
 * onReceived animates the label toward a new total through iSetValue and can spawn a copy of the
 * particle template.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Core;
using Core.GFX;

public class ArenaTicketPanel : MonoBehaviour
{
    [Header("Properties")]
    public int value;
    public int maxValue;

    [Range(0f, 0.5f)]
    [Tooltip("Velocidad del contador")]
    public float deltaTime = 0.1f;

    public Text timerText;
    public Text currentTicketsText;
    public Text maxTicketsText;

    // Particle Node.
    public Transform tInfoPanel;
    public Transform icon;
    public GFXNode fxTemplate;

    public void SyncData()
    {
        if(App.getSaveGame() == null)
        {
            return;
        }
        value = App.getSaveGame().getArenaTickets();
        maxValue = App.getSaveGame().getMaxArenaTickets();
        currentTicketsText.text = value.ToString("N0", App.getCultureInfo());
        maxTicketsText.text = maxValue.ToString("N0", App.getCultureInfo());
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
        // OnEnable runs before Start and has already started the loop, so it is stopped here first
        // to keep a single instance running.
        StopAllCoroutines();
        StartCoroutine(this.iUpdateCounter());
    }

    public void onReceived(int amount, bool showParticles = true)
    {
        if(amount == 0)
        {
            return;
        }
        if (showParticles && fxTemplate != null)
        {
            GFXNode copy = Instantiate(fxTemplate);
            copy.transform.SetParent(tInfoPanel, false);
            copy.gameObject.SetActive(true);
        }
        // The target is built from value, which iSetValue sets at once. Two quick calls of +1
        // starting from 5 therefore aim at 6 and then 7.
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
            if(// Check if we have enough tickets:
                App.getSaveGame() != null && App.getSaveGame().getArenaTickets() >= App.getSaveGame().getMaxArenaTickets())
            {
                // Update UI Timer:
                timerText.text = string.Empty;
                if (isPendingRequest)
                {
                    isPendingRequest = false;
                    this.SyncData();
                }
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
                long timeLeft = App.getTime().SecondsTo(App.getSaveGame().getTimer("nextArenaTicket"), ref timeLeftStr, true);

                // Request pending to server
                if(timeLeft < 1)
                {
                    // The pending flag is set only when queryEvent accepts the request. A refused
                    // request is retried on the next tick, while an accepted one is not repeated.
                    if (!isPendingRequest && App.getNetworkManager().queryEvent("syncPlayer", null))
                    {
                        isPendingRequest = true;
                    }
                    timeLeftStr = "00:00:00";
                }

                // Check if clock is wrong.
                if(timeLeft == -10 || timeLeft == -20 || timeLeft == -60)
                {
                    // These exact values send another sync even while a request is pending; other
                    // negative values do not.
                    App.getNetworkManager().queryEvent("syncPlayer", null);
                }

                // Sync on new state;
                if(timeLeft > 1)
                {
                    // A timer more than one second away means fresh data has arrived, so the
                    // labels are reloaded once. A value of exactly 1 changes nothing.
                    if (isPendingRequest)
                    {
                        isPendingRequest = false;
                        this.SyncData();
                    }

                }

                // Update UI Timer:
                timerText.text = timeLeftStr;

                // Wait 1 second to next update:
                yield return new WaitForSeconds(1f);

            }
        }
    }

    private IEnumerator iSetValue(int newValue)
    {
        float cValue = value;
        float fValue = newValue;
        // value holds the target at once, while the label catches up over the following frames.
        value = newValue;

        float t = 0.0f;
        while (t < 1.0f)
        {
            // Each frame adds deltaTime, so at 0.1 the animation takes ten frames. Going from 3 to
            // 5, the first frame gives 3.2, which Ceil shows as 4.
            t += deltaTime;
            if (t > 1.0f) t = 1.0f;

            if (currentTicketsText == null)
            {
                continue;
            }
            // Update the number:
            currentTicketsText.text = Mathf.Ceil(Mathf.LerpUnclamped(cValue, fValue, t)).ToString("N0", App.getCultureInfo());

            // Do the scale-pulse over the icon
            float sc = Mathf.LerpUnclamped(1.4f, 1.0f, t);
            // The text shrinks from 1.4 to 1.0; at t = 0.5 it is 1.2.
            Vector3 scaleVector = new Vector3(sc, sc, sc);
            currentTicketsText.transform.localScale = scaleVector;
            if (icon)
            {
                // The icon pulse is twice the text's plus a ±0.05 jitter: at sc = 1.2 it is about
                // 1.4, and it ends near 1.0.
                float tc = (sc - 1) * 2 + 1 + UnityEngine.Random.Range(-0.05f, 0.05f);
                icon.transform.localScale = new Vector3(tc, tc, tc);
            }

            yield return null;
        }

        // Set the final value: 
        if (currentTicketsText)
            currentTicketsText.transform.localScale = Vector3.one;

        if (icon)
            icon.transform.localScale = Vector3.one;

        yield return null;
    }
}
