/*
 * Eases the object's uniform scale up to 1.15 while its 2D trigger overlaps a collider tagged
 * InterestArea, and back to 1 when the overlap ends; enabling the object snaps the scale straight
 * back to 1.
 */
using UnityEngine;

public class ColorBugsStepOverTrigger : MonoBehaviour {
	private const string HitTag = "InterestArea";
	private const float HitScale = 1.15f;
	private const float ScaleEase = 6.5f;
	
	private float _targetScale = 1f;
	private float _currentScale = 1f;

	private void OnEnable() {
		_targetScale = _currentScale = 1f;
		SetScale(_currentScale);	
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		if (collision.CompareTag(HitTag)) {
			_targetScale = HitScale;
		}
	}

	private void OnTriggerExit2D(Collider2D collision) {
		if (collision.CompareTag(HitTag)) {
			_targetScale = 1f;
		}
	}

	private void LateUpdate() {
		// Mathf.Approximately ends the easing once the scale is within float tolerance of the
		// target. Each frame closes about deltaTime*6.5 of the remaining gap, about 0.11 of it at
		// 60 fps.
		if (!Mathf.Approximately(transform.localScale.x, _targetScale)) {
			_currentScale = Mathf.Lerp(_currentScale, _targetScale, Time.deltaTime * ScaleEase);
			SetScale(_currentScale);
		}
	}

	private void SetScale(float scale) {
		transform.localScale = Vector3.one * scale;
	}
}
