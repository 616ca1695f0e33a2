/*
 * Plays a one-shot pop on its sprite and then removes its game object. Over half a second the
 * alpha falls from 0.75 to 0 while the scale grows from 0.5 to 1.5.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
	public class BugIndicator : MonoBehaviour {
		private SpriteRenderer _renderer;
		private float _progress;

		private const float _time = 0.5f;
		
		private void Awake () {
			_renderer = GetComponent<SpriteRenderer>();
			_renderer.color = new Color(1, 1, 1, 0.75f);
		}
		
		private void Update () {
			_progress += Time.deltaTime / _time;

			// Destroy only takes effect after this frame, so the color and scale below are still
			// written once more.
			if (_progress > 1)
				Destroy(gameObject);

			_renderer.color = new Color(1, 1, 1, (1 - _progress) * 0.75f);
			var scale = 0.5f + _progress * 1f;
			_renderer.transform.localScale = new Vector3(scale, scale, scale);
		}
	}
