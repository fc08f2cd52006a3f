using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the provider's media, less the excluded paths, as one row each. Clicking a row hands its
/// path to the sender's onSelect, which closes the modal; Cancel runs onCancel and closes it. With
/// nothing to list, the empty title and description are shown instead.
/// </summary>
public class Menu_MediaSelectModal : BaseMenu
{
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] TextMeshProUGUI descriptionText;
    [SerializeField] TextMeshProUGUI template;

    private Action onCancel;

    public void Configure(UIEvent_ShowMediaSelectModal showEvent)
    {
        base.Configure();
        onCancel = showEvent.onCancel;

        List<MediaPath> media = showEvent.mediaProvider.GetAllMedia().Where(mediaPath => showEvent.excludedMediaPaths == null || !showEvent.excludedMediaPaths.Contains(mediaPath)).ToList();
        titleText.text = media.Count > 0 ? showEvent.title : showEvent.emptyTitle;
        descriptionText.text = media.Count > 0 ? showEvent.description : showEvent.emptyDescription;

        // The template is active only while it is cloned, so the rows start active and it never
        // shows as a row itself.
        template.gameObject.SetActive(true);
        foreach (MediaPath mediaPath in media)
        {
            TextMeshProUGUI row = Instantiate(template, template.transform.parent);
            row.text = mediaPath.GetName();
            row.GetComponent<Button>().onClick.AddListener(() => showEvent.onSelect?.Invoke(mediaPath));
        }
        template.gameObject.SetActive(false);
    }

    public void Cancel()
    {
        onCancel?.Invoke();
        EventsManager.Instance.SendEvent(new UIEvent_HideMediaSelectModal());
    }
}
