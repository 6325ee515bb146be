/*
 * Turns holding a button into a timed action: past a short delay a fill image grows, and once it
 * is full the named event goes to the active Runner. OnPointerDown either resets the shared fill
 * or, when progressPanel is set, spawns a copy of progressGroup under it. Update advances the
 * timer and the fill. PointerUp and OnPointerExit reset the state and hide or destroy the fill.
 * Setting disabled stops all of this.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonProgress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    bool isPressed = false;

    float timePress = 0.0f;
    /// <summary>
    /// Seconds of hold, counted after the SHOW_PRESS delay, needed to fill the bar and fire the
    /// event.
    /// </summary>
    private const float LONG_PRESS = 0.5f;
    private const float SHOW_PRESS = 0.025f;

    private ButtonEx parentButton;

    private GameObject progressInstance;
    private Image progressInstanceImage;

    [SerializeField] public string eventKey;
    [SerializeField] public Image progressGroup;
    [SerializeField] public Image progress;

    [SerializeField] public Transform progressPanel;
    [SerializeField] public Transform contentPanel;

    [HideInInspector] public bool disabled = false;

    void Start()
    {
        if (!progress || !progressGroup)
        {
            Destroy(this);
            return;
        }

        progressGroup.gameObject.SetActive(false);
        parentButton = GetComponent<ButtonEx>();
    }

    public void PointerClick()
    {
    }

    void Update()
    {
        if (!disabled)
        {
            if (!progressGroup || !progress)
            {
                return;
            }

            if (isPressed)
            {
                // Unscaled time keeps the hold working while the game's time scale is changed or
                // set to zero.
                timePress += Time.unscaledDeltaTime;

                if (timePress > SHOW_PRESS)
                {
                    // Fill is measured from the end of the show delay: a hold of 0.275 s gives x =
                    // 0.25 and a half-full bar.
                    float x = timePress - SHOW_PRESS;

                    if (progressPanel != null)
                    {
                        progressInstance.SetActive(true);
                        progressInstanceImage.fillAmount = (float)(x / LONG_PRESS);
                    }
                    else
                    {
                        progressGroup.gameObject.SetActive(true);
                        progress.fillAmount = (float)(x / LONG_PRESS);
                    }

                    // Fires once x passes LONG_PRESS, about 0.525 s after pressing. PointerUp
                    // resets the timer first, so the event is sent only once per hold.
                    if (x > LONG_PRESS)
                    {
                        this.PointerUp();
                        Core.Runner runner = Core.Runner.getActiveRunner();
                        if (!runner)
                        {
                            Debug.LogWarningFormat("<b>Progress Click: {0}</b>\nNo runner found.", eventKey);
                        }
                        else
                        {
                            // An empty eventKey completes the hold without sending anything.
                            if (eventKey.Length > 0)
                                runner.OnAction(eventKey, gameObject);
                        }
                    }
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!disabled)
        {
            isPressed = true;
            timePress = 0;

            if (progressPanel != null)
            {
                progressInstance = Instantiate(progressGroup.gameObject);
                // Index 1 skips progressGroup's own Image, which GetComponentsInChildren lists
                // first, and picks the next Image in the copy.
                progressInstanceImage = progressInstance.GetComponentsInChildren<Image>()[1];
                progressInstance.transform.SetParent(progressPanel, false);
                // The copy is moved to the button's x plus the content panel's anchored x, so it
                // lines up with the button inside progressPanel.
                progressInstance.transform.localPosition = new Vector3(parentButton.transform.localPosition.x + contentPanel.GetComponent<RectTransform>().anchoredPosition.x, 0);

                RectTransform anchor = progressInstance.GetComponent<RectTransform>();
                anchor.anchoredPosition = new Vector2(anchor.anchoredPosition.x, 0);
                progressInstanceImage.fillAmount = 0;
            }
            else
            {
                progress.fillAmount = 0;
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this.PointerUp();
    }

    public void PointerUp()
    {
        if (!disabled)
        {
            isPressed = false;
            timePress = 0;

            if (progressPanel != null)
            {
                Destroy(progressInstance);
            }
            else
            {
                progressGroup.gameObject.SetActive(false);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!disabled)
        {
            isPressed = false;
            timePress = 0;

            if (progressPanel != null)
            {
                Destroy(progressInstance);
            }
            else
            {
                progressGroup.gameObject.SetActive(false);
            }
        }
    }
}
