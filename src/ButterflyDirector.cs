/*
 * Owns the landing points and one occupancy flag per point. Start seats butterfly i on landing i.
 * Each tap picks a random free landing, moves the occupancy flags before the flight begins and
 * counts the flight. The butterfly's end callback decrements that count.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class ButterflyDirector : MonoBehaviour
{
    public List<Transform> LandingPoints;
    public List<ButterflyController> Butterflies;
    public EnvSorter Sorter;

    private int _activeCount;
    private List<bool> _occupied = new List<bool>();

    // Use this for initialization
    void Start () {
        // Needs strictly more landings than butterflies so a free spot exists; otherwise _occupied
        // stays empty and no butterfly is initialized.
        if (LandingPoints.Count <= Butterflies.Count) {
            Debug.Log("Butterfly director does not have enough Landing points.");
            return;
        }
		_occupied = new List<bool>();
        for (int i = 0; i < LandingPoints.Count; i++) {
            _occupied.Add (false);
        }
        for (int i = 0; i < Butterflies.Count; i++) {
            Butterflies [i].Initialize (this, i, LandingPoints [i].position);
            _occupied [i] = true;
        }
        _activeCount = 0;
        PrintLandings ();
    }

    // Update is called once per frame
    void Update () {

    }

    public void TapButterfly (ButterflyController butterfly) {
        int randomLanding = AssignLanding ();
        ChangeLanding (butterfly.Location, randomLanding);

        _activeCount++;
        // Location still holds the old landing here, because GoToLanding updates it on the next
        // line.
        Debug.Log ("Butterfly: " + butterfly.gameObject.name + " moving from " + butterfly.Location + " to " + randomLanding);
        PrintLandings ();
        butterfly.GoToLanding (randomLanding, LandingPoints [randomLanding].position, EndFly);
    }

    private void EndFly () {
        _activeCount--;
    }

    private void ChangeLanding (int from, int to) {
        _occupied[from] = false;
        _occupied[to] = true;
    }

    private int AssignLanding () {
        // Exactly LandingPoints.Count - Butterflies.Count slots are free, and the loop picks the
        // open-th of them. Example: 5 landings with butterflies on 0 and 1 give open 0 to 2,
        // choosing landing 2, 3 or 4.
        int open = Random.Range (0, LandingPoints.Count - Butterflies.Count);
        int land = 0;
        for (int i = 0; i < _occupied.Count; i++) {
            if (!_occupied[i]) {
                if (open == 0) {
                    land = i;
                    break;
                }
                open--;
            }
        }
        return land;
    }

    public void PrintLandings () {
        StringBuilder sb = new StringBuilder ();
        for (int i = 0; i < LandingPoints.Count; i++) {
            sb.AppendLine ("Landing: " + i + " = " + (_occupied [i] ? "Occupied" : "Available"));
        }
        Debug.Log ("" + sb);
    }
}
