/*
 * Base for draggable wash items: listens for PetWashReset while enabled and keeps the drag offset
 * from piece position to hit point.
 */
using UnityEngine;
using GameTools;

public class WashItem : MonoBehaviour {
	protected Vector3 _offset;

	void OnEnable() {
		Signal.AddListener(SignalType.PetWashReset, OnReset, true);
	}

	void OnDisable() {
		Signal.RemoveListener(SignalType.PetWashReset, OnReset);
	}

	protected virtual void OnReset() {

	}

	public virtual void DragStart(Vector3 screenPos, Vector3 hitPos) {
		_offset = transform.position - hitPos;
	}

	public virtual void DragEnd(Vector3 screenPos) {

	}

	public virtual void DragUpdate(Vector3 screenPos) {

	}
}
