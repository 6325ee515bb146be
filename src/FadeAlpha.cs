/*
 * Fades a CanvasGroup's alpha from start.a to end.a over time seconds and restarts at every
 * enable; only the alpha bytes of the two colors are used.
 */
using UnityEngine;

public class FadeAlpha : MonoBehaviour
{
  public CanvasGroup canvasGroup;
  public Color32 start;
  public Color32 end;
  public float time = 1.0f;

  float delta;

  // Use this for initialization
  void Start()
  {
    Reset();
  }

  void OnEnable()
  {
    Reset();
  }

  public void Reset()
  {
    delta = 0;
    canvasGroup.alpha = start.a / 255f;
  }

  void Update()
  {
    if (delta > 1.0f) return;

    float alpha = time;
    canvasGroup.alpha = Mathf.LerpUnclamped(start.a, end.a, delta) / 255;
    delta += Time.deltaTime / alpha; // = 0 when Time.timeScale = 0
  }
}
