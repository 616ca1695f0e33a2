/*
 * Lights a grid of coloured squares across a fixed 36 by 13 unit floor. Start builds the grid from
 * SquareTemplate under Grid, sized by SquareSpacing. Once per _secondsPerCycle, Update lights the
 * same number of random squares in every row with random Colors and turns the rest off.
 * CycleSquares, TurnOffSquares, SetCycleTempo and AutoCycle let other code drive the floor by hand
 * or change its tempo.
 */
using System.Collections.Generic;
using UnityEngine;

public class DanceFloor : MonoBehaviour {

    public GameObject SquareTemplate;
    public List<Color> Colors;

    public Transform Grid;

    [Range( 0.5f, 3f )]
    public float SquareSize;
    [Range( 1f, 6f )]
    public float SquareSpacing;
    [Range( 0f, 1f )]
    public float PercentOn;

    private IntVec2 _size; // In number of squares
    private int SquareCount { get { return _size.x * _size.y; } }

    private float _secondsPerCycle;
    private float _timer;

    private bool _active;

    private readonly Vector2 _floorSize = new Vector2( 36, 13 ); // In Unity Units

    private readonly List<DanceFloorSquare> _squares = new List<DanceFloorSquare>();

    private void Start() {
        SetUpGrid();
        SetCycleTempo( 0.53f );
        // Auto-cycling starts only if a location manager exists when Start runs; AutoCycle can
        // switch it either way later.
        _active = Managers.LocationManager != null;
    }

    private void Update() {
        if( !_active ) {
            return;
        }

        _timer += Time.deltaTime;

        if( _timer >= _secondsPerCycle ) {
            // Subtracting the period instead of zeroing keeps the leftover time, so cycles stay on
            // tempo; at most one cycle runs per frame, even after a long frame.
            _timer -= _secondsPerCycle;
            CycleSquaresInternal();
        }
    }

    private void SetUpGrid() {
        // Example: SquareSpacing 3 gives ceil(36/3) = 12 columns by ceil(13/3) = 5 rows, so 60
        // squares.
        _size = new IntVec2( Mathf.CeilToInt( _floorSize.x / SquareSpacing ),
                             Mathf.CeilToInt( _floorSize.y / SquareSpacing ) );
        for( int i = 0; i < SquareCount; i++ ) {
            GameObject squareGo = Instantiate( SquareTemplate, Grid );
            DanceFloorSquare squareComp = squareGo.GetComponent<DanceFloorSquare>();
            // A skipped square still uses up its index, so each kept square's Index is its grid
            // slot, not its list position; CycleSquaresInternal matches on Index for that reason.
            if( squareComp == null ) {
                continue;
            }

            _squares.Add( squareComp );
            squareComp.Index = i;
            squareComp.transform.localPosition = GetPositionOfIndex( i );
            // Squares start hidden; DanceFloorSquare.TurnOn activates them.
            squareGo.SetActive( false );
            squareGo.transform.localScale = Vector3.one * SquareSize;
        }
    }

    public void SetCycleTempo( float secondsPerCycle ) {
        _secondsPerCycle = secondsPerCycle;
    }

    public void CycleSquares() {
        // Restarting the timer gives a full period before the next automatic cycle.
        _timer = 0;
        CycleSquaresInternal();
    }

    public void TurnOffSquares() {
        for( int i = 0; i < _squares.Count; i++ ) {
            _squares[i].TurnOff();
        }
    }

    public void AutoCycle( bool on ) {
        _active = on;
    }

    private Vector3 GetPositionOfIndex( int i ) {
        Vector3 offset = new Vector3( _floorSize.x * 0.5f, 0, _floorSize.y * 0.5f );
        Vector3 pos = Vector3.zero;
        // Indexes run row by row: with 12 columns and spacing 3, index 13 is column 1, row 1, at
        // (3,0,3), and subtracting the half-floor offset (18,0,6.5) gives (-15,0,-3.5).
        pos.x = ( i % _size.x ) * SquareSpacing;
        pos.z = ( i / _size.x ) * SquareSpacing;
        pos -= offset;
        return pos;
    }

    private void CycleSquaresInternal() {
        int numSquaresOn = Mathf.RoundToInt( SquareCount * PercentOn );
        // numSquaresOn / _size.y is integer division, so it truncates before rounding: 60 squares
        // at PercentOn 0.3 gives 18 on, 18 / 5 = 3 per row, and 15 lit in all.
        int squaresOnPerRow = Mathf.RoundToInt( numSquaresOn / _size.y );

        HashSet<int> indexesToTurnOn = new HashSet<int>();

        for( int x = 0; x < _size.y; x++ ) {
            List<int> rowValues = new List<int>();
            for( int y = 0; y < _size.x; y++ ) {
                int i = ( x * _size.x ) + y;
                rowValues.Add( i );
            }

            // Removing each pick from rowValues keeps the picks within a row distinct.
            for( int n = 0; n < squaresOnPerRow; n++ ) {
                int randomIndex = Random.Range( 0, rowValues.Count );
                indexesToTurnOn.Add( rowValues[randomIndex] );
                rowValues.RemoveAt( randomIndex );
            }
        }

        for( int i = 0; i < _squares.Count; i++ ) {
            // A square that is already lit keeps its old colour, because TurnOn ignores squares
            // that are on.
            if( indexesToTurnOn.Contains( _squares[i].Index ) ) {
                int randomColorIndex = Random.Range( 0, Colors.Count );
                _squares[i].TurnOn( Colors[randomColorIndex] );
            }
            else {
                _squares[i].TurnOff();
            }
        }
    }
}
