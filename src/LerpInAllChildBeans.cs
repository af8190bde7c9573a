/*
 * Moves every transform whose name contains Bean to startDistance along local z. Then, each frame,
 * eases all of them together toward the local origin, stopping once z drops below 1.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class LerpInAllChildBeans : MonoBehaviour
{
    public float startDistance = 10f;
    public float speed = 4;

    public bool bRun = false;

    Vector3 lerpedLocalPos;
    Transform[] beanTransforms;

    void Start()
    {
        lerpedLocalPos = new Vector3(0, 0, startDistance);
        // GetComponentsInChildren also returns this object's own transform, so this object moves
        // too if its name contains Bean.
        beanTransforms = GetComponentsInChildren<Transform>().Where(t => t.name.Contains("Bean")).ToArray();

        foreach (var t in beanTransforms)
        {
            t.localPosition = lerpedLocalPos;
        }
        bRun = true;
    }

    void Update()
    {
        if (bRun)
        {
            // Each frame covers deltaTime times speed of the remaining distance: with speed 4 at
            // 60 fps, that is about 6.7% per frame.
            lerpedLocalPos = Vector3.Lerp(lerpedLocalPos, Vector3.zero, Time.deltaTime * speed);

            foreach (var t in beanTransforms)
            {
                t.localPosition = lerpedLocalPos;
            }
            if (lerpedLocalPos.z < 1f)
            {
                bRun = false;
            }
        }
    }

    /// <summary>
    /// Resumes from the current position, not from startDistance, so after a stop below z 1 the run
    /// ends again after one frame.
    /// </summary>
    public void form()
    {
        bRun = true;
    }
}
