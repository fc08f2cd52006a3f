/*
 * Event data for the media select modal. It bundles the provider to list from, the paths to leave
 * out, the texts for the normal and empty cases, and the callbacks for a pick or a cancel.
 */
using System;
using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries what the media select modal lists and says, and what runs on a pick or a cancel.
    /// </summary>
    public class UIEvent_ShowMediaSelectModal : BaseEvent
    {
        public IMediaProvider mediaProvider { get; }
        public List<MediaPath> excludedMediaPaths { get; }
        public Action<MediaPath> onSelect { get; }
        public Action onCancel { get; }
        public string title { get; }
        public string description { get; }
        public string emptyTitle { get; }
        public string emptyDescription { get; }

        /// <summary>
        /// Every argument is stored as given, with no null checks. The list and the delegates are
        /// kept by reference.
        /// </summary>
        public UIEvent_ShowMediaSelectModal(IMediaProvider mediaProvider, List<MediaPath> excludedMediaPaths, Action<MediaPath> onSelect, Action onCancel,
            string title, string description, string emptyTitle, string emptyDescription)
        {
            this.mediaProvider = mediaProvider;
            this.excludedMediaPaths = excludedMediaPaths;
            this.onSelect = onSelect;
            this.onCancel = onCancel;
            this.title = title;
            this.description = description;
            this.emptyTitle = emptyTitle;
            this.emptyDescription = emptyDescription;
        }
    }
}
