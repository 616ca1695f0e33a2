/*
 * Moves one popped ball along a random arc from its spawn point. Each frame it slides sideways
 * linearly, lifts by a curve-shaped height and shrinks toward a far scale. It hands itself back to
 * its ColorPopLocation when its flight time ends or it falls back to its start height. The
 * location supplies every range and curve, and the ball freezes while the location is paused.
 */
using UnityEngine;

public class ColorPopBall : MonoBehaviour
{
    public SpriteRenderer Fill;
    public SpriteRenderer Shading;
    
    [EditorReadOnly]
    public Color CurrentColor;
    
    private ColorPopLocation _controller;
    private bool _active;
    private float _time;
    private float _speed;
    private float _totalTime;
    private float _maxHeight;
    private Vector3 _startPos;
    private float _moveX;
    private bool _changedLayer;
    private float _scale = 1f;
    /// <summary>
    /// X is the sorting order before the ball rises past the collector, and Y is the order after.
    /// </summary>
    private Vector2 _collectorLayer = Vector2.zero;

    public void Setup(ColorPopLocation controller, Vector2 sortingOrder)
    {
        _controller = controller;
        if (_controller)
        {
            _active = true;
            _time = 0f;
            _startPos = transform.position;
            _moveX = Random.Range(_controller.BallMoveX.x, _controller.BallMoveX.y);
            // If close to left wall force to move right
            if (transform.position.x < _controller.BallSpawnX.x * 0.5f)
            {
                _moveX = Random.Range(0f, _controller.BallMoveX.y);
            }
            // To close to right wall
            else if (transform.position.x > _controller.BallSpawnX.y * 0.5f)
            {
                _moveX = Random.Range(_controller.BallMoveX.x, 0f);
            }
            // The stored target scale is reached at the end of the flight, while the transform
            // starts at full size.
            _scale = _controller.BallFarScale;
            transform.localScale = Vector3.one;
            _maxHeight = Random.Range(_controller.BallMinMaxHeight.x, _controller.BallMinMaxHeight.y);
            _collectorLayer = sortingOrder;
            _changedLayer = false;
            SetSpriteOrder((int)_collectorLayer.x);
            _speed = Random.Range(_controller.BallSpeed.x, _controller.BallSpeed.y);
            _totalTime = _speed * ((_maxHeight - _startPos.y) / (_controller.BallMinMaxHeight.y - _startPos.y));
        }
        else
        {
            _active = false;
        }
    }

    private void OnDisable()
    {
        _active = false;
    }

    private void Update()
    {
        // _time advances only inside this branch, so a paused controller freezes the ball's flight
        // rather than skipping ahead.
        if (_active && _controller != null && !_controller.IsPaused)
        { 
            float percent = _time / _speed;
            Vector3 pos = transform.position;
            pos.x = _startPos.x + (_moveX * percent);
            // _maxHeight is an offset above the start point scaled by the arc curve, not an
            // absolute height.
            pos.y = _startPos.y + (_maxHeight * _controller.BallAnimateArc.Evaluate(percent));
            transform.position = pos;
            // Scale interpolates from 1 to the far scale. For example, with a far scale of 0.5 at
            // percent 0.5, the ball is at 0.75.
            float scale = 1f - (1f - _scale) * percent;
            transform.localScale = Vector3.one * scale;
            _time += Time.deltaTime;
            if (!_changedLayer)
            {
                // Switches to the collector's sorting order once, the first time the ball climbs
                // above the reference point.
                if (transform.position.y > _controller.CollectorLayerSortPos.position.y)
                {
                    _changedLayer = true;
                    SetSpriteOrder((int) _collectorLayer.y);
                }
            }
            // Time out or falling and hit floor
            if (_time >= _speed || (transform.position.y <= _startPos.y && percent > 0.1f))
            {
                Despawn();
            }
        }
    }

    private void SetSpriteOrder(int layerIndex)
    {
        Fill.sortingOrder = Shading.sortingOrder = layerIndex;
    }

    public void SetColor(Color color)
    {
        CurrentColor = color;
        Fill.color = color;
    }

    private void Despawn()
    {
        if (_controller)
        {
            _controller.DespawnBall(this);
        }
        _active = false;
    }
}
