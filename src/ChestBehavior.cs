/*
 * Public handlers for the chest. EndSpin and OpenLid log the time and forward to the
 * RewardDialog's Reward_Ctrl when that dialog is found. SetToIdle sets the Anim integer to 0 on
 * this object's Animator.
 */
using UnityEngine;

public class ChestBehavior : MonoBehaviour 
{
    public void EndSpin()
    {
        Debug.Log("PrintEvent: " + Time.time);

        Reward_Ctrl rewardCtrl = Managers.DialogManager.GetDialog<Reward_Ctrl>("RewardDialog");

        if (rewardCtrl != null)
        {
            // Ends the spin first and only then starts the wiggle on the same dialog.
            rewardCtrl.EndSpin();
            rewardCtrl.Wiggle();
        }
    }

    public void SetToIdle()
    {
        Debug.Log("Set To Idle Event: " + Time.time);

        Animator anim = gameObject.GetComponent<Animator>();

        if (anim != null)
        {
            anim.SetInteger("Anim", 0);
        }
    }

    public void OpenLid()
    {
        Debug.Log("PrintEvent: " + Time.time);

        Reward_Ctrl rewardCtrl = Managers.DialogManager.GetDialog<Reward_Ctrl>("RewardDialog");

        if (rewardCtrl != null)
        {
            rewardCtrl.ChestLightBurst();
        }
    }
}
