/*
 * Each frame, copies the gamma vector's x, y and z into the material's _RGamma, _GGamma and
 * _BGamma floats; nothing is sent while no material is set.
 */
using UnityEngine;

public class GammaShader : MonoBehaviour
{
    public Material mat;
    public Vector3 gamma = Vector3.one;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (mat != null)
        {
            mat.SetFloat("_RGamma", gamma.x);
            mat.SetFloat("_GGamma", gamma.y);
            mat.SetFloat("_BGamma", gamma.z);
        }
    }

    /// <summary>
    /// The next Update sends the gamma values to the new material.
    /// </summary>
    internal void SetMaterial(Material new_mat)
    {
        mat = new_mat;
    }

    void OnDestroy()
    {
    }
}
