/*
 * Slides a door up to show the robot waiting behind it, and forwards the door's timer to that
 * robot. AddRobot places the robot at the hidden position and clears the timer. Once an opening
 * tween finishes with an active robot, the robot is told it is in front and the door closes after
 * a one-second delay. Setup must run before StartTimer, which asks the location for a random wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Red;

public class ColorBotsDoor : MonoBehaviour
{
    [Header("References:")]
    public GameObject Door;
    public Transform RobotBehindPos;
    public Transform RobotInFrontPos;
    public ColorBotsTimer Timer;
    [EditorReadOnly] public bool IsOpen;
    [EditorReadOnly] public int Index;
    [EditorReadOnly] public ColorBotsRobot Robot;
    ColorBotsLocation _location;
    RedTween.Set _animateDoor;

    [Header("Settings:")]
    public Vector2 AnimateYPos = new Vector2(-.49f, 8.3f);
    public float AnimateTime = .5f;
    public EaseType AnimateEase = EaseType.EaseInOutBack;

    void Start()
    {
        Timer.OnComplete += OnTimerComplete;
    }

    private void OnDestroy()
    {
        Timer.OnComplete -= OnTimerComplete;
        StopAnimatingDoor();
    }

    public void Setup(ColorBotsLocation location)
    {
        _location = location;
    }

    public void Open(float delay = 0)
    {
        Animate(true, true, delay);
    }

    public void Close()
    {
        Animate(false);
    }

    void Animate(bool open, bool animate = true, float delay = 0)
    {
        IsOpen = open;
        // Killing the running tween first keeps two moves from driving the door at once.
        StopAnimatingDoor();
        Vector3 pos = Door.transform.localPosition;
        // AnimateYPos.x is the closed height and .y the open one.
        pos.y = !open ? AnimateYPos.x : AnimateYPos.y;

        if (animate)
        {
            _animateDoor = RedTween.LocalMoveTo(Door, pos, AnimateTime, AnimateEase, OnAnimateDoorDone, delay);
            // The sound waits the same delay as the tween, so both start together.
            StartCoroutine(DelayPlaySound(delay, open ? SoundId.ColorBots_DoorOpen : SoundId.ColorBots_DoorClose));
        }
        else
        {
            Door.transform.localPosition = pos;
        }
    }

    IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    void OnAnimateDoorDone()
    {
        // The close tween also ends here, but IsOpen is then false, which ends the open-then-close
        // chain.
        if (IsOpen && Robot != null && Robot.Active)
        {
            Robot.OnInFrontOfDoor();
            Animate(false, true, 1);
        }
    }

    void StopAnimatingDoor()
    {
        if (_animateDoor != null)
        {
            _animateDoor.Kill();
            _animateDoor = null;
        }
    }

    public void StartTimer()
    {
        Timer.StartTimer(_location.GetRandomRobotWaitTime());
    }

    public void StopTimer()
    {
        Timer.StopTimer();
    }

    public void ResetTimer()
    {
        Timer.Reset();
    }

    void OnTimerComplete()
    {
        // A timer that ends with no active robot does nothing.
        if (Robot != null && Robot.Active)
        {
            Robot.OnTimerEnded();
        }
    }

    public void AddRobot(ColorBotsRobot robot)
    {
        Robot = robot;
        Robot.Door = this;
        Robot.transform.SetParent(transform, false);
        Robot.transform.localPosition = RobotBehindPos.localPosition;
        Robot.transform.localScale = RobotBehindPos.localScale;
        Robot.OnBehindDoor();
        StopTimer();
        ResetTimer();
    }
}
