/*
 * Copies the source text component's text into the target every frame while both references are
 * set.
 */
using UnityEngine;
using TMPro;

namespace JalveVio.Core.UI
{
    public class TextMirror : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI source;
        [SerializeField] public TextMeshProUGUI target;

        private void Update()
        {
            if (source != null && target != null)
            {
                target.text = source.text;
            }
        }
    }
}
