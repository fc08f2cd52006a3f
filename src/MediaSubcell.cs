/*
 * Shows one media path as a list entry: its title, its path text, an icon for its type and, if
 * enabled, a valid or error status. For entries loaded from an asset bundle, the bundle is checked
 * out just long enough to read the name and project details, then released, and editing is hidden.
 * Configure must run first, because every other method reads mediaPath and mediaProvider. The
 * click, delete, path-change and refresh handlers pass their work to the provider, and deletion
 * waits for confirmation in a modal.
 */
using Ixdevia.Builder;
using Crosstales.FB;
using System;
using System.IO;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A subcell for the audio menu to display an audio track and allow user to interact with it
/// </summary>
public class MediaSubcell : MonoBehaviour, IAssetBundleCheckOut {
    [SerializeField]
    protected TextMeshProUGUI titleText = null;
    [SerializeField]
    protected TextMeshProUGUI pathText = null;

    /// <summary>
    /// Both heights are applied to layoutElement only when it is assigned.
    /// </summary>
    [SerializeField]
    protected float errorHeight = 0f;
    [SerializeField]
    protected float okHeight = 0f;
    [SerializeField]
    protected LayoutElement layoutElement = null;

    [SerializeField]
    protected TextMeshProUGUI errorText = null;
    [SerializeField]
    protected GameObject okImage = null;
    [SerializeField]
    protected GameObject errorImage = null;
    /// <summary>
    /// When false, the provider is never asked whether the media is valid, and the status visuals
    /// are left as they are.
    /// </summary>
    [SerializeField]
    protected bool respondToErrorStatus = false;

    [SerializeField]
    private Sprite audioSprite = null;
    [SerializeField]
    private Sprite videoSprite = null;
    [SerializeField]
    private Sprite modelSprite = null;
    [SerializeField]
    private Image iconType = null;
    /// <summary>
    /// For asset-bundle entries, HandleDelete adds an extra sentence to this body text.
    /// </summary>
    [SerializeField]
    protected string deleteWarningHeaderText = string.Empty;
    [SerializeField]
    protected string deleteWarningBodyText = string.Empty;

    [SerializeField]
    protected GameObject editParent = null;
    
    protected MediaPath mediaPath = null;
    protected IMediaProvider mediaProvider = null;
    
    //VIRTUAL METHODS
    public virtual void Configure(MediaPath mediaPath, IMediaProvider mediaProvider, Action<MediaPath> onClick = null) {
        // onClick is optional, and HandleClick does nothing when it is null.
        this.mediaPath = mediaPath;
        this.mediaProvider = mediaProvider;
        this.onClick = onClick;

        UpdateView();
    }

