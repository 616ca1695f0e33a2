/*
 * Holds the ice cream mini-game high score and merges it with a server copy by keeping the larger
 * value.
 */
using System;
using System.Text;
using UnityEngine;


[Serializable]
public class GamesRecord : BaseRecord {

    [SerializeField]
    private int IceCeamHighScore;
    public override SaveRecordType RecordType { get { return SaveRecordType.Games; } }

    public int GetIceCreamHighScore()
    {
        return IceCeamHighScore;
    }

    /// <summary>
    /// Overwrites unconditionally, even with a lower score, and marks the record dirty.
    /// </summary>
    public void SetIceCreamHighScore(int score)
    {
        IceCeamHighScore = score;
        _dirty = true;
    }

    public override void Merge(BaseRecord serverRecord, out bool serverChanged, out bool localChanged, ref StringBuilder log)
    {
        log.AppendLine("    Merge MiniGames Record:");
        localChanged = false;
        serverChanged = false;

        GamesRecord server = serverRecord as GamesRecord;

        if(server == null) { return;}

        // Example: local 120 and server 150 sets local to 150 and reports localChanged. Local 200
        // and server 150 reports serverChanged. Equal scores change neither.
        if(server.GetIceCreamHighScore() > IceCeamHighScore)
        {
            SetIceCreamHighScore(server.GetIceCreamHighScore());
            localChanged = true;
            log.AppendLine("        Updated Local Ice Cream High Score To:" + server.GetIceCreamHighScore());
        }

        if(server.GetIceCreamHighScore() < IceCeamHighScore)
        {
            serverChanged = true;
            log.AppendLine("        Updated Server Ice Cream High Score To:" + IceCeamHighScore);
            return;
        }
        log.AppendLine("    ----------");
    }


}
