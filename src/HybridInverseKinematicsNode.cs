using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Solves one IK chain: moves the joints between rootNode and endNode so that endNode reaches
/// targetTransform (and, when constrainEndOrientation is set, takes its rotation). Hinge nodes
/// turn, stretch nodes slide; with enableJointLimits each node is put back inside its limits
/// after every move. Transforms tagged ExcludeFromIK stay in the hierarchy but are not nodes.
/// </summary>
public class HybridInverseKinematicsNode : MonoBehaviour
{
    public const string ExcludeTag = "ExcludeFromIK";

    public IKMode mode = IKMode.PBD;
    public bool solveOnUpdate = true;
    public bool enableJointLimits = true;
    public float jointLimitStrength = 1f;
    public bool useStrictLimits = true;
    public bool constrainEndOrientation = false;
    public bool constrainInGlobalSpace = false;
    public int iterations = 20;
    public float tolerance = 0.0001f;

    public Transform rootNode;
    public Transform endNode;
    public Transform targetTransform;

    public List<HybridIKJoint> nodes = new List<HybridIKJoint>();

    private void Update()
    {
        if (solveOnUpdate)
        {
            UpdateSolver();
        }
    }

    /// <summary>
    /// Puts the nodes back in the pose they had when the chain was built and forgets them.
    /// </summary>
    public void ResetAll()
    {
        foreach (HybridIKJoint node in nodes)
        {
            node.ResetPose();
        }
        nodes.Clear();
    }

    /// <summary>
    /// Builds the nodes from rootNode to endNode, in that order.
    /// </summary>
    public void ProcessChain()
    {
        nodes.Clear();
        if (rootNode == null || endNode == null)
        {
            return;
        }
        List<Transform> path = new List<Transform>();
        for (Transform t = endNode; t != null; t = t.parent)
        {
            if (!t.CompareTag(ExcludeTag))
            {
                path.Add(t);
            }
            if (t == rootNode)
            {
                break;
            }
        }
        path.Reverse();
        foreach (Transform t in path)
        {
            nodes.Add(new HybridIKJoint(t));
        }
    }

    public void UpdateSolver()
    {
        if (nodes.Count < 2 || targetTransform == null)
        {
            return;
        }

        for (int iteration = 0; iteration < iterations; iteration++)
        {
            for (int i = nodes.Count - 2; i >= 0; i--)
            {
                HybridIKJoint node = nodes[i];
                if (node.enableStretch)
                {
                    Slide(node);
                }
                else if (node.HingeLimit != null || !enableJointLimits)
                {
                    Turn(node);
                }
            }
            if ((endNode.position - targetTransform.position).sqrMagnitude <= tolerance * tolerance && !constrainEndOrientation)
            {
                break;
            }
        }
    }

    private void Turn(HybridIKJoint node)
    {
        Transform joint = node.jointTransform;
        Vector3 toEnd = endNode.position - joint.position;
        Vector3 toTarget = targetTransform.position - joint.position;
        if (toEnd.sqrMagnitude > 0f && toTarget.sqrMagnitude > 0f)
        {
            joint.rotation = Quaternion.FromToRotation(toEnd, toTarget) * joint.rotation;
        }
        if (constrainEndOrientation)
        {
            // Half of the rotation still missing at the tip is taken by this joint.
            Quaternion missing = targetTransform.rotation * Quaternion.Inverse(endNode.rotation);
            joint.rotation = Quaternion.Slerp(Quaternion.identity, missing, 0.5f) * joint.rotation;
        }
        ApplyHingeLimit(node);
    }

    private void ApplyHingeLimit(HybridIKJoint node)
    {
        DynamicJointLimitHinge hinge = node.HingeLimit;
        if (!enableJointLimits || hinge == null)
        {
            return;
        }
        Quaternion limited = hinge.Constrain(node.jointTransform.localRotation);
        node.jointTransform.localRotation = useStrictLimits ? limited : Quaternion.Slerp(node.jointTransform.localRotation, limited, jointLimitStrength);
    }

    /// <summary>
    /// Slides the node by the part of the remaining gap that lies along its allowed directions.
    /// </summary>
    private void Slide(HybridIKJoint node)
    {
        Transform joint = node.jointTransform;
        Vector3 gap = targetTransform.position - endNode.position;
        Vector3 localGap = joint.parent != null ? joint.parent.InverseTransformVector(gap) : gap;
        Vector3 offset = joint.localPosition - node.initialLocalPosition + localGap;
        if (enableJointLimits)
        {
            offset = node.stretchLimits.Clamp(offset);
        }
        joint.localPosition = node.initialLocalPosition + offset;
    }
}
