/*
 * Turns on the two particle objects at index and index plus one in pistonParticles when they
 * exist; a null list makes the call do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class AtlantisManager : MonoBehaviour {
    public List<GameObject> pistonParticles;
    public void ActivateParticles(int index)
    {
        if (this.pistonParticles == null){
            return;
        }
        if (this.pistonParticles[index]){
            this.pistonParticles[index].SetActive(true);
        }
        if (this.pistonParticles[index+1]){
            this.pistonParticles[(index + 1)].SetActive(true);
        }
    }
}
