/*
 * Keeps a Cinemachine target group framing whole meshes instead of their pivots. For each renderer
 * in the two inspector lists, Start creates eight empty GameObjects and adds each one to the group
 * with weight 1 and radius 0. Every frame, Update moves those eight objects to the corners of the
 * renderer's current world-space bounds, so the group follows the mesh as it moves or changes
 * shape. AddMesh and AddSkinnedMesh can also be called later, but only after Start has created the
 * lists and fetched the group.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

/// <summary>
/// Pairs a renderer with eight marker objects; the array index of each marker matches the sign
/// pattern written in Update.
/// </summary>
public struct MeshRendererWithCorners
{
    public MeshRenderer meshRenderer;
    public GameObject[] corners;

    /// <summary>
    /// Creates the markers as new scene objects named Corner0 to Corner7, not parented to the
    /// renderer, so Update alone sets their positions.
    /// </summary>
    public MeshRendererWithCorners(MeshRenderer renderer)
    {
        meshRenderer = renderer;

        corners = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new GameObject("Corner" + i);
        }
    }
}
/// <summary>
/// Same layout as the MeshRenderer version, for a SkinnedMeshRenderer.
/// </summary>
public struct SkinnedMeshRendererWithCorners
{
    public SkinnedMeshRenderer meshRenderer;
    public GameObject[] corners;

    public SkinnedMeshRendererWithCorners(SkinnedMeshRenderer renderer)
    {
        meshRenderer = renderer;

        corners = new GameObject[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new GameObject("Corner" + i);
        }
    }
}

/// <summary>
/// Start fetches the target group from this same GameObject, and this attribute makes Unity add a
/// group if one is missing.
/// </summary>
[RequireComponent(typeof(CinemachineTargetGroup))]
public class AddCornerTransformsFromMesh : MonoBehaviour
{
    CinemachineTargetGroup cinemachineTargetGroup;
    public List<MeshRenderer> meshRenderers;
    List<MeshRendererWithCorners> meshRenderersWithCorners;
    public List<SkinnedMeshRenderer> skinnedMeshRenderers;
    List<SkinnedMeshRendererWithCorners> skinnedMeshRenderersWithCorners;

    /// <summary>
    /// Both wrapper lists must exist before the Add loops run, because AddMesh and AddSkinnedMesh
    /// append to them. A null inspector list makes its foreach throw.
    /// </summary>
    void Start()
    {
        cinemachineTargetGroup = GetComponent<CinemachineTargetGroup>();
        meshRenderersWithCorners = new List<MeshRendererWithCorners>();
        skinnedMeshRenderersWithCorners = new List<SkinnedMeshRendererWithCorners>();

        foreach (var meshRenderer in meshRenderers)
        {
            AddMesh(meshRenderer);
        }
        foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
        {
            AddSkinnedMesh(skinnedMeshRenderer);
        }
    }

    void Update()
    {
        foreach (var meshRendererWithCorners in meshRenderersWithCorners)
        {
            var bounds = meshRendererWithCorners.meshRenderer.bounds;
            // The index bits choose the signs: bit 2 negates x, bit 1 negates y and bit 0 negates
            // z, so each corner is covered once. With center (0,1,0) and extents (1,2,3), corner 0
            // lands at (1,3,3) and corner 7 at (-1,-1,-3).
            meshRendererWithCorners.corners[0].transform.position = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z);
            meshRendererWithCorners.corners[1].transform.position = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z);
            meshRendererWithCorners.corners[2].transform.position = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z);
            meshRendererWithCorners.corners[3].transform.position = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
            meshRendererWithCorners.corners[4].transform.position = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z);
            meshRendererWithCorners.corners[5].transform.position = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z);
            meshRendererWithCorners.corners[6].transform.position = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z);
            meshRendererWithCorners.corners[7].transform.position = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
        }
        foreach (var skinnedMeshRendererWithCorners in skinnedMeshRenderersWithCorners)
        {
            // Same corner layout as above, read from the skinned renderer's bounds.
            var bounds = skinnedMeshRendererWithCorners.meshRenderer.bounds;
            skinnedMeshRendererWithCorners.corners[0].transform.position = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[1].transform.position = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[2].transform.position = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[3].transform.position = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[4].transform.position = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[5].transform.position = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[6].transform.position = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z);
            skinnedMeshRendererWithCorners.corners[7].transform.position = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
        }
    }

    /// <summary>
    /// Each call adds eight more members to the group, so adding the same renderer twice doubles
    /// its markers and its weight in the framing.
    /// </summary>
    public void AddMesh(MeshRenderer meshRenderer)
    {
        var meshRendererWithCorners = new MeshRendererWithCorners(meshRenderer);
        meshRenderersWithCorners.Add(meshRendererWithCorners);
        foreach (var corner in meshRendererWithCorners.corners)
        {
            // Weight 1 and radius 0 make each marker a plain point; the box the eight points span
            // gives the group its size.
            cinemachineTargetGroup.AddMember(corner.transform, 1, 0);
        }
    }
    public void AddSkinnedMesh(SkinnedMeshRenderer smr)
    {
        var meshRendererWithCorners = new SkinnedMeshRendererWithCorners(smr);
        skinnedMeshRenderersWithCorners.Add(meshRendererWithCorners);
        foreach (var corner in meshRendererWithCorners.corners)
        {
            cinemachineTargetGroup.AddMember(corner.transform, 1, 0);
        }
    }
}
