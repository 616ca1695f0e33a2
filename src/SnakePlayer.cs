/*
 * Moves a Rigidbody2D snake at a damped speed along Angle, which the environment sets, while
 * collected power-ups follow as sections along a trail spline of the head's past positions.
 * Touching an uncollected power-up of the current color inserts it at the front of the sections. A
 * color change requested while moving is applied at the end of the following pickup glow. FlyAway
 * plays the end animation for the head and every section.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SnakePlayer : MonoBehaviour
{
	[SerializeField] private Transform _head;
	[SerializeField] private SpriteRenderer _back;
	[SerializeField] private SpriteRenderer _backTransition;

	[SerializeField] private Spine.Unity.SkeletonAnimation _animation;
	[SerializeField] private Spine.Unity.SkeletonAnimation _wingsAnimation;

	[SerializeField] private float _speed = 3.0f;
	[SerializeField] private float _sectionDistance = 0.75f;
	[SerializeField] private Sprite[] _colorSprites = new Sprite[0];
	[SerializeField] private string[] _animationNames = new string[0];

	[SerializeField] private Transform _wingsContainer;

	// glow cycles between low and high
	[SerializeField] private Color _lowColor = Color.white;
	[SerializeField] private Color _highColor = Color.white;

	// extra color to blend to on pickup on top of current glow
	[SerializeField] private Color _extraColor = Color.white;

	private int _colorId;
	private int _newColorId;
	private Color _color;

	private Rigidbody2D _rigidBody;
	private List<SnakePowerUp> _sections = new List<SnakePowerUp>();
	private TrailSpline _spline;

	public float Angle { get; set; }
	public bool Done { get; set; }
	public bool Started { get; set; }
	public float SpeedMultiplier { get; set; }

	DampenedFloat _currentSpeed;

	/// <summary>
	/// Gap from the head to the first section: with the default 0.75 spacing this is 0.375 + 0.75 =
	/// 1.125.
	/// </summary>
	protected float FirstSectionSpace {
		get {
			return _sectionDistance / 2.0f + 0.75f;
		}
	}

	private float _initialDistance;
	private Vector3 _lastPosition;

	public int SectionCount {
		get {
			return _sections.Count;
		}
	}

	public List<SnakePowerUp> PowerUps {
		get {
			return _sections;
		}
	}

	private void Awake()
	{
		_rigidBody = GetComponent<Rigidbody2D>();
		// The spline is built with 0 and 90% of the distance covered in one fixed step at base
		// speed.
		_spline = new TrailSpline(0.0f, Time.fixedDeltaTime * _speed * 0.9f);
		// Starts at _speed; ComeToStop sets its target to 0.
		_currentSpeed = new DampenedFloat(_speed, 0.5f, 0.0f);
		_initialDistance = FirstSectionSpace;
		// Frozen until FixedUpdate sees the snake started.
		_animation.timeScale = 0.0f;

		_wingsContainer.gameObject.SetActive(false);

		_back.color = _lowColor;
		_backTransition.gameObject.SetActive(false);
	}

	public void ComeToStop()
	{
		_currentSpeed.TargetValue = 0.0f;
	}

	private void FixedUpdate()
	{
		// Before start or once Done, the body is held still and its animation paused.
		if (Done || !Started) {
			_animation.timeScale = 0.0f;
			_rigidBody.velocity = new Vector2(0.0f, 0.0f);
			return;
		}

		// After a pickup resets the gap to 0, it grows by half the distance moved each step, up to
		// FirstSectionSpace: moving 0.05 per step regains 1.125 in 45 steps.
		_initialDistance += Vector3.Distance(transform.position, _lastPosition) * 0.5f;
		_initialDistance = Mathf.Min(FirstSectionSpace, _initialDistance);

		// Records the head position before sections are placed from the trail.
		_spline.HandleCurrentPosition(transform.position);
		UpdateSections();

		_lastPosition = transform.position;
		_animation.timeScale = 1.0f;

		float speed = _currentSpeed.Update();
		Vector2 velocity = new Vector2(Mathf.Cos(Angle * Mathf.Deg2Rad), Mathf.Sin(Angle * Mathf.Deg2Rad));
		_rigidBody.velocity = velocity * speed;
		_head.localEulerAngles = new Vector3(0.0f, 0.0f, Angle);

		// The timer wraps at 2π, and the sine maps to 0..1 between low and high color, then blends
		// toward _extraColor by the pickup amount _extraGlow.
		_glowTimer = (_glowTimer + Time.deltaTime * _glowSpeed) % (Mathf.PI * 2.0f);
		float glow = (Mathf.Sin(_glowTimer) + 1.0f) * 0.5f;
		_back.color = Color.Lerp(Color.Lerp(_lowColor, _highColor, glow), _extraColor, _extraGlow);
	}

	private float _glowTimer;
	private float _glowSpeed = 3.3f;
	private float _extraGlow;

	public void FlyAway()
	{
		StartCoroutine(FlyAwaySequence());

		foreach (SnakePowerUp powerUp in _sections) {
			powerUp.FlyAway();
		}
	}

	/// <summary>
	/// Wings unfold over 0.25 s by scaling y while their animation speeds up, then a 0.75 s pause.
	/// The head then accelerates from rest along its heading at 6 units/s² for 10 s, growing 5% per
	/// unit travelled: after 1 s it is 3 units out at scale 1.15.
	/// </summary>
	private IEnumerator FlyAwaySequence()
	{
		_wingsContainer.gameObject.SetActive(true);
		float time = 0.0f;
		float wingTime = 0.25f;
		while (time < wingTime) {
			float ratio = time / wingTime;

			_wingsContainer.localScale = new Vector3(1.0f, ratio, 1.0f);
			_wingsAnimation.timeScale = 1.0f - Mathf.Pow(1.0f - ratio, 2.0f);
			time += Time.deltaTime;
			yield return null;
		}

		_wingsContainer.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		_wingsAnimation.timeScale = 1.0f;

		time = 0.0f;
		while (time < 0.75f) {
			time += Time.deltaTime;
			yield return null;
		}

		Vector3 start = transform.position;
		Vector3 direction = new Vector3(Mathf.Cos(Angle * Mathf.Deg2Rad), Mathf.Sin(Angle * Mathf.Deg2Rad), 0.0f);

		time = 0.0f;
		float acceleration = 6.0f;
		bool raised = false;
		while (time < 10.0f) {
			float distance = 0.5f * acceleration * time * time;
			transform.position = start + direction * distance;

			// Once 3 units out, sorting orders are raised so the head draws above lower orders.
			if (!raised && distance > 3.0f) {
				_back.sortingOrder = 101;
				_backTransition.sortingOrder = 101;
				_animation.GetComponent<MeshRenderer>().sortingOrder = 100;
				_wingsAnimation.GetComponent<MeshRenderer>().sortingOrder = 100;

				raised = true;
			}

			float scale = 1.0f + distance * 0.05f;
			transform.localScale = new Vector3(scale, scale, scale);

			time += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Destroys each section object; the list itself is not cleared.
	/// </summary>
	public void Cleanup()
	{
		foreach (SnakePowerUp section in _sections) {
			Destroy(section.gameObject);
		}
	}

	/// <summary>
	/// Each section targets the spline point and angle at increasing distance behind the head: the
	/// first at _initialDistance, then every _sectionDistance.
	/// </summary>
	private void UpdateSections()
	{
		float trailDistance = _initialDistance;
		for (int i = 0; i < _sections.Count; i += 1) {
			Vector3 point = _spline.GetTrailingPoint(trailDistance);
			float angle = _spline.GetTrailingAngle(trailDistance);
			_sections[i].SetTarget(point, angle);
			trailDistance += _sectionDistance;
		}
	}

	/// <summary>
	/// The power-up moves to the IgnorePlayer layer, gets a solid collider, and is marked
	/// collected. It is inserted at the front so the newest section trails right behind the head.
	/// The spline minimum grows to cover all sections plus one, and the reset gap lets the new
	/// section ease back from the head.
	/// </summary>
	public void AddSection(SnakePowerUp section)
	{
		Managers.SoundManager.PlaySound(SoundId.ColorBug_Collect);
		section.gameObject.layer = LayerMask.NameToLayer("IgnorePlayer");
		Collider2D collider = section.GetComponent<Collider2D>();
		if (collider) {
			collider.isTrigger = false;
		}

		section.Collect();

		_sections.Insert(0, section);
		_spline.MinimumSize = _sectionDistance * (_sections.Count + 1);
		_initialDistance = 0.0f;
		UpdateSections();

		StartCoroutine(ExtraGlow());
	}

	/// <summary>
	/// The flash fades _extraGlow from 1 to 0 over 0.5 s along sin(π/2 to π). If a color change is
	/// pending, old and new sprites then cross-fade with Perlin noise for 0.5 s before the
	/// animation switches and _colorId is committed; until then pickups still match the old color.
	/// </summary>
	public IEnumerator ExtraGlow()
	{
		_backTransition.gameObject.SetActive(true);
		_backTransition.color = Color.white;
		_extraGlow = 1.0f;
		float time = 0.0f;
		float extraTime = 0.5f;

		while (time < extraTime) {
			float ratio = time / extraTime;
			_extraGlow = Mathf.Sin((Mathf.PI / 2.0f) + ratio * Mathf.PI / 2.0f);

			_backTransition.color = Color.Lerp(Color.black, Color.white, _extraGlow);
			time += Time.deltaTime;
			yield return null;
		}
		_extraGlow = 0.0f;
		_backTransition.gameObject.SetActive(false);


		if (_newColorId != _colorId) {
			_backTransition.gameObject.SetActive(true);
			_backTransition.sprite = _colorSprites[_colorId];
			_back.sprite = _colorSprites[_newColorId];

			time = 0.0f;
			float xOffset = Random.value * 10000.0f;
			float yOffset = Random.value * 10000.0f;

			while (time < 0.5f) {
				float blend = Mathf.PerlinNoise(xOffset + time * 7.0f, yOffset);
				float amplitude = Mathf.PerlinNoise(xOffset + time * 7.0f, yOffset + 1000.0f);

				Color maxColor = Color.Lerp(_lowColor, _highColor, amplitude);

				_backTransition.color = Color.Lerp(Color.clear, maxColor, blend);
				_back.color = Color.Lerp(Color.clear, maxColor, 1.0f - blend);
				time += Time.deltaTime;
				yield return null;
			}
			_animation.AnimationName = _animationNames[_newColorId];
			_backTransition.sprite = _colorSprites[_newColorId];
			_backTransition.gameObject.SetActive(false);

			_colorId = _newColorId;
		}
	}

	/// <summary>
	/// Removes the last, oldest section and shrinks the spline minimum to match.
	/// </summary>
	public void RemoveSection()
	{
		if (_sections.Count > 0) {
			SnakePowerUp section = _sections[_sections.Count - 1];
			_sections.RemoveAt(_sections.Count - 1);
			Destroy(section.gameObject);
			_spline.MinimumSize = _sectionDistance * (_sections.Count + 1);
		}
	}

	/// <summary>
	/// Before the snake starts, the color applies at once; afterwards it is only recorded for
	/// ExtraGlow to apply after the next pickup.
	/// </summary>
	public void SetColor(int colorId, Color color)
	{
		if (!Started) {
			_colorId = colorId;
			_newColorId = colorId;
			_animation.AnimationName = _animationNames[_colorId];
			_back.sprite = _colorSprites[_colorId];
			_backTransition.sprite = _colorSprites[_colorId];
		} else {
			_newColorId = colorId;
		}
	}

	/// <summary>
	/// Only uncollected power-ups of the committed color are picked up.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collision)
	{
		SnakePowerUp powerUp = collision.GetComponent<SnakePowerUp>();
		if (powerUp != null && powerUp.ColorId == _colorId && !powerUp.Collected) {
			AddSection(powerUp);
		}
	}
}
