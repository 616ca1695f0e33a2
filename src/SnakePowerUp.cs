/*
 * A collectible creature that pops in with a scale-up, patrols back and forth along a given path
 * using damped position and heading, can be steered directly with SetTarget, and shows an arrow at
 * the screen edge while it is uncollected and off screen. SetPath must be called to create the
 * dampers and start MovementRoutine; SetTarget, FixedUpdate's movement and FlyAway all rely on
 * those dampers. FixedUpdate moves the object only once Initialized is true, which IntroRoutine
 * sets unless a caller sets it earlier. Collect and Kill invoke the destroy callback, and FlyAway
 * replaces path movement with a scripted takeoff.
 */
using System.Collections;
using System.Collections.Generic;
using Red;
using Spine.Unity;
using UnityEngine;

public class SnakePowerUp : MonoBehaviour
{
    private System.Action _destroyCallback = null;
    private DampenedVector2 _position = null;
    private DampenedAngle _angle = null;
    private Vector2 _velocity;
    
    public int ColorId { get; private set; }
    public bool Collected { get; private set; }
    public bool ShowIndicator { get; set; }
    public Camera Camera { get; set; }
    public bool Initialized {get;set;}
    
    [SerializeField] private SkeletonAnimation _animation;
    [SerializeField] private SkeletonAnimation _wingsAnimation;
    [SerializeField] private Transform _wingsContainer;
    [SerializeField] private Transform _indicator;
    [SerializeField] private GameObject _controlIndicator;
    [SerializeField] private SpriteRenderer _indicatorColor;
    [SerializeField] private string[] _animationNames = new string[0];
    private Vector2[] _path = new Vector2[0];

    void Awake() 
    {
        // The wings stay hidden until FlyAwaySequence unfolds them.
        _wingsContainer.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        // A caller that sets Initialized before Start skips the pop-in, and the object keeps its
        // current scale.
        if (!Initialized)
            StartCoroutine(IntroRoutine());
    }

    private IEnumerator IntroRoutine()
    {
        // The object is invisible (scale zero) during a random delay of 1 to 1.5 seconds, then
        // grows over 0.4 seconds.
        transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(1 + 0.5f * Random.value);
        float time = 0;
        float totalTime = 0.4f;
        Red.Easing.Function function = Red.Easing.EaseFunction(Red.EaseType.EaseOutBack);
        while (time < totalTime)
        {
            float ratio = time / totalTime;
            float scale = function(0, 1, ratio);
            transform.localScale = new Vector3(scale, scale, scale);

            time += Time.deltaTime;
            yield return null;
        }
        // The loop exits on the first frame where time reaches totalTime, before ratio hits 1, so
        // the final scale is set explicitly.
        transform.localScale = new Vector3(1,1,1);
        Initialized = true;

    }

    public void SetColor(int colorId, Color color)
    {
        ColorId = colorId;
        // colorId indexes _animationNames directly, so it must be within that array's range.
        _animation.AnimationName = _animationNames[colorId];
        _indicatorColor.color = color;
    }
    
    public void SetDestroyCallback(System.Action destroyCallback)
    {
        _destroyCallback = destroyCallback;
    }

    //Updated to just pass in a reference to the spline's points
    public void SetPath(Vector2[] path)
    {
        this._path = path;
        // At least two points are needed to compute the starting heading; a shorter path only
        // logs, and any earlier movement and dampers stay as they were.
        if (this._path.Length > 1)
        {
            //Start at the beginning of the spline with the right angle
            float angle = AngleBetween(0, 1);
            transform.localEulerAngles = new Vector3(0, 0, angle);
            _position = new DampenedVector2(path[0], 0.1f, 2);
            _angle = new DampenedAngle(angle, 0.1f);

            // Stopping all coroutines ends an earlier MovementRoutine, so only one routine walks
            // the path at a time.
            StopAllCoroutines();
            StartCoroutine(MovementRoutine());
        }
        else {
            Debug.Log("Path not long enough!");
        }
    }

    public void Collect()
    {
        _controlIndicator.SetActive(true);
        
        // Setting Collected stops MovementRoutine from issuing new targets and hides the
        // off-screen indicator.
        Collected = true;
        _animation.timeScale = 1;
        _velocity = Vector2.zero;

        if (_destroyCallback != null)
            _destroyCallback();
        
    }
    
    
    /// <summary>
    /// Steers toward a point, facing along the direction to it when it is more than 0.1 units away,
    /// otherwise using the given angle. Movement speed scales with how closely the current heading
    /// matches: angleRatio is 1 when aligned and 0 at 20 degrees or more, so at 10 degrees off
    /// MaxSpeed is 0.0001 + 0.5 * 5 = 2.5001, and the creature mostly turns before it moves.
    /// </summary>
    public void SetTarget(Vector3 position, float angle)
    {
        Vector2 direction = position - (Vector3)_position.CurrentValue;
        if (direction.magnitude > 0.1f)
            angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    
        float angleRatio = Mathf.Clamp01(1 - Mathf.Abs(Mathf.DeltaAngle(angle, _angle.CurrentValue)) / 20f);
        
        _position.MaxSpeed = 0.0001f + angleRatio * 5;    
        _angle.MaxSpeed = 500;
        _angle.SmoothTime = 0.1f;
        _position.SmoothTime = 0.1f;
        
        _position.TargetValue = position;
        _angle.TargetValue = angle;
    }
    
