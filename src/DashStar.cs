/*
 * A collectible that spins and bobs its star transform every frame and, on its first collection,
 * swaps the star for a burst effect. Awake picks one random colour from _colorOptions for the
 * crayon material and, at half alpha, for the particle tint and CrayonColor; with no options
 * CrayonColor stays white.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class DashStar : DashInteractable
{

    [SerializeField]
    Transform _star;

    [SerializeField]
    GameObject _collectionBurst;

    [SerializeField]
    GameObject _particleRoot;

    [SerializeField]
    float _bounceSpeed = 1f;

    [SerializeField]
    float _bounceMagnitude = 0.3f;

    [SerializeField]
    float _rotationSpeed = 360f;

    [SerializeField]
	Color[] _colorOptions = new Color[0];

    [SerializeField]
    MeshRenderer _crayonRenderer;

    [SerializeField]
	ParticleSystem[] _colorParticles = new ParticleSystem[0];

    public Color CrayonColor = Color.white;


   
	void Awake()
	{
        if(_colorOptions != null && _colorOptions.Length > 0)
        {
            // The integer overload of Random.Range excludes its maximum, so every index from 0 to
            // Length - 1 can be picked.
            Color color = _colorOptions[Random.Range(0, _colorOptions.Length)];
            _crayonRenderer.material.color = color;

            // The half alpha is what CrayonColor reports, not the opaque material colour.
            Color particleColor = new Color(color.r, color.g, color.b, 0.5f);
            foreach (ParticleSystem particles in _colorParticles)
            {
                particles.GetComponent<ParticleSystemRenderer>().material.SetColor("_TintColor", particleColor);
            }
            CrayonColor = particleColor;
        }
    }

    float _time;



	void Update ()
	{
        // Rotate.
        Vector3 rotation = _star.localEulerAngles;
	    rotation.y += _rotationSpeed*Time.deltaTime;
        _star.localEulerAngles = rotation;

        // Bounce.
        float m2Pi = 2f * Mathf.PI;

        // _time is a phase in radians, so one bounce lasts 1 / _bounceSpeed seconds, for example
        // 0.5 s at speed 2; the loop wraps it back under 2π so it stays small.
        _time += Time.deltaTime * m2Pi * _bounceSpeed;
        while (_time > m2Pi)
        {
            _time -= m2Pi;
        }

        Vector3 position = _star.localPosition;
        position.y = Mathf.Sin(_time)*_bounceMagnitude;
        _star.localPosition = position;
    }

    bool _collected = false;

    /// <summary>
    /// Returns true only on the first call; later calls return false and change nothing.
    /// </summary>
    public override bool Collect()
	{
	    if (!_collected)
	    {
	        // Destroy emitters, leave active particles so that the user gets some feedback that they have performed some action.
	        foreach (ParticleSystem particle in _particleRoot.GetComponentsInChildren<ParticleSystem>(false))
	        {
	            Destroy(particle);
	        }
			_collectionBurst.SetActive(true);
            _star.gameObject.SetActive(false);
            
            _collected = true;
	        return true;
	    }
	    return false;
	}
}
