/*
 * Base scene part that holds the name, home transform, size, color, pivot, visibility and lock
 * state. Setters that affect appearance push the change to the attached PartView when one exists.
 * A part registers with PartDepot and becomes initialized through InitAsNew, or becomes
 * initialized only through InitAsRestored after a load; subclasses use that flag to tell setup
 * from normal edits. Duplication goes through CreateDuplicate and DeepCopyFieldsOntoPart, which
 * can also generate a "Copy" name for the clone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class Part : ISelectable
    {
        #region fields properties
        private string _name = string.Empty;
        public Pivot pivot = Pivot.Center;
        public Vector3 customPivot = default;
        private Quaternion _homeLocalRotation = Quaternion.identity;
        private Vector3 _homeLocalPosition = default;
        protected bool _visible = true;
        protected Vector3 _size = Vector3.one;
        private Color _color = default;

        private ModelInternalPath _modelInternalPath = null;

        /// <summary>
        /// Backing field for the Locked property; the base class only stores it and never checks
        /// it.
        /// </summary>
        protected bool _locked = false;

        /// <summary>
        /// Not serialized. It is set only by InitAsNew and InitAsRestored, so a part that is still
        /// being deserialized or constructed reads false.
        /// </summary>
        [JsonIgnore]
        protected bool initialized = false;

        public Quaternion HomeLocalRotation
        {
            get => _homeLocalRotation;
            set
            {
                _homeLocalRotation = value;
            }                        
        }
        public Vector3 HomeLocalPosition
        {
            get => _homeLocalPosition; 
            set
            {
                _homeLocalPosition = value;
            }
        }

        /// <summary>
        /// Renaming also refreshes the view's label when a view is attached.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                if (partView != null)
                { 
                    partView.UpdateName();
                }
            }
        }

        public virtual bool Visible
        {
            get => _visible; 
            set
            {
                _visible = value;
            }
        }

        /// <summary>
        /// Negative components are stored as their absolute values. For example, (-2, 1, -3)
        /// becomes (2, 1, 3).
        /// </summary>
        public Vector3 Size
        {
            get => _size;
            set
            {
                if (value.x < 0)
                {
                    value.x = Mathf.Abs(value.x);
                }
                if (value.y < 0)
                {
                    value.y = Mathf.Abs(value.y);
                }
                if (value.z < 0)
                {
                    value.z = Mathf.Abs(value.z);
                }
                _size = value;
                if (partView != null)
                {
                    partView.UpdateViewSize();
                }
            } 
        }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                if (partView != null)
                {
                    partView.UpdateColor();
                }
            }
        }

        public ModelInternalPath ModelInternalPath
        {
            get => _modelInternalPath;
            set => _modelInternalPath = value;
        }

        public virtual bool Locked
        {
            get => _locked;
            set => _locked = value;
        }

        #endregion

        #region New Restored Project

        /// <summary>
        /// Sets the home transform, registers the part with PartDepot, and then marks it
        /// initialized.
        /// </summary>
        public virtual void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            HomeLocalRotation = startingHomeLocalRot;
            HomeLocalPosition = startingHomeLocalPos;
            PartDepot.Instance.Register(this);

            initialized = true;
        }

        public virtual void InitAsRestored()
        {
            initialized = true;
        }

        public virtual void OnProjectLoaded()
        {

        }

        #endregion

        [JsonIgnore]
        public PartView partView { get; protected set; }

        /// <summary>
        /// Calls Configure on partView, so a subclass must assign partView before calling this base
        /// method.
        /// </summary>
        public virtual void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            partView.Configure (arguments);
        }

        /// <summary>
        /// The view snaps back to home only when the caller asks for it and a view exists;
        /// otherwise only the stored home changes.
        /// </summary>
        public void SetHomeLocalPosition(Vector3 position, bool updateViewToHome)
        {
            HomeLocalPosition = position;
            if (partView != null & updateViewToHome)
            {
                partView.ResetViewTransformToHomeTransform();
            }
        }

        public void SetHomeLocalRotation(Quaternion rotation, bool updateViewToHome)
        {
            HomeLocalRotation = rotation;
            if (partView != null & updateViewToHome)
            {
                partView.ResetViewTransformToHomeTransform();
            }
        }

        public Part GetParent()
        {
            return PartDepot.Instance.GetPartParent(this);
        }

        /// <summary>
        /// Reads the sibling index from the view transform, so it requires an attached view.
        /// </summary>
        public int GetSiblingIndex()
        {
            return partView.transform.GetSiblingIndex();
        }

        /// <summary>
        /// Gives null in the base class; subclasses that support duplication return a new empty
        /// instance for DeepCopyFieldsOntoPart to fill.
        /// </summary>
        public virtual Part CreateDuplicate()
        {
            return null;
        }

        public virtual bool CanBeParent()
        {
            return true;
        }


        /// <summary>
        /// Returns whether anything was repaired; the base class has nothing to check.
        /// </summary>
        public virtual bool Sanitize(List<Part> allProjectParts, List<BotAnimationClip> projectAnimationClips)
        {
            return false;
        }

        /// <summary>
        /// With rename, trailing digits are stripped. "Servo" gives "Servo Copy", "Servo Copy"
        /// gives "Servo Copy2" because its suffix is empty and does not parse, and "Servo Copy2"
        /// gives "Servo Copy3".
        /// </summary>
        public virtual void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            if (rename)
            {
                char[] numbersArray = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
                string substringName = Name.TrimEnd(numbersArray);

                if (substringName.EndsWith("Copy"))
                {
                    int copyIndex = substringName.LastIndexOf("Copy") + 4;
                    string suffix = Name.Substring(copyIndex);
                    int newCopyIndex = 0;

                    if (int.TryParse(suffix, out newCopyIndex))
                    {
                        newCopyIndex++;
                        clone.Name = substringName + newCopyIndex.ToString();
                    }
                    else
                    {
                        clone.Name = Name + "2";
                    }
                }
                else
                {
                    clone.Name = Name + " Copy";
                }
            }
            else
            {
                clone.Name = Name;
            }
            clone.Color = Color;
            clone.pivot = pivot;
            // A zero custom pivot is not copied, so the clone keeps its own value in that case.
            if(customPivot != Vector3.zero)
            {
                clone.customPivot = customPivot;
            }
            clone.HomeLocalPosition = HomeLocalPosition;
            clone.HomeLocalRotation = HomeLocalRotation;
            clone.Size = Size;
            clone.Visible = Visible;
            clone.ModelInternalPath = ModelInternalPath;
            clone.Locked = Locked;
        }
    }
}
