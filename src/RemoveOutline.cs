using UnityEngine;

public class RemoveOutline : MonoBehaviour
{
    SkinnedMeshRenderer m_Renderer;
    // Start is called before the first frame update
    void Start()
    {
        //Fetch the Renderer from the GameObject
        m_Renderer = GetComponent<SkinnedMeshRenderer>();
        // materials returns a copy, so the changed array is assigned back.
        Material[] materials = m_Renderer.materials;
        materials[2] = null;
        materials[1] = null;
        m_Renderer.materials = materials;
    }
}
