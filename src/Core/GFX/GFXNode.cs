/*
 * When renderOverUI is set, Start moves every child particle renderer to the "UI Particles"
 * sorting layer with sortingOrderOverride as its order.
 */
using UnityEngine;

namespace Core.GFX
{
    public class GFXNode : MonoBehaviour
    {

        public bool renderOverUI = true;
        public int sortingOrderOverride = 2;
        
        private void Start()
        {
            if (renderOverUI)
            {
                ParticleSystemRenderer[] childrens = GetComponentsInChildren<ParticleSystemRenderer>();
                foreach (ParticleSystemRenderer it in childrens)
                {
                    it.sortingOrder = sortingOrderOverride;
                    it.sortingLayerName = "UI Particles";
                }
            }
        }
    }
}
