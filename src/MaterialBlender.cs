using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Script provides methods to change the color of the platforms and background image, gradually
/// </summary>
public class MaterialBlender : MonoBehaviour
{
    public float duration;
    public Material[] inputMaterials;
    public Material outputMaterial;
    GameObject[] tiles;
    MeshRenderer[] tileRenderers;
    Image backgroundRenderer;
    private int step;
    private int stepBackground;
    public Material[] inputBackgroundMaterials;
    private Material tmp; // the material to change it's main color channel to change the background's color

    void Start()
    {
        // Private background material created from the shader by name; every background colour is
        // copied into it.
        tmp = new Material(Shader.Find("Kirnu/Marvelous/LinearGradientBG"));
        tiles = GameObject.FindGameObjectsWithTag("Tile");
        tileRenderers = new MeshRenderer[tiles.Length];
        backgroundRenderer = GameObject.Find("BackgroundImage").GetComponent<Image>();
        // Tiles start blending towards the first colour before the first InvokeRepeating tick.
        outputMaterial.CopyPropertiesFromMaterial(inputMaterials[0]);
        for (int i = 0; i < tiles.Length; i++)
        {
            tileRenderers[i] = tiles[i].GetComponent<MeshRenderer>();
        }
        // Both calls fire at once and then every duration seconds, so colours change together; a
        // duration of zero or less makes InvokeRepeating fail.
        InvokeRepeating("ChangeMaterial", 0f, duration);
        InvokeRepeating("ChangeBackgroundMaterial", 0f, duration);
    }


    void Update()
    {
        // Lerping from the current material by deltaTime/duration each frame moves a shrinking
        // share of the remaining gap, so it eases towards the target rather than arriving in
        // exactly duration seconds.
        backgroundRenderer.material.Lerp(backgroundRenderer.material, tmp, Time.deltaTime / duration);
        for (int i = 0; i < tileRenderers.Length; i++)
        {
            tileRenderers[i].material.Lerp(tileRenderers[i].material, outputMaterial, Time.deltaTime / duration);
        }
    }

    /// <summary>
    /// Method which takes the next platform color and loads it into the MaterialBlender
    /// </summary>
    private void ChangeMaterial()
    {
        outputMaterial.CopyPropertiesFromMaterial(inputMaterials[step]);
        // Wraps to the first material after the last, so the colours cycle without end; an empty
        // array throws on the copy above.
        if (step == inputMaterials.Length - 1)
        {
            step = 0;
        }
        else
        {
            step += 1;
        }
    }

    /// <summary>
    /// Method which changes the color of the background image directly
    /// </summary>
    private void ChangeBackgroundMaterial()
    {
        tmp.CopyPropertiesFromMaterial(inputBackgroundMaterials[stepBackground]);
        if (stepBackground == inputBackgroundMaterials.Length - 1)
        {
            stepBackground = 0;
        }
        else
        {
            stepBackground += 1;
        }
    }
}
