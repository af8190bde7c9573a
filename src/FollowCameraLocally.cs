/*
 * Drives a camera that follows a head transform while looking at the middle of a set of targets.
 * Update reads the raw positions, places the sphere marker at the look-at point, smooths both
 * positions with SmoothDamp and widens the field of view as the targets spread apart. LateUpdate
 * then places the camera in local space, with x scaled, and turns it toward the smoothed point.
 * Start appends tracker and head to the target list, so that list must be assigned in the
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowCameraLocally : MonoBehaviour
{
    public float smoothing = 0.2f;
    public float scaling = 1.0f;
    public Vector3 offset = Vector3.zero;

    public float fieldOfView = 40f;

    public Transform sphere;
    public Transform head;
    public Transform tracker;

    public List<Transform> transformsToLookAt;

    Vector3 smoothedPos;
    Vector3 smoothedLookAtPos;

    Vector3 rawPos;
    Vector3 rawLookAtPos;

    Vector3 refPos;
    Vector3 refLookAtPos;
    Camera cam;

    // Start is called before the first frame update
    void Start()
    {
        smoothedPos = head.transform.position;
        transformsToLookAt.Add(tracker);
        transformsToLookAt.Add(head);
        smoothedLookAtPos = FindCenterOfTransforms(transformsToLookAt);
        refPos = refLookAtPos = Vector3.zero;
        cam = GetComponent<Camera>();
    }

    /// <summary>
    /// Returns the center of the targets' bounding box, moved halfway toward the tracker, plus
    /// offset. For targets spanning x from 0 to 4 with the tracker at x 0, the box center is 2 and
    /// the result is 1 before the offset is added.
    /// </summary>
    public Vector3 FindCenterOfTransforms(List<Transform> transforms)
    {
        Bounds bounds = new Bounds(transforms[0].position, Vector3.zero);

        for (int i = 1; i < transforms.Count; i++)
        {
            bounds.Encapsulate(transforms[i].position);
        }

        return (bounds.center + tracker.position) / 2 + offset;
    }
    /// <summary>
    /// Returns the larger of the box's height and width; depth is ignored.
    /// </summary>
    public float FindSizeOfTransforms(List<Transform> transforms)
    {
        Bounds bounds = new Bounds(transforms[0].position, Vector3.zero);

        for (int i = 1; i < transforms.Count; i++)
        {
            bounds.Encapsulate(transforms[i].position);
        }

        return Mathf.Max(bounds.size.y, bounds.size.x);
    }

    public void addTransformToLookAt(Transform t)
    {
        transformsToLookAt.Add(t);
    }

    void Update()
    {
        rawPos = head.transform.position;
        rawLookAtPos = FindCenterOfTransforms(transformsToLookAt);

        sphere.position = rawLookAtPos;

        smoothedPos = Vector3.SmoothDamp(smoothedPos, rawPos, ref refPos, smoothing);
        smoothedLookAtPos = Vector3.SmoothDamp(smoothedLookAtPos, rawLookAtPos, ref refLookAtPos, smoothing);


        // Uses 20 degrees plus size times fieldOfView, divided by the aspect ratio on portrait
        // screens. A size of 0.5 with fieldOfView 40 gives 40 degrees, and at an aspect of 0.5
        // that becomes 80.
        cam.fieldOfView = (20 + FindSizeOfTransforms(transformsToLookAt) * fieldOfView) / (cam.aspect > 1.0f ? 1.0f : cam.aspect); // not ideal , go check here for explanation: https://math.stackexchange.com/questions/1002292/how-to-calculate-horizontal-fov-dynamically-to-match-target-tree

    }

    private void LateUpdate()
    {
        // Only x is scaled; y and z keep the smoothed head position.
        transform.localPosition = new Vector3(smoothedPos.x * scaling, smoothedPos.y, smoothedPos.z);
        transform.LookAt(smoothedLookAtPos);
    }
}
