/*
 * Lists every input binding of a control map beside the part it drives, grouping the bindings
 * under "Mapping" headers by dimension. Configure sets the part's name and icon, then
 * BuildBindings clones a header template and a binding subcell template for each entry. The whole
 * list is rebuilt from scratch whenever a control-type change event arrives.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_PartAndMappingCell : MonoBehaviour, IEventResponder
    {
        [SerializeField] private TextMeshProUGUI animatableLabel;
        [SerializeField] private SerializedIconProvider iconProvider;
        [SerializeField] private Image animatableIcon;

        [SerializeField] private ControlMapConfiguration_PartAndMappingBindingSubscell bindingTemplate;

        [SerializeField] private TextMeshProUGUI headerTemplate;

        private ILiveControlMap map;
        private List<GameObject> spawnedBindingObjects = new List<GameObject>();
        private List<string> headerStrings = new List<string>();

        public void Configure(ILiveControlMap map)
        {
            this.map = map;

            // Precondition: map.animatable must be an Articulation.Part, or the cast yields null
            // and reading Name throws.
            animatableLabel.text = (map.animatable as Articulation.Part).Name;
            iconProvider.SetIcon(animatableIcon, map.animatable as Articulation.Part);

            BuildBindings();
        }

        /// <summary>
        /// Destroys the previously spawned headers and binding cells first, so repeated calls do
        /// not stack duplicates.
        /// </summary>
        private void BuildBindings()
        {
            //remove the spawned bindings
            foreach(GameObject go in spawnedBindingObjects)
            {
                Destroy(go);
            }
            spawnedBindingObjects = new List<GameObject>();
            headerStrings = new List<string>();

            //turn on the templates so we can clone them
            bindingTemplate.gameObject.SetActive(true);

            //now spawn the configure cells
            ILiveControlMap controlMapToUse = map;

            // The templates are activated before cloning so the clones start active. They are
            // turned off again afterwards so only the clones show.
            bindingTemplate.gameObject.SetActive(true);
            headerTemplate.gameObject.SetActive(true);

            //loop over all the bindings and add them to the UI
            foreach (int index in controlMapToUse.GetAllBindingIndexes(true))
            {
                //check if we need to add a header
                string headerString = map.GetBindingDimensionName(index);
                // A non-empty dimension name gets a leading space, so "X" gives "Mapping X:" while
                // an empty name gives "Mapping:".
                if(headerString != "")
                {
                    headerString = " " + headerString;
                }
                string fullHeaderString = $"Mapping{headerString}:";

                // Each distinct header is spawned once, when its first binding appears. Clones are
                // appended under the templates' parent in creation order, so the header sits
                // directly above that binding.
                if (!headerStrings.Contains(fullHeaderString))
                {
                    headerStrings.Add(fullHeaderString);
                    GameObject header = Instantiate(headerTemplate.gameObject, headerTemplate.transform.parent);
                    header.GetComponent<TextMeshProUGUI>().text = fullHeaderString;
                    spawnedBindingObjects.Add(header);
                }

                GameObject go = Instantiate(bindingTemplate.gameObject, bindingTemplate.transform.parent);
                go.GetComponent<ControlMapConfiguration_PartAndMappingBindingSubscell>().Configure(controlMapToUse, index);
                spawnedBindingObjects.Add(go);
            }

            //turn off the templates again
            bindingTemplate.gameObject.SetActive(false);
            headerTemplate.gameObject.SetActive(false);

            // Registration happens on every rebuild; OnDestroy unregisters if the manager still
            // exists.
            EventsManager.Instance.RegisterResponder(this, true);
        }

        public void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(Core.Events.BaseEvent baseEvent)
        {
            // Rebuilds for any axis named in the event, not only for this cell's map.
            if (baseEvent is UIEvent_ControlMapAxisControlTypeChanged axisControlTypeChangedEvent)
            {
                BuildBindings();
            }
        }

    }
}
