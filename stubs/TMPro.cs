// Stand-in for TextMeshPro's text component: it holds the text and draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
