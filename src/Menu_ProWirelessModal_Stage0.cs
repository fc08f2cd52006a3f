/*
 * First wizard stage. Its only action is to hide its transition when the wizard moves on; starting
 * and cancelling it do nothing.
 */
using System;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;

public class Menu_ProWirelessModal_Stage0 : MonoBehaviour, IProWirelessModalStage
{
	[SerializeField] private TweenedTransitionableObject transition;
	private Action onReady;

    public void CancelStage()
    {
        
    }

    public void Configure(Action onReady)
    {
        this.onReady = onReady;
    }

    public void EndStage()
    {
        transition.Hide();
    }

    public void StartStage()
    {
        
    }

}
