/*
 * Animatable contract that gives its driver and creates new tracks and live control maps.
 */
using CalveVan;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public interface IAnimatable
{
    IAnimatableDriver GetAnimatableDriver();
    BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip);
    ILiveControlMap CreateNewControlMap();
}
