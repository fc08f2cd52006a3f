/*
 * Empty MonoBehaviour used as the element type of a track cell's spawned subcells.
 */
using UnityEngine;

public class AnimationTrackBaseSubcell : MonoBehaviour {

    

}
