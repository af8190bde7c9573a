using UnityEngine;

public class RemoveOutline : MonoBehaviour
{
    SkinnedMeshRenderer m_Renderer;
    // Start is called before the first frame update
    void Start()
    {
        //Fetch the Renderer from the GameObject
        m_Renderer = GetComponent<SkinnedMeshRenderer>();
        m_Renderer.materials[2] = null;
        m_Renderer.materials[1] = null;
    }
}
