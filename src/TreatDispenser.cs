using System.Collections.Generic;
using UnityEngine;
using Red;

/// <summary>
/// This script is for the Treat Container in the card game, with the associated animations and animators to 'fill' this container on Feed Cards.
/// </summary>
public class TreatDispenser : MonoBehaviour
{

    #region Unity Inspector Exposed
    /// <summary>
    /// The treat container that holds all the instantiated Treats on the card game.
    /// </summary>
    public Transform Container;

    /// <summary>
    /// The box that we instantiate treats to when we fill the container with treat objects.
    /// </summary>
    public Transform FillBox;

    /// <summary>
    /// A list of transforms that we spawn treats to, when we fill the container with treats.
    /// </summary>
    public List<Transform> SpawnTargets;

    /// <summary>
    /// The floor that allows us to shuffle around the small treats to make it appear that we have a lot of treats when not a lot are rendered.
    /// </summary>
    public Transform Floor;
    #endregion

    #region Member Variables
    /// <summary>
    /// The current 'fill' tween that we're running, it is killed when we have a need to manipulate the floor of the treat machine.
    /// </summary>
    public RedTween.Set _fill;

    /// <summary>
    /// A list of all the treats that we've instantiated.
    /// </summary>
    public List<PetTreat> _treats;

    /// <summary>
    /// The floor reset position so that we can put the floor where it was before, when we had to abort the floor tween.
    /// </summary>
    private Vector3 _floorReset;

    /// <summary>
    /// Whether or not we're ready to spawn new treats into this container.
    /// </summary>
    private bool _ready;
    #endregion

    #region Monobehavior Functions
    private void Start()
    {
        // Taken once at Start; every fill abort and shuffle puts the floor back to this world
        // position.
        _floorReset = Floor.position;
        _ready = true;
    }

    private void Update()
    {
        
    }
    #endregion
    private void OnDestroy()
    {
        // A running fill or settle could otherwise call DeactivatePhysics on treats after this
        // container is gone.
        if (_fill != null)
            _fill.Kill();
    }
    /// <summary>
    /// Spawns treats into this Container via the list of treats given.
    /// </summary>
    public void SpawnContainerTreats(List<string> treats)
    {
        _fill = RedTween.CreateSet("fill");

        // Ten waves, 0.05 s apart (0 to 0.45 s), each dropping one random treat at each of spawn
        // targets 0 to 2, so SpawnTargets needs at least three entries.
        for( int i = 0; i < 10; i++ ) //spawn waves separated by delays to make the treats fall a bit better
        {
            _fill.Track(0).AddWait(i * 0.05f, delegate
            {
                for (int j = 0; j < 3; j++)
                {
                    // An empty treats list makes Random.Range(0, 0) return 0, and indexing the
                    // list then throws.
                    string rand = treats[Random.Range(0, treats.Count)];
                    SpawnTreat(rand, j);
                }
            });
        }

        // After 3 s every tracked treat is frozen as kinematic, so the settled pile stops costing
        // physics work.
        _fill.Track(1).AddWait(3, DeactivatePhysics);

        _fill.SetEndAction( delegate { _fill = null; } );
        _fill.Play();
    }

    private void DeactivatePhysics()
    {
        for (int j = 0; j < _treats.Count; j++)
            _treats[j].Body.isKinematic = true;
    }

    /// <summary>
    /// Shuffles the existing treats in this container.
    /// </summary>
    public void ShuffleTreats()
    {
        if (!_ready)
            return;

        if (_fill != null)
        {
            _fill.Kill();
            // A killed tween leaves the floor wherever it stopped, so it is snapped back first.
            Floor.position = _floorReset;
        }
        
        _ready = false;
        // Treats must be non-kinematic again for the floor's upward push to toss them.
        for( int i = 0; i < _treats.Count; i++ )
        {
            _treats[i].Body.isKinematic = false;
        }

        _fill = RedTween.CreateSet("settle");
        // The floor jumps up one unit in 0.15 s to kick the treats, then snaps back and input
        // reopens.
        _fill.Track(0).AddLocalMoveBy(Floor.gameObject, new Vector3(0, 1, 0), 0.15f, EaseType.EaseInQuad, delegate { 
            _ready = true;
            Floor.position = _floorReset;
        });

        _fill.Track(1).AddWait(2, DeactivatePhysics);
        // Squash, stretch, then back to unit scale over 0.25 s in total, running beside the floor
        // kick.
        _fill.Track(2).AddScaleTo(Container.gameObject, new Vector3(1.03f, 0.95f, 1), 0.1f, EaseType.EaseOutQuad);
        _fill.Track(2).AddScaleTo(Container.gameObject, new Vector3(0.97f, 1.05f, 1), 0.1f, EaseType.EaseInOutQuad);
        _fill.Track(2).AddScaleTo(Container.gameObject, Vector3.one, 0.05f, EaseType.EaseInQuad);
        
        _fill.SetEndAction(delegate { _fill = null; });
        _fill.Play();
    }

    /// <summary>
    /// Spawns the treat into the Container via the inventory items existing in this game.
    /// </summary>
    /// <param name="treat"> The Treat id to spawn. </param>
    public void SpawnTreat(string treat, int target)
    {
        PetTreatItem treatItem = Managers.Inventory.GetItem<PetTreatItem>(InvType.PetTreat, treat, false);
        if (treatItem == null || treatItem.TreatPrefab == null)
        {
            Debug.LogWarningFormat("No inventory item or TreatPrefab found for treat, id = {0}!", treat);
            return;
        }

        // The target index is the wave slot from SpawnContainerTreats, from 0 to 2.
        GameObject instance = Instantiate(treatItem.TreatPrefab, SpawnTargets[target]);


        instance.transform.localPosition = Vector3.zero;
        var scale = instance.transform.localScale;

        // Layer 0 is forced whatever layer the prefab has.
        instance.layer = 0;

        PetTreat petTreat = instance.GetComponent<PetTreat>();

        if( petTreat != null )
        {
            // Only instances with a PetTreat are tracked, so others are never frozen or shuffled.
            _treats.Add(petTreat);
        }

    }

}
