/*
 * Spawns NumberOfNPC yellow "@" texts at the origin when the object starts, using a TextMeshPro
 * component when SpawnType is 0 and a legacy TextMesh drawn with TheFont for any other value.
 */
using UnityEngine;


namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType = 0;
        public Font TheFont;
        public int NumberOfNPC = 12;

        void Awake()
        {

        }

        void Start()
        {
            // All objects share the origin position, so they overlap.
            for (int i = 0; i < NumberOfNPC; i++)
            {
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0f, 0f, 0f);
                    TextMeshPro floatingText = go.AddComponent<TextMeshPro>();
                    floatingText.alignment = TextAlignmentOptions.Center;
                    floatingText.fontSize = 96f;
                    floatingText.text = "@";
                    floatingText.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0f, 0f, 0f);
                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // The renderer's shared material is set to the font's material so the text
                    // draws with TheFont's glyph texture; TheFont must be assigned for this
                    // branch, or the access throws.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = "@";
                }

            }
        }
    } // End of Class
} // End of Namespace
