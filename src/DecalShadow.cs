/*
 * Keeps a sprite shadow on the ground under its parent. Each frame a ray is cast downward from one
 * unit above the parent, at ySource's height when one is set. The sprite moves to the hit point
 * raised by deltaOffset and shrinks and fades as the squared distance grows, and it is hidden when
 * nothing is hit. doDissapear stops this per-frame work and fades the material colour to clear.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sprite shadow decal.
/// </summary>
public class DecalShadow : MonoBehaviour
{
	[Header("Dynamic Shadow")]
	[Range(0.01f, 0.1f)]
	public float deltaOffset = 0.1f;
	
	[Range(0.2f, 10f)]
	public float size = 1.5f;

	[Range(0f, 1f)]
	public float alpha = 0.4f;

	[Range(0.01f, 100f)]
	public float distanceScale = 19.5f;

	[Range(0.01f, 5f)]
	public float fadeInTimeStep = 1f;

	[Range(10f, 250f)]
	public float maxDistance = 10f;
	
	public bool isStatic;

	public bool debugLog;

	public Transform ySource;

	public bool lockRotation;
	
	private RaycastHit hit = new RaycastHit();
	private Transform parent;
	private int layerMask;
	private SpriteRenderer sprite;
	private Vector3 positionVector;
	private Vector3 defaultScaleVector;
	private Vector3 scaleVector;
	private Color shadowColor;
	private bool isDissapearing;
	private float d2;
	private float fadeInScale;

	// Use this for initialization
	void Start ()
	{
		fadeInScale = 0f;
		isDissapearing = false;
		this.hit = new RaycastHit();
		this.parent = this.transform.parent;
		this.layerMask = 16384;
		this.sprite = GetComponent<SpriteRenderer>();
		this.scaleVector = new Vector3(this.size, this.size, this.size);
		this.positionVector = new Vector3();
		this.shadowColor = new Color(1, 1, 1, 1);
		defaultScaleVector = this.transform.localScale;
		// Running Update once here places and sizes the shadow before its first rendered frame.
		Update();
	}

	public static DecalShadow CreateGameObjectShadow(GameObject go)
	{
		GameObject ds = Instantiate(VResources.Load<GameObject>("Objects/decalShadow/decalShadow"));
		ds.name = "DecalShadow - Generic";
		ds.transform.SetParent(go.transform, false);
		return ds.GetComponent<DecalShadow>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While fading out, Update must stay idle or it would overwrite the colour that
		// iDoDissapear is animating.
		if (this.isDissapearing || this.parent == null)
		{
			return;
		}

		if (Core.App.visualQuality == Core.VisualQuality.ShadowFX)
		{
			this.sprite.enabled = false;
			return;
		}

		if (lockRotation)
		{
			var currentEuler = transform.eulerAngles;
			transform.eulerAngles = new Vector3(currentEuler.x, 0, currentEuler.z);
		}

		// Static shadow
		if (isStatic) {
			
			sprite.enabled = true;
			SyncColor(sprite.color);
			sprite.material.renderQueue = 2000;
			return;
		}

		// Reset to -1 each frame so that a missed ray falls through to the hide branch below.
		d2 = -1;
		Vector3 parentVector = this.parent.position;
		if (ySource)
		{
			var ySourceVector = ySource.position;
			parentVector.y = ySourceVector.y;
		}

		if (Physics.Raycast(parentVector - Vector3.down, Vector3.down, out this.hit, this.maxDistance, this.layerMask))
		{
			Vector3 point = this.hit.point;
			this.positionVector.Set(point.x, point.y + deltaOffset, point.z);
			this.transform.position = this.positionVector;
			
			float magnitude = (this.positionVector - parentVector).sqrMagnitude;
			// Example with distanceScale 19.5: a squared distance of 40 gives 40 × 19.5 × 0.0005 =
			// 0.39, so d2 is 0.61. Past about 102.5 the value drops below 0.001 and the shadow is
			// hidden.
			this.d2 = Mathf.Clamp01(1f - magnitude * this.distanceScale * 0.0005f);

			if (debugLog)
			{
				Debug.LogFormat("Shadow Size: {0} Distance Len:{1} (r:{2})", d2, magnitude, magnitude * this.distanceScale * 0.0005f);
			}
		}

		// Skip if is too far away, I mean really far away
		if (d2 < 0.001f)
		{
			this.sprite.enabled = false;
			return;
		}

		this.sprite.enabled = true;
		float newScale = this.size * this.d2;
		this.scaleVector.Set(newScale * (this.defaultScaleVector.x), newScale * (this.defaultScaleVector.y), newScale * (this.defaultScaleVector.z));
		// fadeInScale climbs to 1 at fadeInTimeStep per second. With size 1.5 and d2 0.61, the
		// scale is 0.915 times the starting local scale.
		fadeInScale += Time.deltaTime * fadeInTimeStep;
		if (fadeInScale > 1)
		{
			fadeInScale = 1;
		}
		this.shadowColor.a = this.alpha * this.d2 * Mathf.Lerp(0, 1, fadeInScale);
		this.transform.localScale = this.scaleVector;
		SyncColor(this.shadowColor);
	}

	public void SyncColor(Color newColor) {
		
		this.sprite.color = newColor;
		this.sprite.material.SetColor("_ShadowColor", newColor);
	}

	public void doDissapear()
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
		
		if (this.isDissapearing)
		{
			return;
		}
		
		this.isDissapearing = true;
		StartCoroutine(iDoDissapear());
	}

	private IEnumerator iDoDissapear()
	{
		float t = 0;
		shadowColor = this.sprite.material.GetColor("_ShadowColor");

		// t rises by half the frame time, so the fade to clear takes about 2.2 seconds. Afterwards
		// only this component is destroyed, not its GameObject.
		while (t <= 1.1f)
		{
			Color newc = Color.Lerp(shadowColor, Color.clear, t);
			this.sprite.material.SetColor("_ShadowColor", newc);
			t += Time.deltaTime * 0.5f;
			yield return null;
		}
		
		Destroy(this, 0.15f);
	}
}
