/*
 * Holds an indexed list of effect nodes. All of them are hidden at start, and ShowFX or HideFX
 * toggles one by its list index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.GFX
{
    public class GFXAnimationManager : MonoBehaviour
    {
        [Tooltip("Los siguientes nodos son ocultados en ejecución, y se muestran mediante el comando 'ShowFX' en la línea de animación.\nEx. ShowFX(1)")]
        public List<GFXNode> gfxList;

        void Start()
        {

            foreach(GFXNode it in gfxList)
            {
                if(it && it.gameObject)
                {
                    it.gameObject.SetActive(false);
                }
            }
        }

        public void ShowFX(int id)
        {

            // An index outside the list is ignored, and so is a null entry, so a bad index does
            // nothing.
            if (id < 0 || id >= gfxList.Count)
                return;

            GFXNode fx = gfxList[id];
            if (fx != null)
            {
                fx.gameObject.SetActive(true);
            }
        }

        public void HideFX(int id)
        {
            if (id < 0 || id >= gfxList.Count)
                return;

            GFXNode fx = gfxList[id];
            if (fx != null)
            {
                fx.gameObject.SetActive(false);
            }

        }
        
    }
}
