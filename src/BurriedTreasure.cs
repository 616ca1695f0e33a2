/*
 * A chest that moves one stage per touch: touches one to three play the next closed-chest
 * animation, and the fourth opens the chest with one of five random contents.
 */
using Spine;
using UnityEngine;

public class BurriedTreasure : Touchable
{
    public SpineUtil Anim;

    int _taps;
    public override void Touch(Vector3 position, Vector3 hitPoint)
    {
        _taps++;

        if(_taps == 1)
        {
            Anim.PlayAnimation("chest_2", false);
        }
        else if(_taps == 2)
        {
            Anim.PlayAnimation("chest_3", false);
        }
        else if(_taps == 3)
        {
            Anim.PlayAnimation("chest_4", false);
        }
        else if(_taps == 4)
        {
            RevealTreassure();
        }

        // Only the first four touches shake the chest and play the sound, using sound index _taps
        // - 1 (0 to 3). Later touches still increment _taps but do nothing.
        if(_taps < 5 && Shake && ShakeComponent != null)
        {
            ShakeComponent.Shake();
            if(ActivateSound != SoundId.Unkknown) Managers.SoundManager.PlaySound(ActivateSound, _taps-1, null, transform.position);
        }
    }

    void RevealTreassure()
    {
        // Integer Random.Range excludes the upper bound, which gives 0 to 4, one value for each
        // case.
        int rand = Random.Range(0, 5);

        switch(rand)
        {
            case 0: Anim.PlayAnimation("chestOpen_bird", false); break;
            case 1: Anim.PlayAnimation("chestOpen_fishSkel", false); break;
            case 2: Anim.PlayAnimation("chestOpen_gold", false); break;
            case 3: Anim.PlayAnimation("chestOpen_pearl", false); break;
            case 4: Anim.PlayAnimation("chestOpen_rubbies", false); break;
        }
    }
}
