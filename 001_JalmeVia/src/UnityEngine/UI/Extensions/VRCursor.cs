using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	/// <summary>
	/// Moves this object to the scaled mouse position each frame and submits to the collider it is
	/// touching when the left button is pressed.
	/// </summary>
	[AddComponentMenu("UI/Extensions/VR Cursor")]
	public class VRCursor : MonoBehaviour 
	{
		//Controls the x speed
		public float xSens;
		//Controls the y speed
		public float ySens;
		
		//Execute everytime we update a frame
		void Update () 
		{
			//Position our cursor on the canvas
			Vector3 newPosition = new Vector3();
			// For example, mouse x 200 with xSens 0.01 gives x 2.
			newPosition.x = Input.mousePosition.x * xSens;
			newPosition.y = Input.mousePosition.y * ySens - 1;
			//new pos z at same level meaning on the game canvas;
			newPosition.z = transform.position.z;
			
			//Update the position of our cursor based on the x and y mouse position
			transform.position = newPosition;

			// Shared through a static field so the input module reads the position already set
			// this frame.
			VRInputModule.cursorPosition = transform.position;
			
			//Check for pointer submit
			if (Input.GetMouseButtonDown(0) && currentCollider)
			{
				VRInputModule.PointerSubmit(currentCollider.gameObject);
			}
		}
		//private reference to my colliders object
		private Collider currentCollider;
		
		/// <summary>
		/// Unity only raises trigger events if one of the two objects has a Rigidbody.
		/// </summary>
		void  OnTriggerEnter ( Collider other  ) 
		{
			// set the new pointer and have the VRInput module do the behaviour
			VRInputModule.PointerEnter(other.gameObject);
			currentCollider = other;
		}
		
		void OnTriggerExit( Collider other )
		{
			// clear the pointer through the VR input module
			VRInputModule.PointerExit(other.gameObject);
			
			// set our current collider to null for cleanliness
			currentCollider = null;
		}
	}
}
