/*
 * Lets a horizontal drag nudge the number in a TMP input field. On each drag event it filters the
 * text, parses it, adds the drag's horizontal pixel delta times deltaMod, and writes the result
 * back, either rounded to an integer or formatted with "F". Ending the drag clears the EventSystem
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Globalization;

namespace JalveVio.Ixdevia.UI
{
    public class TextFieldDragger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public TMP_InputField inputField;
        public float deltaMod = 0.01f;

        public bool roundToInt;

        private float lastMousePosition;


        public void OnBeginDrag(PointerEventData eventData)
        {
            lastMousePosition = Input.mousePosition.x;
        }

        public void OnDrag(PointerEventData eventData)
        {

            if (inputField != null)
            {
                float input = 0;

                string substring = string.Empty;
                // Keeps only digits, dots, the locale's decimal separator and minus signs, so units
                // or labels are dropped before parsing. Text with two dots or an inner minus fails
                // to parse and is left unchanged.
                for (int i = 0; i < inputField.text.Length; i++)
                {
                    if (char.IsNumber(inputField.text[i]) || inputField.text[i] == '.' || inputField.text[i] == '-'
                        || inputField.text[i].ToString() == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        substring += inputField.text[i].ToString();
                    }
                }

                // Parsing uses the current culture; when parsing fails, the text is left unchanged
                // for this event.
                if (float.TryParse(substring, out input))
                {
                    // Example: "12.50 mm" filters to 12.5, and a 30-pixel drag with deltaMod 0.01
                    // gives 12.8. That is written as "12.80" under a culture with two default
                    // decimals, or as "13" with roundToInt.
                    float target = input + (eventData.delta.x * deltaMod);
                    if (roundToInt)
                    {
                        target = Mathf.RoundToInt(target);
                        inputField.text = target.ToString();
                    }
                    else
                    {
                        inputField.text = target.ToString("F");
                    }
                    inputField.Select();
                }

                lastMousePosition = Input.mousePosition.x;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
