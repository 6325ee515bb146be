/*
 * Spins a hero model with horizontal mouse drags and reacts to a plain click, which plays the
 * receive sound and the "damaged1" trigger while the model is idling. Nothing happens while
 * disabled; drag and release are also ignored during a modal or tutorial.
 */
using System;
using UnityEngine;
using Core;

public class CharacterMenuShowcase : MonoBehaviour 
{
	public GameObject model;
	[HideInInspector]
	public bool disabled;

	private Vector3 lastPos;
	private bool dragging = false;
	public float draggingThreshold = 5;
	
	public void OnMouseDown()
	{
		if(!disabled)
		{
			lastPos = Input.mousePosition;
		}
	}
	public void OnMouseDrag()
    {
        if (App.isActiveModal() || App.getTutorialManager().isActive())
        {
            return;
        }

        if (!disabled)
		{
			var animator = model.GetComponent<Animator>();
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Creation"))
			{
				Vector3 newPos = Input.mousePosition;
				// The gap is measured from the last applied position: with threshold 5, moving
				// from x 100 to 107 gives 7, rotating (100-107)*0.5 = -3.5 degrees, and every
				// later move rotates.
				if(dragging || Math.Abs(Math.Round(newPos.x) - Math.Round(lastPos.x)) > draggingThreshold)
				{
					float deltaX = (lastPos-newPos).x;

					model.transform.Rotate(0, deltaX * 0.5f, 0, Space.World);

					lastPos = newPos;
					dragging = true;
				}
			}
        }
	}
	public void OnMouseUp()
	{
        if (App.isActiveModal() || App.getTutorialManager().isActive())
        {
            return;
        }

		if(!disabled)
		{
			if(!dragging)
			{
				if(model)
				{
					var animator = model.GetComponent<Animator>();
					if(animator)
					{
						if(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
						{
							ActorScript s = model.GetComponent<ActorScript>();
							if(s)
							{
								App.PlaySound(s.soundReceive, 0f, false);
							}

							model.GetComponent<Animator>().SetTrigger("damaged1");
						}

					}
				}
			}

			dragging = false;
		}
	}
    
}
