/*
 * Fades a sprite to transparent while scaling its renderer along curve, then destroys the whole
 * GameObject once alpha reaches zero.
 */
using UnityEngine;

public class FadeAndDestroySprite : MonoBehaviour
{
    public SpriteRenderer renderer;
    private Color saveColor;
    private float alpha;
    private float saveAlpha;
    public Transform mask;
    private float scale;
    private float saveScale;

    public AnimationCurve curve;

    // Start is called before the first frame update
    void Start()
    {
        fadeTimer = fadeTime;
        shrinkTimer = shrinkTime;
        alpha = saveAlpha = renderer.color.a;
        saveScale = renderer.transform.localScale.x;
        saveColor = renderer.color;

    }

    private float fadeTimer;
    public float fadeTime = 1;

    private float shrinkTimer;
    public float shrinkTime = 1;




    // Update is called once per frame
    void Update()
    {              

        fadeTimer -= Time.deltaTime;
        // Maps fadeTimer from fadeTime..0 onto saveAlpha..0; with fadeTime 1 and saveAlpha 0.8, a
        // fadeTimer of 0.5 gives an alpha of 0.4.
        alpha = ExtensionMethods.Map(fadeTimer, fadeTime, 0, saveAlpha, 0);

        shrinkTimer -= Time.deltaTime;

        // The curve input falls from 1 toward 0 as shrinkTimer runs down, and goes below 0 if the
        // fade outlasts the shrink.
        float animVal = curve.Evaluate(shrinkTimer / shrinkTime);
        scale = animVal * saveScale;

        renderer.color = new Color(saveColor.r, saveColor.g, saveColor.b, alpha);
        renderer.transform.localScale = new Vector3(scale,scale,scale);

        if (alpha <= 0)
        {
            Destroy(gameObject);
        }

    }
}
