/*
 * Base behaviour for an object placed in an environment map. It keeps its renderers' relative
 * sorting orders, recomputes sprite order from depth and stack position, and switches its
 * colliders on and off. Initialize must run before the other calls: it loads the sprites, finds
 * the stack component and drag intercepts, stores the map and registers with it, and Terminate and
 * RemoveFromScene undo that. Engage and Disengage hand a character's behavior over to the object,
 * with an optional random timer that disengages it automatically. The drag methods are empty
 * hooks, and GenerateObjectData builds the object's save record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Red;

public class EnvObject : MonoBehaviour
{
    public BoxCollider Collider;
    public bool SpriteOrderManager;
    public bool Movable;
    public bool Sinks;
    public GameObject MoveTargetOverride;
    public EnvObjSize Size;
    /// <summary>
    /// True once SetSpawner has been given a non-null set; SpawnerSource then reports that set's
    /// name and is otherwise empty.
    /// </summary>
    public bool BelongsToSpawnSet { get { return _spawnSet != null; } }
    public string SpawnerSource {  get { return _spawnSet == null ? string.Empty : _spawnSet.Name; } }
    
    public ShadowComponent ShadowManager;
    public InvestigateComponent Investigate;
    public Transform Container;

    public bool AllowPetDisengage;
    [Range(0, 100)]
    public float MinDisengageTime;
    [Range(0, 100)]
    public float MaxDisengageTime;

    public bool SnappedToStack { get; set; }
    /// <summary>
    /// The transform that positioning and saving act on: the override when one is assigned, else
    /// this object's own GameObject.
    /// </summary>
    public GameObject MoveTarget { get { return MoveTargetOverride != null ? MoveTargetOverride : gameObject; } }
    public Vector3 ColliderExtents { get; private set; }
    public bool Stackable { get; private set; }
    public HabitatStackable StackComponent { get; private set; }
    public virtual bool Engageable { get { return false; } }

    private Vector3 _dragVelocity;
    public bool IsIntercepted { get { return _interceptor != null; } }
    public DragIntercept InterceptedBy { get { return _interceptor; } }
    public EnvObject MyInterceptedObject { get; set; }
    private Renderer[] _sprites;
    private int[] _order;

    /// <summary>
    /// Gives false for non-stackable objects without touching StackComponent, which stays null for
    /// them.
    /// </summary>
    public bool StackTargeted 
    { 
        get
        {
            return Stackable ? StackComponent.Target != null : false; 
        }
    }

    protected EnvironmentMap _map;
    protected DragIntercept[] _myIntercepts;

    /// <summary>
    /// The setter caps y at 2 from above only and clamps x to [-3, 3]; for example (5, -4, 1) is
    /// stored as (3, -4, 1).
    /// </summary>
    public Vector3 DragVelocity
	{
		get { return _dragVelocity; }
		set
		{
            _dragVelocity = value;
            
            if (_dragVelocity.y > 2f)
                _dragVelocity.y = 2f;

            if (_dragVelocity.x > 3f)
                _dragVelocity.x = 3f;
            else if (_dragVelocity.x < -3f)
                _dragVelocity.x = -3f;
		}
	}

    /// <summary>
    /// True for PetDrag and any type derived from it.
    /// </summary>
    public bool IsPet
    {
        get
        {
            if(this is PetDrag)
                return true;
            return false;
        }
    }
    private DragIntercept _interceptor;
    /// <summary>
    /// Pending auto-disengage timer from Engage; it is killed and nulled before a new one starts,
    /// so each object runs at most one.
    /// </summary>
    private Red.RedTween.Set _disengageWaitAnim;
    protected SpawnSet _spawnSet;

    // Use this for initialization
    protected virtual void Start()
    {
    }

    /// <summary>
    /// The order matters: sprites and _map must be set before UpdateSpriteOrder, because
    /// SetSpriteOrder reads the per-renderer offsets and the map's back-wall depth.
    /// </summary>
    public virtual void Initialize(EnvironmentMap map)
    {
        ShadowManager.Initialize();

        if (SpriteOrderManager)
            LoadSprites(false);

        if (Collider != null)
            ColliderExtents = Collider.bounds.extents;

        StackComponent = gameObject.GetComponentInChildren<HabitatStackable>();
        if(StackComponent != null)
        {
            Stackable = true;
        }

        _myIntercepts = gameObject.GetComponentsInChildren<DragIntercept>();

        // An empty array lets EnableColliders and DisableColliders loop without a null check.
        if(_myIntercepts == null)
        {
            _myIntercepts = new DragIntercept[0];
        }

        _map = map;
        UpdateSpriteOrder();
		ShadowManager.UpdateShadow(false);

        _map.RegisterEnvObject(this);
	}

    /// <summary>
    /// Unregisters from the map and stops any pending disengage timer, so its callback cannot fire
    /// on a terminated object.
    /// </summary>
    public virtual void Terminate()
    {
        _map.RemoveEnvObject(this);

        if(_disengageWaitAnim != null)
        {
            _disengageWaitAnim.Kill();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
	}

	public virtual void StartDrag (Vector3 position)
	{
	}

	public virtual void Drag(Vector3 position, Vector3 delta)
	{
    }

    public virtual void EndDrag (Vector3 position)
	{
	}

    /// <summary>
    /// Looks up an InvestigateComponent on this GameObject itself, not the Investigate field, and
    /// aims the investigation at MoveTarget.
    /// </summary>
    public virtual void EndDrop()
    {
        Debug.LogWarning("End Drop");
        InvestigateComponent investigateComp = gameObject.GetComponent<InvestigateComponent>();
        if (investigateComp)
        {
            investigateComp.TriggerInvestigate(MoveTarget.transform, null);
        }
    }

    /// <summary>
    /// Hands the character to this object and pauses its own behavior. A non-immediate engage
    /// records the character's drag object as the intercepted object.
    /// </summary>
    public virtual void Engage(Character character, bool immediate)
    {
        character.EngagedWithObject = this;
        character.SetBehaviorEnabled(false);
     
        if (immediate == false)
        {
            MyInterceptedObject = character.DragEnvObject;
        }

        if (AllowPetDisengage)
        {
            // A random wait between the two limits, for example 7.3 seconds for limits 5 and 10,
            // after which the object disengages the character non-immediately.
            float disengageWait = UnityEngine.Random.Range(MinDisengageTime, MaxDisengageTime);

            if (_disengageWaitAnim != null)
            {
                _disengageWaitAnim.Kill();
                _disengageWaitAnim = null;
            }

            _disengageWaitAnim = RedTween.CreateSet("Disengage Wait");
            _disengageWaitAnim.Track(0).AddWait(disengageWait, () =>
            {
                _disengageWaitAnim = null;
                this.Disengage(character, false, null);
            });

            _disengageWaitAnim.Play();
        }
    }


    /// <summary>
    /// Forwards unchanged to FinishDisengage.
    /// </summary>
    public virtual void Disengage (Character character, bool immediate, Action endAction)
    {
        FinishDisengage(character, immediate, endAction);
    }

    /// <summary>
    /// Clears the engagement, stops the auto timer, releases the character's drag object from
    /// whatever intercepted it, then restores behavior on a non-immediate disengage and finally
    /// runs endAction.
    /// </summary>
    protected virtual void FinishDisengage(Character character, bool immediate, Action endAction)
    {
        character.EngagedWithObject = null;

        if(_disengageWaitAnim != null)
        {
            _disengageWaitAnim.Kill();
            _disengageWaitAnim = null;
        }

        DragIntercept interceptor = null;
        if (character.DragEnvObject != null )
        {
            if(character.DragEnvObject.IsIntercepted)
            {
                interceptor = character.DragEnvObject.InterceptedBy;

                if(interceptor != null)
                {
                    interceptor.ReleaseObject();
                }
            }
        }

        MyInterceptedObject = null;

        if (!immediate)
        {
            character.SetBehaviorEnabled(true);
        }

        if (endAction != null)
        {
            endAction();
        }
    }

    public virtual void ApplySpawnSettings(string settings)
    {
    }

    /// <summary>
    /// Builds the save record from the container's name, MoveTarget's local position and Euler
    /// angles, an empty string, and the spawn-set membership and name.
    /// </summary>
    public virtual HabitatObjectData GenerateObjectData()
    {
        HabitatObjectData data = new HabitatObjectData(Container.gameObject.name, MoveTarget.transform.localPosition, 
                                 MoveTarget.transform.localEulerAngles, string.Empty, BelongsToSpawnSet, SpawnerSource);
        return data;
    }

    public void UpdateSpriteOrder()
    {
        SetSpriteOrder();
    }

    /// <summary>
    /// Sorting order depends on z, so it is recomputed after each move.
    /// </summary>
    public void SetObjectPosition(Vector3 pos)
    {
        MoveTarget.transform.position = pos;
        SetSpriteOrder();
    }

    public void SetShadowPosition(Vector3 pos)
    {
        ShadowManager.SetShadow(pos);
    }

    public void Setintercepted(DragIntercept interceptor)
    {
        _interceptor = interceptor;
    }

    /// <summary>
    /// Stores each renderer's order relative to the lowest one. For orders 3, 5, 4 the reference is
    /// 3 and the offsets are 0, 2, 1. Inactive children are included; disabled renderers keep an
    /// offset of 0.
    /// </summary>
    public void LoadSprites(bool refresh = false)
    {
        _sprites = gameObject.GetComponentsInChildren<Renderer>(true);

        if (_sprites.Length == 0)
        {
            // With no renderers, sprite ordering is switched off so that SetSpriteOrder returns
            // early from then on.
            SpriteOrderManager = false;
            return;
        }

        _order = new int[_sprites.Length];

        if (_sprites.Length == 1)
        {
            _order[0] = 0;
            return;
        }

        // Find the first sprite that will be the reference point.
        int refOrder = _sprites[0].sortingOrder;
        for (int i = 1; i < _sprites.Length; i++)
        {
            if (refOrder > _sprites[i].sortingOrder && _sprites[i].enabled)
            {
                refOrder = _sprites[i].sortingOrder;
            }
        }

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Reference sprite sorting order = " + refOrder);
        sb.AppendLine("Found the following Sprites:");

        for (int i = 0; i < _sprites.Length; i++)
        {
            if(_sprites[i].enabled == false)
            {
                continue;
            }

            _order[i] = _sprites[i].sortingOrder - refOrder;
            sb.AppendLine("    " + _sprites[i].gameObject.name + " - order: " + _order[i]);
        }

        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Leaves the spawn set first, destroys the container GameObject, then unregisters from the
    /// map.
    /// </summary>
    public void RemoveFromScene()
    {
        if (BelongsToSpawnSet)
        {
            _spawnSet.RemoveObject(this, false);
        }

        Destroy(Container.gameObject);
        Terminate();
    }

    public void SetSpawner(SpawnSet spawnSet)
    {
        _spawnSet = spawnSet;
    }

    /// <summary>
    /// Depth sets the base order. With back wall 10 and z 4, round(30) = 30 becomes 150, and a
    /// renderer with offset 2 and no stack offset gets 152. Objects nearer the back wall get lower
    /// orders and draw behind.
    /// </summary>
    public void SetSpriteOrder()
    {
        if (!SpriteOrderManager || _sprites == null)
            return;

        int backWallSpriteOrder = Mathf.RoundToInt((_map.SpriteSortBackWall - gameObject.transform.position.z) * 5);
        // The extra factor of 5 puts neighbouring rounded depth steps 5 orders apart.
        int spriteOrder = backWallSpriteOrder * 5;
        int stackOrderOffset = this.CalcStackSortOffset();

        for (int i = 0; i < _sprites.Length; i++)
        {
            _sprites[i].sortingOrder = spriteOrder + _order[i] + stackOrderOffset;
        }
    }

    /// <summary>
    /// Gives int.MinValue when there are no renderers; CalcStackSortOffset treats that as no order
    /// because it is not positive.
    /// </summary>
    public int GetMaxSpriteOrder()
    {
        int maxSpriteOrder = int.MinValue;
        for (int i = 0; i < _sprites.Length; i++)
        {
            if (_sprites[i].sortingOrder > maxSpriteOrder)
                maxSpriteOrder = _sprites[i].sortingOrder;
        }
        return maxSpriteOrder;
    }

    /// <summary>
    /// Raises this object above the stack it sits on or targets. With a bottom max order of 150 and
    /// a boot max order of 157, the offset is 8. Otherwise the offset is 0.
    /// </summary>
    private int CalcStackSortOffset()
    {
        int stackOrderOffset = 0;

        if (!Stackable)
        {
            return stackOrderOffset;
        }
        
        // Search for the bot of the stack
		HabitatStackable bot = StackComponent.BotOfStack;
        if (bot == this.StackComponent)
            bot = null;

        HabitatStackable boot = this.StackComponent.Boot;
        if (StackComponent.Target != null)
        {
            bot = this.StackComponent.Target.BotOfStack;
            boot = this.StackComponent.Target;
        }

        int botOrder = 0;
        int bootOrder = 0;
        if (bot != null && bot.Obj != null)
        {
            botOrder = bot.Obj.GetMaxSpriteOrder();
        }

        if (boot != null && boot.Obj != null)
        {
            bootOrder = boot.Obj.GetMaxSpriteOrder();
        }

        if (botOrder > 0 && bootOrder > 0)
        {
            if (bootOrder >= botOrder)
                stackOrderOffset = (bootOrder - botOrder) + 1;    // We negate the botOrder (by subtracting it) since the bot should always be bumped back to the lowest order.
        }

        return stackOrderOffset;
    }

    public void ToggleUnderWater(bool under)
    {
        for(int i = 0; i < _sprites.Length; i++)
        {
        }
    }

    /// <summary>
    /// Switches on the main collider, the stack collider for stackable objects, and every child
    /// drag intercept; DisableColliders does the reverse.
    /// </summary>
    public void EnableColliders()
    {
        this.Collider.enabled = true;

        if(Stackable)
        {
            StackComponent.StackCollider.enabled = true;
        }

        for(int i = 0; i < _myIntercepts.Length; i++)
        {
            _myIntercepts[i].ToggleCollider(true);
        }
    }

    public void DisableColliders()
    {
        this.Collider.enabled = false;

        if (Stackable)
        {
            StackComponent.StackCollider.enabled = false;
        }

        for (int i = 0; i < _myIntercepts.Length; i++)
        {
            _myIntercepts[i].ToggleCollider(false);
        }
    }

    /// <summary>
    /// Walks the Hat links upward from this object and logs at most 10 entries, capped by the
    /// safety counter.
    /// </summary>
    public void PrintStack()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Stack From: " + gameObject.name);

        int safety = 0;
        sb.AppendLine("\nStack according to Stack Components: ");
		for (HabitatStackable top = StackComponent; top != null && safety < 10; top = top.Hat)
        {
            string hatName = top.Hat == null ? "none" : top.Hat.Obj.MoveTarget.name;
            string bootName = top.Boot == null ? "none" : top.Boot.Obj.MoveTarget.name;

            sb.AppendLine(safety + ": Obj - " + top.Obj.MoveTarget.name + " Hat - " + hatName + ", Boot - " + bootName);
            safety++;
        }

        Debug.Log(sb.ToString());
    }
}
