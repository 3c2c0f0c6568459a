/*
 * A component that holds a label name and a list of element strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyApplication {
public class LabelCreator : MonoBehaviour
{
    public string label_name;
    public List<string> label_elems = new List<string>();
}
}
