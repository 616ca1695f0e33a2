/*
 * Runs a conveyor belt of crayons. A coroutine takes crayons from the location at random
 * intervals, while Update scrolls the belt texture and slides the shared Crayons container that
 * every spawned crayon is parented to. Speed eases toward a target multiplier, so starting and
 * stopping ramp smoothly, while pausing halts movement at once and the ramp restarts from zero.
 * Reversed swaps the spawn and despawn ends and flips both movement directions. Crayons leave the
 * tracked list when OnRemoveCrayonFromBelt is called or when StartBelt clears the belt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrayonSortBelt : MonoBehaviour
{
    public bool Reversed = false;

    [Header("References:")]
    public GameObject CrayonsSpawnPos;
    public GameObject CrayonsDespawnPos;
    public GameObject Crayons;
    public MeshRenderer Belt;

    [Header("Settings:")]
    public float BeltSpeed = 0.0025f;
    public float CrayonSpeed = 0.035f;
    [Range(0, 3)]
    public float SpeedMultiplier = 1;
    public float SpeedRampEase = 3;
    public Vector2 SpawnRate = new Vector2(0.75f, 1.5f);
    [Range(0, 2)]
    public float SpawnRateMultiplier = 1;
    public Vector2 SpawnZ = new Vector2(0, 1.8f);
    public Vector2 SpawnSideRotation = new Vector2(70, 120);
    public float CrayonScale = 1;
    public int CrayonSpriteOrder = 30;
    public int CrayonSpriteOrderZRange = 5;
    [Range(0, 100)]
    public int CrayonColorFromBoxChance = 30;

    [EditorReadOnly]
    public bool IsRunning = false;

    [EditorReadOnly]
    public bool IsPaused = false;

    public string BeltShaderTexName = "_MainTex";
    private CrayonSortLocation _location;
    private IEnumerator _beltRunning;
    private List<CrayonSortCrayon> _crayons = new List<CrayonSortCrayon>();
    private Vector2 _beltOffset = Vector2.zero;
    private int _beltShaderId;
    /// <summary>
    /// Random.Range with an int upper bound excludes that bound, so SpawnCrayon's switch sees only
    /// 0, 1 or 2.
    /// </summary>
    private int _totalCrayonPositions = 3; // middle, left, right
    /// <summary>
    /// Current speed multiplier used each frame; MoveCrayons eases it toward
    /// _targetSpeedMultiplier.
    /// </summary>
    private float _speedMultiplier = 0;
    private float _targetSpeedMultiplier = 0;

    private void Start()
    {
        // The texture name is converted to a property id once, and MoveBelt then uses that id
        // every frame.
        _beltShaderId = Shader.PropertyToID(BeltShaderTexName);
    }

    private void Update()
    {
        // While paused nothing moves and the speed ramp does not advance, because MoveCrayons does
        // the easing.
        if (IsPaused)
            return;

        MoveBelt();
        MoveCrayons();
    }

    public void Setup(CrayonSortLocation location)
    {
        _location = location;
    }

    public void StartBelt()
    {
        // Crayons from an earlier run are despawned every time, even when the belt is already
        // running and no new coroutine starts.
        DespawnAllCrayons();

        if (_beltRunning == null && base.gameObject.activeInHierarchy)
        {
            _beltRunning = OnBeltRun();
            StartCoroutine(_beltRunning);
        }
    }

    public void StopBelt()
    {
        if (_beltRunning != null)
        {
            this.IsRunning = false;
            StopCoroutine(_beltRunning);
            _beltRunning = null;
            // A target of 0 lets Update ease the belt to a halt instead of stopping it dead;
            // spawning has already stopped with the coroutine.
            _targetSpeedMultiplier = 0;
        }
    }

    public void PauseBelt()
    {
        this.IsPaused = true;
        // Dropping the speed to 0 means the belt ramps up from rest after UnpauseBelt.
        _speedMultiplier = 0;
    }

    public void UnpauseBelt()
    {
        this.IsPaused = false;
    }

    private IEnumerator OnBeltRun()
    {
        // The container returns to its origin, because earlier runs slid it along the belt.
        Crayons.transform.localPosition = Vector3.zero;
        _speedMultiplier = 0;
        _targetSpeedMultiplier = SpeedMultiplier;

        IsRunning = true;
        // One second of ramp-up passes before the first crayon appears.
        yield return new WaitForSeconds(1);

        while (IsRunning)
        {
            SpawnCrayon();
            // With the defaults the gap between crayons is 0.75 to 1.5 seconds, scaled by
            // SpawnRateMultiplier.
            yield return new WaitForSeconds(UnityEngine.Random.Range(SpawnRate.x, SpawnRate.y) * SpawnRateMultiplier);

            while(IsRunning && IsPaused)
            {
                // Yielding a value waits a single frame, so spawning resumes one frame after
                // UnpauseBelt.
                yield return false;
            }
        }
    }

    private void MoveBelt()
    {
        _beltOffset.x = _beltOffset.x + (BeltSpeed * _speedMultiplier * (Reversed ? -1: 1) * Time.deltaTime);
        Belt.material.SetTextureOffset(_beltShaderId, _beltOffset);
    }

    private void SpawnCrayon()
    {
        if (IsRunning)
        {
            CrayonSortCrayon spawned = _location.SpawnCrayon();

            if (spawned)
            {
                _crayons.Add(spawned);
                spawned.transform.SetParent(Crayons.transform, false);

                bool spawnOnSide = false;
                Vector3 localRotation = Vector3.zero;
                switch (UnityEngine.Random.Range(0, _totalCrayonPositions))
                {
                    default: // middle
                        localRotation = Vector3.zero;
                        break;
                    case 1: // left
                        localRotation = new Vector3(0, 0, UnityEngine.Random.Range(SpawnSideRotation.x, SpawnSideRotation.y));
                        spawnOnSide = true;
                        break;
                    case 2: // right
                        localRotation = new Vector3(0, 0, UnityEngine.Random.Range(-SpawnSideRotation.x, -SpawnSideRotation.y));
                        spawnOnSide = true;
                        break;
                }

                // The crayon's x rotation cancels the container's x tilt.
                localRotation.x = -spawned.transform.parent.localRotation.eulerAngles.x;

                spawned.transform.localRotation = Quaternion.Euler(localRotation);

                // The world spawn point is expressed in the container's space, which has slid
                // since the run began, so new crayons appear at the belt end and not at the
                // container's origin.
                Vector3 localPos = Crayons.transform.InverseTransformPoint(GetSpawnPos());
                localPos.z = UnityEngine.Random.Range(SpawnZ.x, SpawnZ.y);

                // Crayons lying on their side sit 0.4 lower and use only 65% of the depth range.
                if(spawnOnSide)
                {
                    localPos.y -= 0.4f;
                    localPos.z *= 0.65f;
                }

                spawned.transform.localPosition = localPos;

                // Depth sets the sprite order: with the defaults, z = 0.9 gives 0.5, and 30 -
                // RoundToInt(2.5) = 30 - 2 = 28, so a larger z gets a lower order.
                float posZIn01 = (localPos.z - SpawnZ.x) / (SpawnZ.y - SpawnZ.x);
                int spriteOrder = CrayonSpriteOrder - Mathf.RoundToInt((float)CrayonSpriteOrderZRange * posZIn01);
                spawned.SetSpriteOrder(spriteOrder);

                int index = 0;
                Color color = _location.GetRandomColor(out index);
                int getColorFromBoxChance = CrayonColorFromBoxChance;
                // The first crayon of round 0 always takes the current color of a box.
                if(_location.CurrentRound == 0 && _crayons.Count == 1)
                {
                    getColorFromBoxChance = 100;
                }
                if(MathUtils.RandomChance(getColorFromBoxChance))
                {
                    // The current color of a randomly picked active box replaces the random color.
                    var boxes = _location.GetActiveBoxes();
                    int randBox = UnityEngine.Random.Range(0, boxes.Length);
                    color = boxes[randBox].CurrentColor;
                }
                spawned.SetColor(color);
                spawned.SetScale(CrayonScale);
                spawned.OnAddToBelt(this);
            }
        }
    }

    public Vector3 GetSpawnPos()
    {
        return Reversed ? CrayonsDespawnPos.transform.position : CrayonsSpawnPos.transform.position;
    }

    public Vector3 GetDespawnPos()
    {
        return Reversed ? CrayonsSpawnPos.transform.position : CrayonsDespawnPos.transform.position;
    }

    private void MoveCrayons()
    {
        // Moving the container moves every crayon on the belt together; with the defaults it
        // shifts 0.035 units per second at a multiplier of 1.
        Crayons.transform.localPosition -= new Vector3(CrayonSpeed * _speedMultiplier * (Reversed ? -1 : 1) * Time.deltaTime, 0, 0);

        // Lerp with t = deltaTime × SpeedRampEase closes a fraction of the remaining gap each
        // frame, about 5% per frame at 60 fps with the default of 3.
        _speedMultiplier = Mathf.Lerp(_speedMultiplier, _targetSpeedMultiplier, Time.deltaTime * SpeedRampEase);
        if(_targetSpeedMultiplier <= 0.001f)
        {
            _targetSpeedMultiplier = 0;
        }

    }

    public void OnRemoveCrayonFromBelt(CrayonSortCrayon crayon)
    {
        // Detached so the crayon no longer rides along with the container.
        crayon.transform.parent = null;
        _crayons.Remove(crayon);
    }

    private void DespawnAllCrayons()
    {
        for (int i = 0; i < _crayons.Count; i++)
        {
            // Entries destroyed elsewhere compare as null and are skipped.
            if (_crayons[i])
                _location.DespawnCrayon(_crayons[i]);
        }
        _crayons.Clear();
    }
}