    /// <summary>
    /// Intersects segment p1-p2 with segment p3-p4; u is the position along the first and v along
    /// the second. A zero determinant means the segments are parallel or degenerate and is reported
    /// as no hit. Only the x and y of p4 are used.
    /// </summary>
    private static bool LineSegmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector3 p4, out Vector2 intersection) {
         
         intersection = Vector2.zero;
     
         var d = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);
     
         if (d == 0.0f) {
             return false;
         }
     
         var u = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / d;
         var v = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / d;
     
         if (u < 0.0f || u > 1.0f || v < 0.0f || v > 1.0f) {
             return false;
         }
     
         intersection.x = p1.x + u * (p2.x - p1.x);
         intersection.y = p1.y + u * (p2.y - p1.y);
     
         return true;
     }
    
    
    void FixedUpdate()
    {
        if (_position != null && Initialized)
        {
            Vector3 currentPosition = _position.Update();
            // Animation speed follows movement: a velocity of 1 gives 0.5, and the value caps at 1
            // from a velocity of 2 upward.
            float speedRatio = Mathf.Clamp01(_position.Velocity.magnitude / 2);
            
            // The damper works in 2D, so the z value is taken from the transform's current
            // position.
            currentPosition.z = transform.position.z;
            transform.localPosition = currentPosition;
            
            float currentAngle = _angle.Update();
            // An angular velocity of 270 degrees per second gives 1.5 (capped at 2); the larger of
            // the movement and turn ratios drives the animation, so a creature that is still and
            // not turning freezes.
            float rotationSpeed = Mathf.Clamp(Mathf.Abs(_angle.Velocity) / 180, 0, 2);
            _animation.timeScale = Mathf.Max(speedRatio, rotationSpeed);
            transform.localEulerAngles = new Vector3(0, 0, currentAngle);
        }        

        if (Camera != null && ShowIndicator && !Collected && Initialized)
        {
            //Position indicator off-screen
            _indicator.gameObject.SetActive(true);
            // Computes the half-extents of the orthographic view in world units; on aspects wider
            // than 1.8 the usable half-width is cut by 1.85. For example, size 5 and aspect 2 give
            // width 10 - 1.85 = 8.15.
            float height = Camera.orthographicSize;
            float width = Camera.aspect * height;
            
            if (Camera.aspect > 1.8f)
                width -= 1.85f;
            
            Vector2 screenCenter = Camera.transform.position;

            // The corners are p1 bottom-left, p2 bottom-right, p3 top-left and p4 top-right.
            Vector2 p1 = screenCenter + new Vector2(-width, -height);
            Vector2 p2 = screenCenter + new Vector2(width, -height);
            Vector2 p3 = screenCenter + new Vector2(-width, height);
            Vector2 p4 = screenCenter + new Vector2(width, height);
            Vector2 middle = transform.position;
            Vector2 intersection;
            // The segment from the view centre to the creature is tested against the bottom,
            // right, top and left edges in turn, and the first edge it crosses places the arrow.
            if(LineSegmentsIntersection(p1, p2, screenCenter, middle, out intersection)) {
                PlaceIndicator(intersection);
            }
            else if(LineSegmentsIntersection(p2, p4, screenCenter, middle, out intersection)) {
                PlaceIndicator(intersection);
            }
            else if(LineSegmentsIntersection(p4, p3, screenCenter, middle, out intersection)) {
                PlaceIndicator(intersection);
            }
            else if(LineSegmentsIntersection(p3, p1, screenCenter, middle, out intersection)) {
                PlaceIndicator(intersection);
            }
            else
            {
                // No edge is crossed when the creature is inside the view rectangle, so the arrow
                // sits one unit above it and points down.
                _indicator.position = transform.position + new Vector3(0, 1, 0);
                _indicator.eulerAngles = new Vector3(0, 0, -90);
            }
        }
        else
            _indicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rotates the arrow to point outward from the view centre through the edge hit, and pulls it
    /// 0.5 units back inside the view along that direction.
    /// </summary>
    void PlaceIndicator(Vector2 intersection)
    {
        Vector2  screenCenter = Camera.transform.position;
        Vector2 dir = intersection - screenCenter;
 
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        _indicator.eulerAngles = new Vector3(0, 0, angle);
        _indicator.position = intersection - (dir.normalized * 0.5f);
    }

    public void FlyAway()
    {
        StartCoroutine(FlyAwaySequence());
    }

    /// <summary>
    /// Clearing _position stops FixedUpdate's path movement while _angle is still used here, so
    /// SetPath must have run first. The sequence unfolds the wings over 0.25 seconds, with wing
    /// animation speed easing as 1 - (1 - r)^2, turns toward a random heading for 0.75 seconds,
    /// then accelerates along that heading for 10 seconds.
    /// </summary>
    private IEnumerator FlyAwaySequence()
    {
        _position = null;
        _animation.timeScale = 0;
        yield return new WaitForSeconds(Random.value * 0.5f);

        _wingsContainer.gameObject.SetActive(true);
        
        float time = 0;
        float wingTime = 0.25f;
        while (time < wingTime)
        {
            float ratio = time / wingTime;
            
            _wingsContainer.localScale = new Vector3(1, ratio, 1);
            _wingsAnimation.timeScale = 1 - ((float)Mathf.Pow(1 - ratio, 2));

            time += Time.deltaTime;
            yield return null;
        }
        _wingsContainer.localScale = new Vector3(1, 1, 1);
        _wingsAnimation.timeScale = 1;
        
        _angle.TargetValue = Random.value * 360;
        time = 0;
        while (time < 0.75f)
        {
            float currentAngle = _angle.Update();
            time += Time.deltaTime;
        
            transform.localEulerAngles = new Vector3(0, 0, currentAngle);
            yield return null;
        }
        yield return new WaitForSeconds(Random.value * 0.3f);
        _animation.GetComponent<MeshRenderer>().sortingOrder = 3;
        _wingsAnimation.GetComponent<MeshRenderer>().sortingOrder = 3;
        
        float angle = _angle.CurrentValue;
        Vector3 start = transform.position;
        Vector3 direction = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
        time = 0;
        float acceleration = Random.value * 7 + 4;
        bool raised = false;
        while (time < 10)
        {
            // Distance follows 0.5 * a * t^2 with a between 4 and 11; for a = 6 the creature
            // passes 3 units at t = 1. At that point its sorting order rises from 3 to 100, and
            // its scale grows by 5% per unit travelled.
            float distance = 0.5f * acceleration * time * time;
            transform.position = start + direction * distance;
            if (!raised && distance > 3)
            {
                _animation.GetComponent<MeshRenderer>().sortingOrder = 100;
                _wingsAnimation.GetComponent<MeshRenderer>().sortingOrder = 100;
                raised = true;
            }
            float scale = 1 + distance * 0.05f;
            transform.localScale = new Vector3(scale, scale, scale);
            time += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Returns the heading in degrees from _path[index1] to _path[index2], matching the z rotation
    /// used for the transform.
    /// </summary>
    private float AngleBetween(int index1, int index2)
    {
        Vector2 dif = _path[index2] - _path[index1];
        return Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
    }
    
    /// <summary>
    /// After a random start delay of up to 3 seconds, walks forward from index 1 to the last point,
    /// then back to index 0, repeating until collected. Each step turns first, waits 0.25 seconds,
    /// then sets the position target and waits 3.5 to 4.5 seconds. Collected is checked before each
    /// target is set, so waits already under way finish without moving the creature.
    /// </summary>
    public IEnumerator MovementRoutine()
    {
        int length = _path.Length;
        yield return new WaitForSeconds(Random.value * 3);
        while (!Collected)
        {
            for (int i = 1; i < length; i++)
            {
                if (!Collected)
                    _angle.TargetValue = AngleBetween((i-1 + length) % length, i);
                yield return new WaitForSeconds(0.25f);
                if (!Collected)
                    _position.TargetValue = _path[i];
                yield return new WaitForSeconds(3.5f + Random.value * 1f);
            }
            
            // Reverse pass ends at index 0, where the forward pass starts again.
            for (int i = _path.Length - 2 ; i >= 0; i--)
            {
                if (!Collected)
                    _angle.TargetValue = AngleBetween(Mathf.Abs((i + 1) % length), i);
                yield return new WaitForSeconds(0.25f);
                if (!Collected)
                    _position.TargetValue = _path[i];
                yield return new WaitForSeconds(3.5f + Random.value * 1f);
            }
        }
    }

    public void Kill()
    {
        // The callback runs before Destroy, so the listener is notified while this object still
        // exists.
        if (_destroyCallback != null)
            _destroyCallback();
        Destroy(gameObject);
    }
}
