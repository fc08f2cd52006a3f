/*
 * Holds inspector-assigned assets for building part views: a model parent, a handle proxy, a
 * material, one model prefab per part kind, a highlight profile and three layer numbers. It has
 * only serialized public fields and no methods.
 */
using HighlightPlus;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class PartSerializationDepot : MonoBehaviour
    {
        [SerializeField]
        public GameObject modelParent;
        [SerializeField]
        public GameObject handleProxy;
        [SerializeField]
        public Material mat;

        [SerializeField]
        public GameObject servoModelPrefab;
        [SerializeField]
        public GameObject stepperModelPrefab;
        [SerializeField]
        public GameObject customMotorModelPrefab;
        [SerializeField]
        public GameObject dynamixelModelPrefab;
        [SerializeField]
        public GameObject jointModelPrefab;
        [SerializeField]
        public GameObject eventModelPrefab;
        [SerializeField]
        public GameObject poseBlendModelPrefab;
        [SerializeField]
        public GameObject ikTargetPrefab;
        [SerializeField]
        public GameObject targetPosePrefab;
        [SerializeField]
        public GameObject poseMixerModelPrefab;
        [SerializeField]
        public GameObject referenceMediaModelPrefab;

        [SerializeField]
        public HighlightProfile highlightProfile;

        /// <summary>
        /// The normal, priority and invisible layer numbers are set in the inspector.
        /// </summary>
        [SerializeField]
        public int normalLayer;
        [SerializeField]
        public int priorityLayer;
        [SerializeField]
        public int invisibleLayer;
    }
}
