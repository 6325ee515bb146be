/*
 * Bobs a UI arrow along one axis around a base position p, using a sine of an accumulated counter.
 * On the first FixedUpdate it may reparent itself to newParent and then captures its base.
 * reParent moves it onto a new target and resets the base. TopFocusCanvas gives it its own canvas
 * sorted above other content.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class SelectionArrow : MonoBehaviour
{
    #region Inspector fields
    public enum AxisMovement
    {
        Vertical,
        Horizontal
    }

    public AxisMovement movement;
    public float timeScale = 0.2f;
    public float xScale = 5f;
    public float yScale = 5f;

    public Transform newParent;
    #endregion Inspector fields

    #region Local fields
    public Vector3 p;

    bool isInitialized;

    float t;
    #endregion Local fields

    #region Unity lifecycle
    private void FixedUpdate()
    {
        // At the default fixed step of 0.02 this adds 1 per step. Dividing by timeScale above 0.5
        // offsets Unity running FixedUpdate more often per real second at higher time scales. For
        // example, at timeScale 2 each of twice as many steps adds 0.5.
        float stepTime = Time.fixedDeltaTime * 50f;
        if (Time.timeScale > 0.5f)
            stepTime /= Time.timeScale;
        t += stepTime;

        if (!isInitialized)
        {
            isInitialized = true;
            if (newParent != null)
                transform.SetParent(newParent, false);

            // The base is taken after any reparent, so it is in the new parent's local space.
            p = transform.localPosition.NewVector3();
        }

        if (movement == AxisMovement.Vertical)
        {
            // With the defaults, t grows about 50 per second, so the phase advances 10 rad/s. That
            // gives a period of about 0.63 s and an amplitude of 5 units.
            float yMovement = p.y + Mathf.Sin(t * timeScale) * yScale;
            transform.localPosition = new Vector3(p.x, yMovement, p.z);
        }
        else
        {
            // Horizontal amplitude is 1.5 times xScale, so the default gives 7.5 units.
            float xMovement = p.x + Mathf.Sin(t * timeScale) * xScale * 1.5f;
            transform.localPosition = new Vector3(xMovement, p.y, p.z);
        }
    }
    #endregion Unity lifecycle

    #region Local methods

    public void reParent(GameObject newParent, AxisMovement movement = AxisMovement.Vertical, float fixedX = 0f, float fixedY = 0f)
    {
        // A fixed position applies only if either coordinate is non-zero. Passing (0,0) keeps the
        // current position.
        if (fixedX != 0 || fixedY != 0)
        {
            transform.localPosition = new Vector3(fixedX, fixedY, 0f);
        }

        if (movement == AxisMovement.Horizontal)
        {
            // Without a fixed x, the arrow is placed half the width of newParent's parent to the
            // left and rotated 90 degrees. Only this branch stores the axis; passing Vertical
            // leaves the field unchanged.
            transform.localPosition = new Vector3(fixedX != 0 ? fixedX : -(newParent.transform.parent.GetComponent<RectTransform>().rect.width / 2), fixedY, 0);
            transform.Rotate(0f, 0f, 90f);
            this.movement = movement;
        }
        // Passing false keeps the local position values, so the base below is read in the new
        // parent's space.
        transform.SetParent(newParent.transform, false);
        p = transform.localPosition.NewVector3();
    }

    public void TopFocusCanvas()
    {
        var canvas = gameObject.GetComponent<Canvas>();
        if (canvas == null)
            canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingLayerName = "Modal";
        // The override canvas sorts on the Modal layer at order 5000, and the GraphicRaycaster
        // lets that canvas receive pointer input.
        canvas.sortingOrder = 5000;
        if (gameObject.GetComponent<GraphicRaycaster>() == null)
            gameObject.AddComponent<GraphicRaycaster>();
    }
    #endregion Local methods
}
