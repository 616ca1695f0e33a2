/*
 * Habitat environment that fills its artwork frames with the user's artwork at initialization,
 * newest first, before the base habitat setup runs. In the editor it also starts loading the pets
 * audio bundle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HabitatJungle_Environment : Habitat_Environment
{
    public EnvArtwork[] ArtworkFrames;

    private List<ArtWorkSaveInfo> _orderedArt = new List<ArtWorkSaveInfo>();

    public override void Initialize()
    {
        Debug.Log("Initializing Habitat Jungle Environment");

        LoadArtwork();
        SetArtworkFrames();

        if(Application.isEditor)
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/pets"));

        base.Initialize();
    }

    public override void Terminate()
    {
        Debug.Log("Terminating Habitat Jungle Environment");
        base.Terminate();
    }

    public override void Enter(Action endAction)
    {
        base.Enter(endAction);
    }

    private void LoadArtwork()
    {
        LinkedList<ArtWorkSaveInfo> orderedArt = Managers.ArtOrganizer.GetArtWorkInfo(true, false);
        _orderedArt = new List<ArtWorkSaveInfo>();

        // Loop the list backwards so we add the most recent files first.
        for(LinkedListNode<ArtWorkSaveInfo> current = orderedArt.Last; current != null; current = current.Previous)
        {
            _orderedArt.Add(current.Value);
        }
    }

    /// <summary>
    /// Frame i shows the i-th newest artwork and surplus frames are hidden; for example, 5 frames
    /// with 3 artworks hides frames 3 and 4. Empty frame slots are skipped.
    /// </summary>
    private void SetArtworkFrames()
    {
        for(int i = 0; i < ArtworkFrames.Length; i++)
        {
            if(ArtworkFrames[i])
            {
                if(i < _orderedArt.Count)
                {
                    ArtworkFrames[i].DisplayArtwork(_orderedArt[i].Thumb);
                    ArtworkFrames[i].gameObject.SetActive(true);
                }
                else
                {
                    ArtworkFrames[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
