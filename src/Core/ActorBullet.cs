using UnityEngine;
using System.Collections.Generic;
using Core.Class.Heroes;



namespace Core
{
	// component for [ActorBullet] for model control
	internal class ActorBullet : MonoBehaviour 
	{
		// List of models that can be displayed with ShowModelID / hidden with HideModelID
		[Tooltip("Lista de modelos que pueden ser mostrados con ShowModelID / ocultados con HideModelID")]
		public Transform[] modelList;

		/// <summary>
		/// An index outside modelList only logs a warning; nothing is shown and no exception is
		/// thrown.
		/// </summary>
		public void ShowModelID( int idModel)
		{
			Transform t = Util.TryGetValue(modelList, idModel);
			if(t)
				t.gameObject.SetActive(true);
			else
				Debug.LogWarningFormat("<b>ShowModel en {0}</b>\nNo encontrado el nodo ID: {1}", name, idModel);
		}

		/// <summary>
		/// Same lookup as ShowModelID; a missing index logs a warning instead of hiding anything.
		/// </summary>
		public void HideModelID( int idModel)
		{
			Transform t = Util.TryGetValue(modelList, idModel);
			if(t)
				t.gameObject.SetActive(false);
			else
				Debug.LogWarningFormat("<b>HideModel en {0}</b>\nNo encontrado el nodo ID: {1}", name, idModel);
		}
	}
}
