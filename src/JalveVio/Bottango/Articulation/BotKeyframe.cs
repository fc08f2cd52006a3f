using System;
using JalveVio.Bottango.UI;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    //May act as a "base" for keyframes used in all different animation tracks,
    //but keyframes used in the motor tracks will be handled by a different 
    //"movement keyframe" type


    [Serializable]
    public abstract class BotKeyframe : ISelectable, IFrameContainer
    {
        /// <summary>
        /// Not serialized, so a deserialized keyframe reads false until Initialize is called after
        /// rebinding.
        /// </summary>
        [NonSerialized]
        protected bool initialized = false;

        public BotAnimationTrack animationTrack;

        /// <summary>The underlying frame of the keyframe</summary>
        private int _frame;

        public abstract ICommandState ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe);

        public abstract BotKeyframe CreateClone(BotAnimationTrack parentTrack);


        /// <summary>
        /// Gets or sets the frame for this keyframe
        /// </summary>
        public int Frame
        {
            get { return _frame; }
            set {
                _frame = value; 
            }
        }

        /// <summary>
        /// Marks this keyframe as initialized, used to rebind elements after Json deserialization
        /// </summary>
        public void Initialize()
        {
            initialized = true;
        }


        /// <summary>
        /// Changes only the stored frame. The track's lookup is not updated; use MoveKeyframe on
        /// the owning track to keep the slot in sync.
        /// </summary>
        public void DirectSetFrame(int newFrame)
        {
            if (newFrame < 0) { newFrame = 0; }
            _frame = newFrame;
        }

    }
}
