/*
 * Drags a panel with the mouse: pointer down stores the start positions, Update follows the mouse
 * while the button is held, and pointer up stops, restoring the start position if shouldReturn is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Evbetro {
	public class DragPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

		private bool isMouseDown;
		private Vector3 startMousePosition;
		private Vector3 startPosition;
		public bool shouldReturn;

		// Use this for initialization
		void Start () {
			
		}

		public void OnPointerDown(PointerEventData dt) {
			isMouseDown = true;
			startPosition = transform.position;
			startMousePosition = Input.mousePosition;
		}

		public void OnPointerUp(PointerEventData dt) {
			isMouseDown = false;
			if(shouldReturn) {
				transform.position = startPosition;
			}
		}
		
		// Update is called once per frame
		void Update () {
			if(isMouseDown) {
				Vector3 currentPosition = Input.mousePosition - startMousePosition;
				// Start (100,50) with the mouse moved from (200,200) to (230,190) gives (130,40).
				Vector3 final = startPosition + currentPosition;
				transform.position = final;
			}
		}
	}
}
