/*
 * Plays an optional one-shot start animation and then the looping animation through a SpineUtil,
 * each at a random speed within SpeedRange. Init passes the draw order on as the depth.
 */
using UnityEngine;

public class SpineEffect : BaseSpawnEffect
{
    public SpineUtil SpineUtil;

    public string StartAnim;

    public string LoopAnim;

    public Vector2 SpeedRange = Vector2.one;

    private void Start()
    {
        if (SpineUtil != null)
            DoStart();
    }

    public override void Init(Vector3 screenPos, int drawOrder)
    {
        SpineUtil.SetDepth(drawOrder);
    }

    private void DoStart()
    {
        // DoLoop is the completion callback, so the loop follows the start animation; with no
        // StartAnim the loop begins at once.
        if (!string.IsNullOrEmpty(StartAnim))
            SpineUtil.PlayAnimation(StartAnim, false, DoLoop, Random.Range(SpeedRange[0], SpeedRange[1]));
        else
            DoLoop();
    }

    private void DoLoop()
    {
        if (!string.IsNullOrEmpty(LoopAnim))
            SpineUtil.PlayAnimation(LoopAnim, true, null, Random.Range(SpeedRange[0], SpeedRange[1]));
    }
}
