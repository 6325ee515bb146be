/*
 * Holds the quantity text and icon of one reward entry for other code to fill in; on Start it only
 * warns when the icon is not assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI.Windows.victory
{
	[AddComponentMenu("[ PeltaVex ]/UI/Windows/victory/rewardTemplate")]
	public class RewardTemplate : MonoBehaviour
	{
		#region members

		public Text quantity;
        public Image icon;

        #endregion

        #region methods

        // Use this for initialization
        void Start ()
		{
			if (icon == null)
			{
				Debug.LogWarning("<b>RewardTemplate</b>\nNo se ha establecido 'icon'");
			}
		}
		#endregion
	}

}
