/*
 * Runs a tap-to-shake container that drops spawned objects onto the floor. Refill spawns a random
 * droppable at each drop point through the map's spawner and arms the dropper 0.55 s later. Select
 * counts taps only while armed and shakes the container; the end of each shake checks whether
 * TapsToDrop is reached. Drop releases the objects with a fall and squash tween and disarms the
 * dropper, so Update refills after RefillTime; the oldest spawns are trimmed once too many exist.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class HabitatTapToDrop : Touchable {
    public SpineUtil ContainerSpine;
    public string TapAnim;
    public string ContainerIdle;
    public float IdleSpeed;
    public List<GameObject> Droppables;
    public List<Transform> DropPoints;
    public int TapsToDrop;
    public float RefillTime;
    public int MaxAtOnce;
    public SoundId TapSound;
    public SoundId FallSound;
    public string Spawner;

    private List<EnvObject> _readyToDrop = new List<EnvObject> ();
    private int _taps;
    private float _refillTicker;
	private RedTween.Set _shakeAnim;
	private RedTween.Set _refillAnim;
	
    private bool _dropReady = true;
    private int _drops;

    // Use this for initialization
    protected override void Start () {
        base.Start ();
        for (int i = 0; i < Droppables.Count; i++) {
            Droppables [i].SetActive (false);
        }
        // Without a map nothing can be spawned, so the dropper is never filled or armed.
        if (_map == null) {
            return;
        }
        Refill ();
    }

    // Update is called once per frame
    void Update () {
        // The ticker runs only while disarmed, and Refill resets it to zero.
        if (!_dropReady) {
            _refillTicker += Time.deltaTime;
            if (_refillTicker >= RefillTime) {
                Refill ();
            }
        }
    }

	void OnDestroy() {
		if( _refillAnim != null) {
			_refillAnim.Kill();
		}
		
		if( _shakeAnim != null ) {
			_shakeAnim.Kill();
		}
	}
	
    public void Select () {
        // Taps during a refill still shake the container but don't count toward the drop.
        if (_dropReady) {
            _taps++;
        }
        Shake ();
    }

    private void Shake () {
        Managers.SoundManager.PlaySound (TapSound, null);

        if (ContainerSpine != null) {
            ContainerSpine.PlayAnimation (TapAnim, false, () => {
                ContainerSpine.PlayAnimation (ContainerIdle, true, null, IdleSpeed);
            }, 1f);
        }

		if (_shakeAnim != null) {
			_shakeAnim.Kill();
		}
		
		// The previous shake is killed first so two wobble sets don't move the same objects.
		_shakeAnim = RedTween.CreateSet(string.Empty);
        for(int i=0;i<_readyToDrop.Count;i++) {
			// Each ready object gets its own track: a 0.15 dip and a 0.1 dip, each returning to
			// height, over 0.5 s in all.
			_shakeAnim.Track(i).AddMoveBy(_readyToDrop[i].gameObject, new Vector3(0f, -0.15f, 0f), 0.2f, EaseType.EaseOutQuad);
			_shakeAnim.Track(i).AddMoveBy(_readyToDrop[i].gameObject, new Vector3(0f, 0.15f, 0f), 0.15f, EaseType.EaseInOutQuad);
			
			_shakeAnim.Track(i).AddMoveBy(_readyToDrop[i].gameObject, new Vector3(0f, -0.1f, 0f), 0.1f, EaseType.EaseInOutQuad);
			_shakeAnim.Track(i).AddMoveBy(_readyToDrop[i].gameObject, new Vector3(0f, 0.1f, 0f), 0.05f, EaseType.EaseInOutQuad);
			
			// SetEndAction and Play sit inside the loop, so with nothing ready the set never plays
			// and no shake reaches CheckDrop.
			_shakeAnim.SetEndAction( () => {
				_shakeAnim = null;
				CheckDrop();
			});
			
			_shakeAnim.Play();
        }
    }

    private void Drop () {
        _dropReady = false;
        _taps = 0;
        for (int i = 0; i < _readyToDrop.Count; i++) {
            // Moves the object's parent out from under the drop point to this dropper's parent,
            // keeping its world position.
            _readyToDrop [i].transform.parent.SetParent (transform.parent, true);
            var obj = _readyToDrop [i];

            obj.SpriteOrderManager = true;
            obj.Movable = true;
            obj.LoadSprites (false);
            obj.MoveTarget.transform.localEulerAngles = new Vector3 (0, 180f, 0);
            obj.transform.parent.localEulerAngles = Vector3.zero;

            obj.ShadowManager.FadeShadow (true, 0.2f);

			var sequence = RedTween.CreateSet("dropAnim");
			
			var raycastHit = new Ray(obj.transform.position, Vector3.down);
			RaycastHit hit;
			// Mask for layer 11 only. The ray reaches 25 units down; on a miss the object lands at
			// y 0 under its current x and z.
			int layer = 1 << 11;//floor layer 11
			
			Vector3 dest = new Vector3(obj.transform.position.x, 0, obj.transform.position.z);
			if(Physics.Raycast(raycastHit, out hit, 25, layer)) { //if there is a floor
				dest = hit.point;
			}
			
			HabitatLocation hl = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
			if(hl != null) {
				// When a habitat location is current, it may adjust the landing point.
				dest = hl.Env.VerifyDestination(obj, dest, true);					
			}
			
			sequence.Track(0).AddMoveTo(obj.gameObject, dest, 0.2f, EaseType.EaseInQuad);
			
			// Stretch, squash, slight stretch and settle take 0.95 s, while the move itself takes
			// 0.2 s.
			sequence.Track(1).AddScaleTo(obj.gameObject, new Vector3(1f, 1.25f, 1f), 0.2f, EaseType.EaseInQuad);
			sequence.Track(1).AddScaleTo(obj.gameObject, new Vector3(1f, 0.75f, 1f), 0.15f, EaseType.EaseInQuad);
			sequence.Track(1).AddScaleTo(obj.gameObject, new Vector3(1f, 1.1f, 1f), 0.1f, EaseType.EaseInQuad);
			sequence.Track(1).AddScaleTo(obj.gameObject, Vector3.one, 0.5f, EaseType.EaseInQuad);
			
			// After 0.1 s, the shadow and sprite order are refreshed over the last 0.1 s of the
			// fall.
			sequence.Track(2).AddWait(0.1f);
			
			sequence.Track(2).AddStepFunction( (float val) => {
				obj.ShadowManager.UpdateShadow();
                obj.UpdateSpriteOrder ();
			}, 0.1f, EaseType.Linear);
			
			sequence.SetEndAction( () => {
			});
			
			sequence.Play();
			
            //drop sound
            Managers.SoundManager.PlaySound (FallSound, null);
        }
        _readyToDrop.Clear ();
        // Emptied so the next shake only wobbles objects from the next refill.
        RemoveOldDrops ();
    }

    private void CheckDrop () {
        if (!_dropReady) {
            return;
        }
        if (_taps >= TapsToDrop) {
            Drop ();
        }
    }

    private void Refill () {
        _refillTicker = 0;
        for (int i = 0; i < DropPoints.Count; i++) {
            var index = Random.Range (0, Droppables.Count);
            var newObj = _map.SpawnObject (Spawner, Droppables [index], Vector3.zero, DropPoints [i].transform);
            _drops++;
            // A failed spawn stops filling the remaining points; the 0.55 s ready timer below is
            // still scheduled.
            if (newObj == null) {
                break;
            }
            newObj.ShadowManager.Initialize ();
            newObj.ShadowManager.FadeShadow (false, 0.01f);
            newObj.Container.localPosition = Vector3.zero;
            // The object starts 0.5 above its drop point; the refill tween moves it down by a net
            // 0.5 (-0.7, +0.3, -0.1) while scaling to 1.25 and back.
            newObj.MoveTarget.transform.localPosition = new Vector3 (0f, 0.5f, 0);
            _readyToDrop.Add (newObj);

			// Reassigned per spawned object, so only the last object's set is held for OnDestroy
			// to kill.
			_refillAnim = RedTween.CreateSet("refill");
			
			_refillAnim.Track(0).AddScaleTo(newObj.MoveTarget, Vector3.one*1.25f, 0.25f, EaseType.EaseOutQuad);
			_refillAnim.Track(0).AddScaleTo(newObj.MoveTarget, Vector3.one, 0.15f, EaseType.EaseInOutQuad);
			
			_refillAnim.Track(1).AddMoveBy(newObj.MoveTarget, new Vector3(0f, -.7f, 0f), 0.2f, EaseType.EaseOutQuad);
			_refillAnim.Track(1).AddMoveBy(newObj.MoveTarget, new Vector3(0f, .3f, 0f), 0.15f, EaseType.EaseOutQuad);
			_refillAnim.Track(1).AddMoveBy(newObj.MoveTarget, new Vector3(0f, -.1f, 0f), 0.1f, EaseType.EaseOutQuad);
			
			_refillAnim.SetEndAction( () => {
				_refillAnim = null;
			});
			
			_refillAnim.Play();
        }
        RedTween.Wait (0.55f, () => {
            _dropReady = true;
        });
    }

    private void RemoveOldDrops () {
        // Example: 3 drop points and MaxAtOnce 2 allow 6 spawns; at 9, the three oldest are
        // removed, leaving 6.
        if (_map.GetSpawnCount (Spawner) <= DropPoints.Count * MaxAtOnce) {
            return;
        }
        for (int i = 0; i < DropPoints.Count; i++) {
            _map.RemoveOldestSpawnObject (Spawner, true);
        }
    }
}
