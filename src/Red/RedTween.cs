/*
 * Drives tweens from one static list of sets that a hidden runner component advances each frame. A
 * Set keeps its tracks in number order and, on each Advance, first counts down its own delay and
 * then advances every track with the same time. A Track hands that time to its current Step, and
 * any time a step has left over when it ends goes straight to the next step, so one frame may
 * finish several steps. A Step reads its start value when it first runs, not when it is added,
 * then writes the eased progress each frame. A set fires its end action once its waited tracks are
 * done and completes once all of its tracks are done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Red
{
    /// <summary>
    /// Tween engine. A Set holds numbered Tracks that run side by side; each Track runs its steps
    /// (moves, scales, rotations, fades, waits, step functions) one after the other. Sets are
    /// advanced every frame by one runner object (made on first use, kept across scenes) with
    /// Time.deltaTime. The static helpers make, start and return a one-step Set.
    /// </summary>
    public class RedTween : MonoBehaviour
    {
        /// <summary>
        /// The one component whose Update advances every set. Unity's == reports a destroyed object
        /// as null, so if the runner is destroyed, the next Play makes a new one.
        /// </summary>
        private static RedTween s_runner;
        /// <summary>
        /// Sets registered by Play and shared by all sets. Kill and Complete remove their own set
        /// from it, so it holds the sets that are playing, paused ones included.
        /// </summary>
        private static readonly List<Set> s_sets = new List<Set>();

        #region Runner

        /// <summary>
        /// Only Play calls this, so sets already in the list stay still after the runner is lost
        /// until some set is played again.
        /// </summary>
        private static void EnsureRunner()
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("RedTween");
                // Without this a scene load would destroy the runner and every listed set would
                // freeze until the next Play.
                DontDestroyOnLoad(go);
                s_runner = go.AddComponent<RedTween>();
            }
        }

        /// <summary>
        /// Time.deltaTime is scaled time, so Time.timeScale slows or pauses every tween alike.
        /// </summary>
        void Update()
        {
            float dt = Time.deltaTime;
            // Copy: a step's callback may start or kill sets.
            Set[] sets = s_sets.ToArray();
            // A set killed by an earlier set's callback during this loop is skipped by the
            // IsPlaying check. A set started during the loop is not in the copy, so it is first
            // advanced next frame (Play has already advanced it by zero).
            for (int i = 0; i < sets.Length; i++)
            {
                if (sets[i].IsPlaying)
                {
                    sets[i].Advance(dt);
                }
            }
            // Kill and Complete already remove their set; this sweep keeps the list down to the
            // sets still playing.
            s_sets.RemoveAll(s => !s.IsPlaying);
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// A new, stopped set; add tracks and call Play. endAction runs when the set has finished.
        /// </summary>
        public static Set CreateSet(string tag = null, Action endAction = null)
        {
            // The set is not registered until Play, so KillTweensWithTag does not reach it before
            // then.
            Set set = new Set(tag);
            set.SetEndAction(endAction);
            return set;
        }

        /// <summary>
        /// Kills every playing set with this tag; their callbacks do not run.
        /// </summary>
        public static void KillTweensWithTag(string tag)
        {
            // Iterates a copy because Kill removes the set from s_sets, and changing a List during
            // foreach throws. Paused sets are still listed and are killed too.
            foreach (Set set in s_sets.ToArray())
            {
                // A null tag matches every playing set made without a tag, so
                // KillTweensWithTag(null) kills all untagged sets.
                if (set.Tag == tag)
                {
                    set.Kill();
                }
            }
        }

        /// <summary>
        /// onComplete is the wait step's own callback, not the set's end action. A time of zero or
        /// less ends the step during Play, so onComplete runs before Wait returns.
        /// </summary>
        public static Set Wait(float time, Action onComplete, string tag = null)
        {
            Set set = CreateSet(tag);
            set.Track(0).AddWait(time, onComplete);
            return set.Play();
        }

        public static Set MoveTo(GameObject target, Vector3 position, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            // Single gives track 0 of a new set; the step is added to it, and Owner leads back to
            // that set so it can be played.
            return Single(delay, tag).AddMoveTo(target, position, time, easeType, onComplete).Owner.Play();
        }

        public static Set LocalMoveTo(GameObject target, Vector3 position, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddLocalMoveTo(target, position, time, easeType, onComplete).Owner.Play();
        }

        public static Set LocalMoveBy(GameObject target, Vector3 delta, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddLocalMoveBy(target, delta, time, easeType, onComplete).Owner.Play();
        }

        public static Set UIMoveBy(RectTransform target, Vector3 delta, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddUIMoveBy(target, delta, time, easeType, onComplete).Owner.Play();
        }

        public static Set ScaleTo(GameObject target, Vector3 scale, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddScaleTo(target, scale, time, easeType, onComplete).Owner.Play();
        }

        /// <summary>
        /// Scales all three axes to the same value, e.g. 2 becomes (2, 2, 2).
        /// </summary>
        public static Set ScaleTo(GameObject target, float scale, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return ScaleTo(target, new Vector3(scale, scale, scale), time, easeType, onComplete, delay, tag);
        }

        public static Set UIFadeTo(Graphic target, float alpha, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddUIFadeTo(target, alpha, time, easeType, onComplete).Owner.Play();
        }

        public static Set UIFadeTo(IEnumerable<Graphic> targets, float alpha, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            // The targets are enumerated when the step starts, not now, so with a delay any change
            // to the collection before then is seen.
            return Single(delay, tag).AddUIFadeTo(targets, alpha, time, easeType, onComplete).Owner.Play();
        }

        public static Set StepFunction(TweenFunction function, float time, EaseType easeType = EaseType.Linear, Action onComplete = null, float delay = 0f, string tag = null)
        {
            return Single(delay, tag).AddStepFunction(function, time, easeType, onComplete).Owner.Play();
        }

        /// <summary>
        /// The delay becomes a leading wait step on track 0 rather than the set's own delay. A
        /// delay of zero or less adds no step.
        /// </summary>
        private static Track Single(float delay, string tag)
        {
            Track track = CreateSet(tag).Track(0);
            if (delay > 0f)
            {
                track.AddWait(delay);
            }
            return track;
        }

        #endregion

        #region Set

        public class Set
        {
            /// <summary>
            /// SortedDictionary makes tracks advance in ascending number order, so in one frame a
            /// lower-numbered track's callbacks run before a higher one's.
            /// </summary>
            private readonly SortedDictionary<int, Track> _tracks = new SortedDictionary<int, Track>();
            private Action _endAction;
            /// <summary>
            /// Ensures the end action runs at most once. Kill sets it without running the end
            /// action, which is how Kill keeps the end action from running.
            /// </summary>
            private bool _endActionDone;
            private bool _paused;
            /// <summary>
            /// Counted down in Advance before any track moves; time left over after it runs out
            /// goes to the tracks in the same frame.
            /// </summary>
            private float _delay;

            public string Tag { get; private set; }

            /// <summary>True from Play until the set finishes or is killed.</summary>
            public bool IsPlaying { get; private set; }

            /// <summary>True once every track has run to its end.</summary>
            public bool IsComplete { get; private set; }

            /// <summary>Playing and not paused.</summary>
            public bool Active
            {
                // Paused sets stay listed and IsPlaying stays true, so Active is the only property
                // that tells them apart.
                get { return IsPlaying && !_paused; }
            }

            /// <summary>How many tracks the set has.</summary>
            public int TrackCount
            {
                get { return _tracks.Count; }
            }

            internal Set(string tag)
            {
                Tag = tag;
            }

            /// <summary>
            /// The track with this number, made on first use. With trackWait the set's end action
            /// waits for this track; when no track asks for it, the end action waits for all of them.
            /// </summary>
            public Track Track(int index = 0, bool trackWait = false)
            {
                Track track;
                // The same number always returns the same track, so calling AddTrack(0) twice adds
                // to one sequence.
                if (!_tracks.TryGetValue(index, out track))
                {
                    track = new Track(this);
                    _tracks.Add(index, track);
                }
                // Waited is only ever switched on, never off, once a track has been asked for with
                // trackWait.
                if (trackWait)
                {
                    track.Waited = true;
                }
                return track;
            }

            /// <summary>
            /// Same as Track: steps added to one number run one after the other.
            /// </summary>
            public Track AddTrack(int index)
            {
                return Track(index);
            }

            /// <summary>
            /// Holds every track back for this long once the set plays.
            /// </summary>
            public Set SetDelay(float delay)
            {
                // Advance holds the tracks whenever _delay is above zero, so calling this on a
                // playing set holds them again from its next Advance.
                _delay = delay;
                return this;
            }

            /// <summary>
            /// Stops advancing where it is until Play is called again.
            /// </summary>
            public void Pause()
            {
                // Advance returns at once while paused; ForceEnd, Kill and KillTweensWithTag still
                // act on a paused set.
                _paused = true;
            }

            public void SetEndAction(Action endAction)
            {
                // Replaces any earlier end action; if the set's end action has already run, the
                // new one never runs.
                _endAction = endAction;
            }

            public Set Play()
            {
                // Clearing the pause first lets Play resume a paused set, even when the rest of
                // Play is skipped.
                _paused = false;
                // A playing set is not registered or advanced again. A completed set never
                // restarts. A killed set is not complete, so Play resumes it from where it
                // stopped, while its end action stays suppressed. Without a delay, the Advance(0f)
                // below runs each first step's start now, so start values are read at Play time
                // and callbacks may run before Play returns.
                if (!IsPlaying && !IsComplete)
                {
                    EnsureRunner();
                    IsPlaying = true;
                    // Keeps the set listed once, so Update never advances it twice in a frame.
                    if (!s_sets.Contains(this))
                    {
                        s_sets.Add(this);
                    }
                    // A set of nothing but zero-length steps finishes at once.
                    Advance(0f);
                }
                return this;
            }

            /// <summary>
            /// Stops where it is; no further callback runs.
            /// </summary>
            public void Kill()
            {
                // Targets stay wherever the set left them, in mid-tween.
                IsPlaying = false;
                // Also makes any later ForceEnd return at once.
                _endActionDone = true;
                s_sets.Remove(this);
            }

            /// <summary>
            /// Jumps every track to the end of its steps (one more pass for a looping track), runs
            /// their callbacks and then the end action.
            /// </summary>
            public void ForceEnd()
            {
                // ForceEnd does nothing once the end action has run, including the case where
                // waited tracks are done while others still run; those tracks are then not
                // finished here. It ignores pause and delay, and works on a set that never played.
                if (IsComplete || _endActionDone)
                {
                    return;
                }
                foreach (Track track in _tracks.Values)
                {
                    // Each remaining step runs its start, final value and onComplete in order,
                    // track by track in number order.
                    track.Finish();
                }
                Complete();
            }

            internal void Advance(float dt)
            {
                if (_paused)
                {
                    return;
                }
                // Example: delay 0.5 with frames of 0.3 — the first frame leaves 0.2 and returns;
                // the second reaches -0.1, so the tracks get 0.1 of that frame.
                if (_delay > 0f)
                {
                    _delay -= dt;
                    if (_delay > 0f)
                    {
                        return;
                    }
                    dt = -_delay;
                    _delay = 0f;
                }

                bool allDone = true;
                // Iterates a copy because a callback may add a track through Track(n), and
                // changing a SortedDictionary during foreach throws; a track added this way waits
                // for the next Advance.
                foreach (Track track in new List<Track>(_tracks.Values))
                {
                    // A callback on an earlier track killed, completed or force-ended the set; the
                    // rest are not advanced.
                    if (!IsPlaying)
                    {
                        return;
                    }
                    track.Advance(dt);
                    // A set with no tracks is all done at once, so playing it runs its end action
                    // and completes in the same call.
                    allDone &= track.IsDone;
                }

                if (!IsPlaying)
                {
                    return;
                }

                // The end action may run before the set completes. Example: track 0 waited with 1
                // s of steps, track 1 with 2 s — the end action runs at 1 s, and Complete at 2 s
                // does not run it again.
                if (!_endActionDone && WaitedTracksDone())
                {
                    _endActionDone = true;
                    if (_endAction != null)
                    {
                        _endAction();
                    }
                }

                if (allDone)
                {
                    Complete();
                }
            }

            /// <summary>
            /// With at least one waited track only the waited ones count; with none, every track
            /// must be done. No tracks at all counts as done.
            /// </summary>
            private bool WaitedTracksDone()
            {
                bool anyWaited = false;
                foreach (Track track in _tracks.Values)
                {
                    if (track.Waited)
                    {
                        anyWaited = true;
                        if (!track.IsDone)
                        {
                            return false;
                        }
                    }
                }
                if (anyWaited)
                {
                    return true;
                }
                foreach (Track track in _tracks.Values)
                {
                    if (!track.IsDone)
                    {
                        return false;
                    }
                }
                return true;
            }

            private void Complete()
            {
                IsPlaying = false;
                // IsComplete is never cleared, which is what keeps Play from restarting the set.
                IsComplete = true;
                s_sets.Remove(this);
                if (!_endActionDone)
                {
                    _endActionDone = true;
                    if (_endAction != null)
                    {
                        _endAction();
                    }
                }
            }
        }

        #endregion

        #region Track

        public class Track
        {
            private readonly List<Step> _steps = new List<Step>();
            /// <summary>
            /// Index of the step being run; equal to the step count at the end of a pass.
            /// </summary>
            private int _current;
            /// <summary>
            /// Zero runs once, a positive count is the total number of passes, a negative one loops
            /// without end.
            /// </summary>
            private int _loops;
            /// <summary>
            /// Passes finished so far; only Advance raises it, and only at the end of a pass.
            /// </summary>
            private int _loopsDone;

            internal Track(Set owner)
            {
                Owner = owner;
            }

            internal Set Owner { get; private set; }
            internal bool Waited { get; set; }

            /// <summary>
            /// A track with a negative loop count never counts as done, so its set never completes
            /// unless ForceEnd or Kill is used. An empty track with a nonzero loop count never
            /// counts as done either, because Advance returns before counting a pass.
            /// </summary>
            internal bool IsDone
            {
                get { return _current >= _steps.Count && (_loops == 0 || (_loops > 0 && _loopsDone >= _loops)); }
            }

            /// <summary>
            /// Runs the steps count times in all (once for 0 or 1), or for ever when negative.
            /// </summary>
            public Track Loop(int count)
            {
                _loops = count;
                return this;
            }

            public Track AddWait(float time, Action onComplete = null)
            {
                // No target and no apply, so the step only uses up time and then runs onComplete.
                return Add(new Step(time, EaseType.Linear, null, null, onComplete));
            }

            public Track AddStepFunction(TweenFunction function, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                // Has no target, so the function is called even when objects it touches are
                // destroyed.
                return Add(new Step(time, easeType, null, t => function(t), onComplete));
            }

            public Track AddMoveTo(GameObject target, Vector3 position, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector3 from = Vector3.zero;
                // The start position is read when the step begins, so moves chain from wherever
                // the last step left the object. In a loop, passes after the first start at the
                // target and do not move.
                return Add(new Step(time, easeType,
                    () => from = target.transform.position,
                    t => target.transform.position = from + (position - from) * t,
                    onComplete, target));
            }

            public Track AddMoveBy(GameObject target, Vector3 delta, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector3 from = Vector3.zero;
                // The start is read anew each pass, so Loop(3) with a delta of (1, 0, 0) moves
                // three units in all.
                return Add(new Step(time, easeType,
                    () => from = target.transform.position,
                    t => target.transform.position = from + delta * t,
                    onComplete, target));
            }

            /// <summary>
            /// Adds the offset to the world position bit by bit, on top of whatever else moves the
            /// object at the same time (another track's move, physics).
            /// </summary>
            public Track AddMoveToModifier(GameObject target, Vector3 offset, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                // The part of the eased progress already added. Example: t goes 0.25 then 0.6, so
                // offset × 0.25 and then offset × 0.35 are added; only these differences touch the
                // position, so other moves are kept. The start resets it for each pass.
                float applied = 0f;
                return Add(new Step(time, easeType,
                    () => applied = 0f,
                    t =>
                    {
                        target.transform.position += offset * (t - applied);
                        applied = t;
                    },
                    onComplete, target));
            }

            public Track AddLocalMoveTo(GameObject target, Vector3 position, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector3 from = Vector3.zero;
                return Add(new Step(time, easeType,
                    () => from = target.transform.localPosition,
                    t => target.transform.localPosition = from + (position - from) * t,
                    onComplete, target));
            }

            public Track AddLocalMoveBy(GameObject target, Vector3 delta, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector3 from = Vector3.zero;
                return Add(new Step(time, easeType,
                    () => from = target.transform.localPosition,
                    t => target.transform.localPosition = from + delta * t,
                    onComplete, target));
            }

            /// <summary>
            /// Moves a UI element's anchored position by delta (z is ignored).
            /// </summary>
            public Track AddUIMoveBy(RectTransform target, Vector3 delta, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector2 from = Vector2.zero;
                // Only x and y are used, since anchoredPosition is two-dimensional.
                Vector2 by = new Vector2(delta.x, delta.y);
                return Add(new Step(time, easeType,
                    () => from = target.anchoredPosition,
                    t => target.anchoredPosition = from + by * t,
                    onComplete, target.gameObject));
            }

            public Track AddScaleTo(GameObject target, Vector3 scale, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Vector3 from = Vector3.zero;
                return Add(new Step(time, easeType,
                    () => from = target.transform.localScale,
                    t => target.transform.localScale = from + (scale - from) * t,
                    onComplete, target));
            }

            public Track AddScaleTo(GameObject target, float scale, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                return AddScaleTo(target, new Vector3(scale, scale, scale), time, easeType, onComplete);
            }

            public Track AddRotateTo(GameObject target, Vector3 eulerAngles, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Quaternion from = Quaternion.identity;
                // The end rotation is fixed when the step is added, and only the orientation
                // counts: a target of (0, 270, 0) is the same orientation as (0, -90, 0).
                Quaternion to = Quaternion.Euler(eulerAngles);
                return Add(new Step(time, easeType,
                    () => from = target.transform.rotation,
                    t => target.transform.rotation = Quaternion.Slerp(from, to, t),
                    onComplete, target));
            }

            public Track AddLocalRotateTo(GameObject target, Vector3 eulerAngles, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                Quaternion from = Quaternion.identity;
                Quaternion to = Quaternion.Euler(eulerAngles);
                return Add(new Step(time, easeType,
                    () => from = target.transform.localRotation,
                    t => target.transform.localRotation = Quaternion.Slerp(from, to, t),
                    onComplete, target));
            }

            public Track AddUIFadeTo(Graphic target, float alpha, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                // No target is given to the step; destroyed graphics are handled inside the fade
                // instead.
                return AddUIFadeTo(new Graphic[] { target }, alpha, time, easeType, onComplete);
            }

            /// <summary>
            /// Fades the alpha of each graphic from its own value at the step's start.
            /// </summary>
            public Track AddUIFadeTo(IEnumerable<Graphic> targets, float alpha, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                // Filled together at the step's start, so graphics[i] and from[i] always belong to
                // the same graphic.
                List<Graphic> graphics = new List<Graphic>();
                List<float> from = new List<float>();
                return Add(new Step(time, easeType,
                    () =>
                    {
                        graphics.Clear();
                        from.Clear();
                        foreach (Graphic g in targets)
                        {
                            // Graphics already destroyed when the step starts are left out.
                            if (g != null)
                            {
                                graphics.Add(g);
                                from.Add(g.color.a);
                            }
                        }
                    },
                    t =>
                    {
                        for (int i = 0; i < graphics.Count; i++)
                        {
                            // Skips graphics destroyed during the fade, so the others go on.
                            if (graphics[i] == null) continue;
                            Color c = graphics[i].color;
                            c.a = from[i] + (alpha - from[i]) * t;
                            graphics[i].color = c;
                        }
                    },
                    onComplete));
            }

            public Track AddSpriteFadeTo(SpriteRenderer target, float alpha, float time, EaseType easeType = EaseType.Linear, Action onComplete = null)
            {
                float from = 0f;
                // Only alpha changes; the other colour channels are read fresh each frame, so
                // changes made elsewhere to them are kept.
                return Add(new Step(time, easeType,
                    () => from = target.color.a,
                    t =>
                    {
                        Color c = target.color;
                        c.a = from + (alpha - from) * t;
                        target.color = c;
                    },
                    onComplete, target.gameObject));
            }

            /// <summary>
            /// Returns the track so step calls can be chained.
            /// </summary>
            private Track Add(Step step)
            {
                _steps.Add(step);
                return this;
            }

            internal void Advance(float dt)
            {
                // Runs as many steps as dt covers. Example: steps of 0.2 and 0.5 with a frame of
                // 0.3 — the first ends with 0.1 left, and the second gets that 0.1 in the same
                // frame.
                while (!IsDone)
                {
                    if (_current >= _steps.Count)
                    {
                        // End of a pass of a looping track: start the next one.
                        if (_steps.Count == 0)
                        {
                            return;
                        }
                        // A pass has ended; Restart below clears each step so its start runs and
                        // reads its start value again.
                        _loopsDone++;
                        if (_loops > 0 && _loopsDone >= _loops)
                        {
                            return;
                        }
                        _current = 0;
                        foreach (Step s in _steps) s.Restart();
                        if (dt <= 0f && _loops < 0)
                        {
                            // An endless loop of zero-length steps would never yield.
                            return;
                        }
                    }

                    Step step = _steps[_current];
                    dt = step.Advance(dt);
                    // The step used all of dt and goes on next frame.
                    if (!step.Done)
                    {
                        return;
                    }
                    // Moves past the step before the check below, so a set resumed later does not
                    // run the finished step again.
                    _current++;
                    // A step's callback killed, completed or force-ended the set.
                    if (!Owner.IsPlaying)
                    {
                        return;
                    }
                }
            }

            internal void Finish()
            {
                // float.MaxValue ends any step in one call. Steps that have not begun run their
                // start first; a step already done only returns.
                while (_current < _steps.Count)
                {
                    _steps[_current].Advance(float.MaxValue);
                    _current++;
                }
                // Zero loops stops further passes, so IsDone holds once the steps are through.
                _loops = 0;
            }
        }

        #endregion

        #region Step

        private class Step
        {
            private readonly float _duration;
            private readonly EaseType _ease;
            private readonly Action _begin;
            private readonly Action<float> _apply;
            private readonly Action _onComplete;
            private readonly GameObject _target;
            /// <summary>
            /// Makes the start action run once per pass; Restart clears it.
            /// </summary>
            private bool _started;
            private float _elapsed;

            public bool Done { get; private set; }

            public Step(float duration, EaseType ease, Action begin, Action<float> apply, Action onComplete, GameObject target = null)
            {
                _duration = duration;
                _ease = ease;
                _begin = begin;
                _apply = apply;
                _onComplete = onComplete;
                _target = target;
            }

            public void Restart()
            {
                _started = false;
                _elapsed = 0f;
                Done = false;
            }

            /// <summary>
            /// Runs the step on by dt and returns the time left over once it has ended. A step
            /// whose object was destroyed ends without touching it.
            /// </summary>
            public float Advance(float dt)
            {
                // A step ends once: a set ended from the step's own end action does not run it
                // again.
                if (Done)
                {
                    return dt;
                }
                // Steps made without a target never count as gone; for the rest, Unity's ==
                // reports a destroyed object as null. When gone, the start and apply are skipped
                // but onComplete still runs, so chained callbacks keep going.
                bool targetGone = ReferenceEquals(_target, null) ? false : _target == null;
                if (!_started)
                {
                    _started = true;
                    if (_begin != null && !targetGone) _begin();
                }

                float left = 0f;
                _elapsed += dt;
                // Example: duration 0.5, elapsed 0.4 and dt 0.3 give elapsed 0.7, so 0.2 is left
                // over and elapsed is clamped to 0.5.
                if (_elapsed >= _duration)
                {
                    left = _elapsed - _duration;
                    _elapsed = _duration;
                    Done = true;
                }

                // A duration of zero gives full progress; a negative duration ends on the first
                // call, as elapsed is at least zero.
                float t = _duration > 0f ? _elapsed / _duration : 1f;
                if (_apply != null && !targetGone)
                {
                    // The last apply gets the curve's value at 1, so the target ends on the
                    // curve's end value.
                    _apply(Done ? Easing.Ease(_ease, 1f) : Easing.Ease(_ease, t));
                }

                // Runs after the final apply, so the callback sees the target at its end value.
                if (Done && _onComplete != null)
                {
                    _onComplete();
                }
                // A step that is not done reports no time left, since it has used all of dt.
                return Done ? left : 0f;
            }
        }

        #endregion
    }
}