    public virtual void UpdateView() {
        // The asset is loaded by the path from GetPath(true). Component details are used when the
        // asset has them; otherwise the entry falls back to the path's own name and path. The
        // checkout is released right after reading.
        if (mediaPath.assetBundlePath != null) {
            GameObject customModel = StreamingAssetManager.Instance.CheckoutAssetBundle(mediaPath.assetBundlePath, this).LoadAsset<GameObject>(mediaPath.GetPath(true));
            if (customModel != null) {
                ComponentDetailsContainer container = customModel.GetComponent<ComponentDetailsContainer>();
                if (container != null) {
                    titleText.text = container.componentDetails.componentName;
                    pathText.text = container.componentDetails.projectName;
                }
                else {
                    titleText.text = mediaPath.GetName(true);
                    pathText.text = mediaPath.GetPath(false);
                }
            }
            else {
                titleText.text = mediaPath.GetName(true);
                pathText.text = mediaPath.GetPath(false);
            }
            StreamingAssetManager.Instance.RemoveAssetBundleCheckout(mediaPath.assetBundlePath, this);

            if (editParent != null) {
                editParent.SetActive(false);
            }
        }
        else {
            titleText.text = mediaPath.GetName(true);
            pathText.text = mediaPath.GetPath(false);
        }
        
        // PlatformIncompatibleVideo shares the video sprite. Any type not listed here keeps
        // whatever sprite the icon already has.
        if(iconType != null) {
            MediaPath.MediaType mediaType = mediaPath.GetMediaType();
            switch(mediaType) {
                case MediaPath.MediaType.Audio:
                    iconType.sprite = audioSprite;
                    break;
                case MediaPath.MediaType.Video:
                case MediaPath.MediaType.PlatformIncompatibleVideo:
                    iconType.sprite = videoSprite;
                    break;
                case MediaPath.MediaType.Model:
                    iconType.sprite = modelSprite;
                    break;
            }
        }

        // Without a layoutElement, the error text's parent is toggled instead of the height. In
        // the valid branch the error text is hidden in both cases.
        if (respondToErrorStatus) {
            MediaProviderValidMediaResult result = mediaProvider.MediaIsValid(mediaPath);
            if (result.isValid) {
                if (layoutElement != null) {
                    layoutElement.preferredHeight = okHeight;
                    errorText.gameObject.SetActive(false);
                }
                else {
                    errorText.transform.parent.gameObject.SetActive(false);
                }
                errorImage.SetActive(false);
                okImage.SetActive(true);
                errorText.gameObject.SetActive(false);
            }
            else {
                // An invalid result switches to errorHeight and shows the provider's error string.
                if (layoutElement != null) {
                    layoutElement.preferredHeight = errorHeight;
                    errorText.gameObject.SetActive(true);
                }
                else {
                    errorText.transform.parent.gameObject.SetActive(true);
                }
                errorImage.SetActive(true);
                okImage.SetActive(false);

                errorText.text = result.errorString;
            }
        }

        // This final step decides the visibility of the edit controls: hidden for bundle-backed
        // entries and shown for all others.
        if(editParent != null) {
            editParent.SetActive(mediaPath.assetBundlePath == null);
        }
    }


    /// <summary>
    /// This must be called before HandlePathChangeClick, or the file browser receives a null name
    /// and extension list.
    /// </summary>
    public void SetValidExtensions(string validExtensionsName, string[] extensions) {
        this.validExtensionsName = validExtensionsName;
        this.validExtensions = extensions;
    }

    protected string[] validExtensions = null;
    protected string validExtensionsName = null;

    protected Action<MediaPath> onClick = null;

    //Track Listeners
    public virtual void HandleClick() {
        onClick?.Invoke(mediaPath);
    }

    /// <summary>
    /// Nothing is removed until the modal's confirm action runs, and that action asks the provider
    /// to remove the media.
    /// </summary>
    public virtual void HandleDelete() {
        string modalBodyText = deleteWarningBodyText;
        if (mediaPath.assetBundlePath != null) {
            modalBodyText += "\r\n\r\n You will not be able to restore this Bottango media in your project.";
        }

        GenericModalData modalData = new GenericModalData(deleteWarningHeaderText, modalBodyText,
            () => {
                mediaProvider.RemoveMedia(mediaPath, true);
            });
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    public void HandlePathChangeClick() {

        Action<string> returnFilePath = (string returnedPath) => {
            if (returnedPath != string.Empty) {
                mediaProvider.UpdateMediaPath(mediaPath, new MediaPath(returnedPath), true, null);
            }
        };

        FileBrowserSingleton.Instance.OpenFile("Open File", "", "project", new ExtensionFilter(validExtensionsName, validExtensions), returnFilePath);
    }

    /// <summary>
    /// Only valid media is sent back to the provider, with its unchanged path and false. The view
    /// is redrawn either way, so invalid media shows its error.
    /// </summary>
    public void HandleRefresh() {
        MediaProviderValidMediaResult result = mediaProvider.MediaIsValid(mediaPath);
        if (result.isValid) {
            mediaProvider.UpdateMediaPath(mediaPath, mediaPath, false, null);
        }

        UpdateView();
    }

    /// <summary>
    /// MediaMenu calls this after moving the cell to its new key, so the cell renders the new path.
    /// </summary>
    public void UpdatePath(MediaPath path) {
        mediaPath = path;
        UpdateView();
    }
}
