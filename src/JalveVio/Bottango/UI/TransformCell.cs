/*
 * Panel cell that shows and edits a part's home local position, home local rotation and size
 * through nine float input fields, and dims itself while editing is locked. Configure binds each
 * field with a getter, a setter that writes to the part, a factory for a command state, and a
 * function that patches one axis of that state's ending value; position and rotation fields also
 * get a color function. For an articulation joint whose live local transform differs from home on
 * an axis, the position and rotation getters show the live value in expressedColor; otherwise they
 * show the home value in homeColor. HandleEvent locks the cell during joint panel, indication,
 * non-home offset and set-target-pose modes, and keeps it in step with the target's own lock flag.
 */
using DG.Tweening;
using JalveVio.Bottango.Articulation;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class TransformCell : BaseMenu
    {
        public GameObject posOverallParent;

        public StudioFloatInputField posX;
        public StudioFloatInputField posY;
        public StudioFloatInputField posZ;

        public StudioFloatInputField rotX;
        public StudioFloatInputField rotY;
        public StudioFloatInputField rotZ;

        public StudioFloatInputField sizeX;
        public StudioFloatInputField sizeY;
        public StudioFloatInputField sizeZ;

        public GameObject sizeXParent;
        public GameObject sizeYParent;
        public GameObject sizeZParent;
        public GameObject sizeOverallParent;

        public Color homeColor;
        public Color expressedColor;

        public CanvasGroup lockCanvasGroup;

        /// <summary>
        /// The bound part. Configure sets it, and LockInteractivity and RotationAxisForHome read
        /// it.
        /// </summary>
        private Part target;
        /// <summary>
        /// Tracks whether the canvas group is currently faded and blocking input, so lock and
        /// unlock requests act only on a real change.
        /// </summary>
        private bool interactivityLocked;

        /// <summary>
        /// Hides unused size fields, wires every field to the target part, then applies the part's
        /// lock. All size fields are shown first, so a reused cell does not keep what an earlier
        /// call turned off.
        /// </summary>
        public void Configure(Part target)
        {
            // Base menu setup runs first. The lambdas below capture the target parameter, while
            // RotationAxisForHome and LockInteractivity read the field stored on the next line.
            Configure();

            this.target = target;

            int numSizeFields = target.partView.GetNumberOfSizeFields();

            sizeOverallParent.SetActive(true);
            sizeXParent.SetActive(true);
            sizeX.gameObject.SetActive(true);
            sizeYParent.SetActive(true);
            sizeY.gameObject.SetActive(true);
            sizeZParent.SetActive(true);
            sizeZ.gameObject.SetActive(true);

            // Only counts of 0, 1 and 2 hide anything; any other value leaves all three fields
            // visible. For example, 2 hides Z, 1 hides Y and Z, and 0 hides all three and the
            // whole size row.
            if (numSizeFields == 2)
            {
                sizeZParent.SetActive(false);
                sizeZ.gameObject.SetActive(false);
            }
            else if (numSizeFields == 1)
            {
                sizeZParent.SetActive(false);
                sizeZ.gameObject.SetActive(false);

                sizeYParent.SetActive(false);
                sizeY.gameObject.SetActive(false);
            }
            else if (numSizeFields == 0)
            {
                sizeZParent.SetActive(false);
                sizeZ.gameObject.SetActive(false);

                sizeYParent.SetActive(false);
                sizeY.gameObject.SetActive(false);

                sizeXParent.SetActive(false);
                sizeX.gameObject.SetActive(false);

                sizeOverallParent.SetActive(false);
            }

            // IK chains hide the whole position row and skip binding the position fields. Rotation
            // and size are bound for every part.
            if(this.target is IKChain)
            {
                posOverallParent.SetActive(false);
            }
            else
            {
                posOverallParent.SetActive(true);
                // For a joint whose live local x differs from home (per Approximately), the getter
                // returns the live x, so a posed joint shows its current pose. All other parts,
                // and joints at home on x, show HomeLocalPosition.x.
                posX.Configure(
                    () => 
                    {
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.x.Approximately(target.HomeLocalPosition.x))
                        {
                            return target.partView.gameObject.transform.localPosition.x;
                        }
                        return target.HomeLocalPosition.x;
                    },
                    (float f) =>
                    {
                        // The old home position is captured before the write so the event can
                        // carry it. The home rotation passes through unchanged.
                        Vector3 prevPos = target.HomeLocalPosition;

                        Vector3 pos = target.HomeLocalPosition;
                        pos.x = f;

                        target.SetHomeLocalPosition(pos, true);

                        EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, prevPos));
                    },
                    () => new PartHomePositionCommandState(target),
                    (command, f) =>
                    {
                        // Only x of the command's ending position is replaced; y and z keep
                        // whatever the state already holds.
                        Vector3 pos = ((PartHomePositionCommandState)command).endingPosition;
                        pos.x = f;
                        ((PartHomePositionCommandState)command).endingPosition = pos;
                    },
                    () =>
                    {
                        // The color uses the same test as the getter, so the number shown and its
                        // color always agree on whether it is a live pose.
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.x.Approximately(target.HomeLocalPosition.x))
                        {
                            return expressedColor;
                        }
                        return homeColor;
                    }
                    );

                // Same binding as posX, applied to the y component.
                posY.Configure(
                    () => 
                    {
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.y.Approximately(target.HomeLocalPosition.y))
                        {
                            return target.partView.gameObject.transform.localPosition.y;
                        }
                        return target.HomeLocalPosition.y;
                    },
                    (float f) =>
                    {
                        Vector3 prevPos = target.HomeLocalPosition;

                        Vector3 pos = target.HomeLocalPosition;
                        pos.y = f;
                        
                        target.SetHomeLocalPosition(pos, true);
                        
                        EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, prevPos));
                    },
                    () => new PartHomePositionCommandState(target),
                    (command, f) =>
                    {
                        Vector3 pos = ((PartHomePositionCommandState)command).endingPosition;
                        pos.y = f;
                        ((PartHomePositionCommandState)command).endingPosition = pos;
                    },
                    () =>
                    {
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.y.Approximately(target.HomeLocalPosition.y))
                        {
                            return expressedColor;
                        }
                        return homeColor;
                    }
                    );

                // Same binding as posX, applied to the z component.
                posZ.Configure(
                    () => 
                    {
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.z.Approximately(target.HomeLocalPosition.z))
                        {
                            return target.partView.gameObject.transform.localPosition.z;
                        }
                        return target.HomeLocalPosition.z;
                    },
                    (float f) =>
                    {
                        Vector3 prevPos = target.HomeLocalPosition;

                        Vector3 pos = target.HomeLocalPosition;
                        pos.z = f;

                        target.SetHomeLocalPosition(pos, true);

                        EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, target.HomeLocalRotation, prevPos));
                    },
                    () => new PartHomePositionCommandState(target),
                    (command, f) =>
                    {
                        Vector3 pos = ((PartHomePositionCommandState)command).endingPosition;
                        pos.z = f;
                        ((PartHomePositionCommandState)command).endingPosition = pos;
                    },
                    () =>
                    {
                        if (target is ArticulationJoint
                            && !target.partView.gameObject.transform.localPosition.z.Approximately(target.HomeLocalPosition.z))
                        {
                            return expressedColor;
                        }
                        return homeColor;
                    }
                    );
            }

            // The comparison uses Euler x of the live and home rotations. Unity's eulerAngles
            // reports degrees in the 0 to 360 range, so a value set as -10 reads back as 350.
            rotX.Configure(
                () => 
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.x.Approximately(target.HomeLocalRotation.eulerAngles.x))
                    {
                        return target.partView.gameObject.transform.localRotation.eulerAngles.x;
                    }
                    return target.HomeLocalRotation.eulerAngles.x;
                },
                (float f) =>
                {
                    Quaternion prevRot = target.HomeLocalRotation;

                    // The whole rotation is rebuilt from this value plus the text in the other two
                    // fields, using the home value for any axis that shows a live pose. Rebuilding
                    // from the stored quaternion's Euler angles could change
                    // the other axes, since Euler angles are not unique.
                    Quaternion euler = Quaternion.Euler(f, RotationAxisForHome(rotY, 1), RotationAxisForHome(rotZ, 2));

                    target.SetHomeLocalRotation(euler, true);

                    // The event carries the rotation from before the change together with the
                    // current home position.
                    EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, prevRot, target.HomeLocalPosition));
                },
                () => new PartHomeRotationCommandState(target),
                (command, f) =>
                {
                    // Here the other two axes come from the stored ending rotation's Euler
                    // decomposition rather than from the field texts, so they may come back as an
                    // equivalent triple, for example 180, 0, 180 in place of 0, 180, 0.
                    Vector3 dir = ((PartHomeRotationCommandState)command).endingRotation.eulerAngles;
                    dir.x = f;
                    ((PartHomeRotationCommandState)command).endingRotation = Quaternion.Euler(dir);
                },
                () =>
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.x.Approximately(target.HomeLocalRotation.eulerAngles.x))
                    {
                        return expressedColor;
                    }
                    return homeColor;
                }
                );

            rotY.Configure(
                () => 
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.y.Approximately(target.HomeLocalRotation.eulerAngles.y))
                    {
                        return target.partView.gameObject.transform.localRotation.eulerAngles.y;
                    }
                    return target.HomeLocalRotation.eulerAngles.y;
                },
                (float f) =>
                {
                    Quaternion prevRot = target.HomeLocalRotation;

                    // Same rebuild as rotX, with the edited value in the y slot; indices 0 and 2
                    // select the X and Z axes. For example, typing 30 here while rotX shows 10 and
                    // rotZ shows 0 yields Quaternion.Euler(10, 30, 0). If the joint is posed on X,
                    // its home X is used in place of the shown live X.
                    Quaternion euler = Quaternion.Euler(RotationAxisForHome(rotX, 0), f, RotationAxisForHome(rotZ, 2));

                    target.SetHomeLocalRotation(euler, true);

                    EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, prevRot, target.HomeLocalPosition));
                },
                () => new PartHomeRotationCommandState(target),
                (command, f) =>
                {
                    Vector3 dir = ((PartHomeRotationCommandState)command).endingRotation.eulerAngles;
                    dir.y = f;
                    ((PartHomeRotationCommandState)command).endingRotation = Quaternion.Euler(dir);
                },
                () =>
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.y.Approximately(target.HomeLocalRotation.eulerAngles.y))
                    {
                        return expressedColor;
                    }
                    return homeColor;
                }
                );

            rotZ.Configure(
                () => 
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.z.Approximately(target.HomeLocalRotation.eulerAngles.z))
                    {
                        return target.partView.gameObject.transform.localRotation.eulerAngles.z;
                    }
                    return target.HomeLocalRotation.eulerAngles.z;
                },
                (float f) =>
                {
                    Quaternion prevRot = target.HomeLocalRotation;

                    // Same rebuild as rotX, with the edited value in the z slot; indices 0 and 1
                    // select the X and Y axes.
                    Quaternion euler = Quaternion.Euler(RotationAxisForHome(rotX, 0), RotationAxisForHome(rotY, 1), f);

                    target.SetHomeLocalRotation(euler, true);

                    EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(target, prevRot, target.HomeLocalPosition));
                },
                () => new PartHomeRotationCommandState(target),
                (command, f) =>
                {
                    Vector3 dir = ((PartHomeRotationCommandState)command).endingRotation.eulerAngles;
                    dir.z = f;
                    ((PartHomeRotationCommandState)command).endingRotation = Quaternion.Euler(dir);
                },
                () =>
                {
                    if (target is ArticulationJoint
                        && !target.partView.gameObject.transform.localRotation.eulerAngles.z.Approximately(target.HomeLocalRotation.eulerAngles.z))
                    {
                        return expressedColor;
                    }
                    return homeColor;
                }
                );

            // Focusing any rotation field sets paused on the other two, and losing focus clears
            // it. The setters read the other fields' text, so those two fields stay as shown while
            // one axis is edited.
            rotX.OnFocusStart += () =>
            {
                rotY.paused = true;
                rotZ.paused = true;
            };

            rotY.OnFocusStart += () =>
            {
                rotX.paused = true;
                rotZ.paused = true;
            };

            rotZ.OnFocusStart += () =>
            {
                rotX.paused = true;
                rotY.paused = true;
            };

            rotX.OnFocusEnd += () =>
            {
                rotY.paused = false;
                rotZ.paused = false;
            };

            rotY.OnFocusEnd += () =>
            {
                rotX.paused = false;
                rotZ.paused = false;
            };

            rotZ.OnFocusEnd += () =>
            {
                rotX.paused = false;
                rotY.paused = false;
            };

            // Size fields pass no color function and have no live-pose branch: they read and write
            // target.Size directly. Each write replaces the whole vector with one component
            // changed, so a change to X keeps the current Y and Z.
            sizeX.Configure(
                () =>
                {
                    return target.Size.x;
                },
                (float f) =>
                {
                    Vector3 size = target.Size;
                    size.x = f;
                    target.Size = size;
                },
                () => new SizeCommandState(target),
                (command, f) =>
                {
                    Vector3 dir = ((SizeCommandState)command).endingSize;
                    dir.x = f;
                    ((SizeCommandState)command).endingSize = dir;
                });

            sizeY.Configure(
                () =>
                {
                    return target.Size.y;
                },
                (float f) =>
                {
                    Vector3 size = target.Size;
                    size.y = f;
                    target.Size = size;
                },
                () => new SizeCommandState(target),
                (command, f) =>
                {
                    Vector3 dir = ((SizeCommandState)command).endingSize;
                    dir.y = f;
                    ((SizeCommandState)command).endingSize = dir;
                });

            sizeZ.Configure(
                () =>
                {
                    return target.Size.z;
                },
                (float f) =>
                {
                    Vector3 size = target.Size;
                    size.z = f;
                    target.Size = size;
                },
                () => new SizeCommandState(target),
                (command, f) =>
                {
                    Vector3 dir = ((SizeCommandState)command).endingSize;
                    dir.z = f;
                    ((SizeCommandState)command).endingSize = dir;
                });

            // The cell starts out matching the part's own lock. LockInteractivity does nothing
            // when asked for the state it is already in.
            if (target.Locked)
            {
                LockInteractivity(true);
            }
            else
            {
                LockInteractivity(false);
            }
        }

        /// <summary>
        /// Clears every field, including those hidden for this part, such as unused size fields or
        /// the position row of an IK chain.
        /// </summary>
        public void Clear()
        {
            posX.Clear();
            posY.Clear();
            posZ.Clear();

            rotX.Clear();
            rotY.Clear();
            rotZ.Clear();

            sizeX.Clear();
            sizeY.Clear();
            sizeZ.Clear();
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            // The base menu handles the event first. Each mode below locks the cell when it begins
            // and asks to unlock when it ends; LockInteractivity refuses the unlock while the
            // target itself is locked.
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_ShowJointPanel)
            {
                LockInteractivity(true);
            }
            else if (baseEvent is UIEvent_HideJointPanel)
            {
                LockInteractivity(false);
            }
            else if (baseEvent is UIEvent_BeginIndication)
            {
                LockInteractivity(true);
            }
            else if (baseEvent is UIEvent_EndIndication)
            {
                LockInteractivity(false);
            }
            else if (baseEvent is UIEvent_JointSelectedOffsetChanged jointSelectedEvent)
            {
                // Any offset target other than Home counts as an offset edit in progress.
                if (jointSelectedEvent.jointOffsetTarget != ArticulationJoint.OffsetType.Home)
                {
                    LockInteractivity(true);
                }
                else
                {
                    LockInteractivity(false);
                }
            }
            else if (baseEvent is UIEvent_BeginSetTargetPose)
            {
                LockInteractivity(true);
            }
            else if (baseEvent is UIEvent_EndSetTargetPose)
            {
                LockInteractivity(false);
            }
            else if (baseEvent is UIEvent_PartLockChanged partChangedEvent)
            {
                // A lock change on this part locks or unlocks the panel to match the part.
                if (partChangedEvent.part == target)
                {
                    LockInteractivity(target.Locked);
                }
            }
        }

        /// <summary>
        /// Locking fades the group to 0.4 alpha over 0.25 seconds and stops it from taking raycasts
        /// and interaction. Unlocking reverses this back to full alpha. Repeated calls with the
        /// same value start no new tween.
        /// </summary>
        private void LockInteractivity(bool locked)
        {
            if (locked && !interactivityLocked)
            {
                lockCanvasGroup.DOFade(0.4f, 0.25f);
                lockCanvasGroup.blocksRaycasts = false;
                lockCanvasGroup.interactable = false;
                interactivityLocked = true;
            }
            else if (!locked && interactivityLocked)
            {
                // A locked part keeps the cell dimmed even when a mode-ending event asks for an
                // unlock. For example, EndIndication on a locked part leaves the cell at 0.4 alpha
                // with interactivityLocked still true.
                if(target.Locked)
                {
                    return;
                }
                lockCanvasGroup.DOFade(1, 0.25f);
                lockCanvasGroup.blocksRaycasts = true;
                lockCanvasGroup.interactable = true;
                interactivityLocked = false;
            }
        }

        /// <summary>
        /// Supplies the two axes a rotation setter is not editing; axis 0, 1 and 2 index
        /// eulerAngles x, y and z. For example, a joint with home Y 90 posed to live Y 45 shows 45
        /// in rotY, but editing rotX rebuilds the rotation with 90 for Y, so the live pose is never
        /// written into home.
        /// </summary>
        private float RotationAxisForHome(StudioFloatInputField field, int axis)
        {
            // A field showing a live pose is replaced by the home value for that axis.
            if (target is ArticulationJoint
                && !target.partView.gameObject.transform.localRotation.eulerAngles[axis].Approximately(target.HomeLocalRotation.eulerAngles[axis]))
            {
                return target.HomeLocalRotation.eulerAngles[axis];
            }
            // For other parts, and for a joint at home on this axis, the value is the number
            // parsed from that field's text rather than the stored rotation.
            return field.Parse().parsedVal;
        }
    }
}
