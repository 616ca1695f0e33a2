/*
 * At Awake, scatters randomly chosen prefabs as children across a rectangle centred on this
 * object. Poisson disk points keep them at least the minimum distance apart, and each copy gets a
 * random uniform scale and an optional random Z rotation.
 */
using UnityEngine;

public class RandomLayer : MonoBehaviour {
  [SerializeField] public GameObject[] _options = new GameObject[0];
  [SerializeField] public float _minScale = 1f;
  [SerializeField] public float _maxScale = 1f;
  [SerializeField] public float _minDistance = 1f;
  [SerializeField] public float _width = 30f;
  [SerializeField] public float _height = 20f;
  [SerializeField] public int   _density = 30;
  [SerializeField] public bool  _randomRotation = true;
	
  public void Awake () {
    if (_options == null || _options.Length == 0)
      return;

    var halfWidth = _width * 0.5f;
    var halfHeight = _height * 0.5f;
    
    // The rect starts at minus half the size, so the points are centred on zero and can be added
    // straight to this object's position. Density is the number of candidate tries per active
    // point.
    var points = PoissonDiskSampler.SamplePoints(new Rect(-halfWidth, -halfHeight, _width, _height), _minDistance, _density);
    for (uint i = 0, length = (uint) points.Count; i < length; i++) {
      var scale = Random.Range(_minScale, _maxScale);
      
      var position = transform.position + (Vector3)points[(int) i];
      position.z = transform.position.z;
      
      var rotation = Quaternion.Euler(0f, 0f, _randomRotation ? Random.value * 360f : 0f);
      var prefab = _options[Random.Range(0, _options.Length)];
      var instance = Instantiate(prefab, position, rotation, transform);
      // The scale is set after parenting, so it is a local scale and multiplies with this object's
      // own scale.
      instance.transform.localScale = new Vector3(scale, scale, scale);
    }
  }
}
