/*
 * Each frame pins the element's local x to -6, then shifts it horizontally so its width, scaled by
 * the canvas scale factor, stays within the screen's left and right edges. Nothing happens while
 * no parent Canvas was found at Start.
 */
using UnityEngine;

public class UI_Fitter : MonoBehaviour
{  
    RectTransform rc;
    Vector3 p;
    Vector3 lp;
    Canvas canvas;
    void Start()
    {
        rc = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
    }
    void Update()
    {
        if(canvas == null)
        {
            return;
        }
        lp = rc.localPosition;
        lp.x = -6;
        rc.localPosition = lp;
        var halfWidth =  rc.rect.width * 0.5f * canvas.scaleFactor / rc.localScale.x;
        p = rc.position;
        if (p.x - halfWidth < 0)
        {
            p.x = halfWidth;
            rc.position = p;
        }
        else if (p.x + halfWidth > Screen.width)
        {
            p.x = Screen.width - halfWidth;
            rc.position = p;
        }
    }
}
