/*
 * Selection marker that follows a target each LateUpdate, lifted by yOffset and then placed over
 * the ground through Core.Util. SetTarget shows and tints the mesh, or hides it when given null.
 */
using UnityEngine;

namespace UI {

	[AddComponentMenu("[ PeltaVex ]/Actor/ActorSelection", 1)]
	public class ActorSelection : MonoBehaviour {
		Transform mTarget;
		MeshRenderer mMesh;
		Material mMaterial;
		Vector3 mPosition;
		
		[Range( 0.0f, 1.0f )]
		public float yOffset = 0.25f;
		
		void Start() {
			mMesh = GetComponent<MeshRenderer>();
			// Reading .material gives this renderer its own material instance, so tinting affects
			// only this marker.
			mMaterial = mMesh.material;
			mPosition = new Vector3(0, 0, 0);
			transform.position = mPosition;
			SetTarget(null, Color.white);
		}

		public void LateUpdate() {
			// Runs in LateUpdate so the marker follows the target after the target has moved in
			// Update.
			SyncPosition();
		}

		public void SyncPosition() {
			if (mTarget) {
				Vector3 targetPosition = mTarget.position;
				
				mPosition.Set(targetPosition.x, targetPosition.y + yOffset, targetPosition.z);
				transform.position = mPosition;
				Core.Util.placeOverGround(transform,yOffset,1000);
			}
		}

		

		public void SetTarget(Transform t, Color newColor) {
			
			if (t) {
				mTarget = t;
				
				SyncPosition();
				
				if(mMesh) {
					mMesh.enabled = true;
					
				}
				
				if(mMaterial) {
					mMaterial.color = newColor;
				}
			} else {
				// A null target only hides the mesh.
				if(mMesh) {
					mMesh.enabled = false;
				}
			}
		}
	}
}
