/*
 * Shows the filtered log as a scrolling list of at most maxLogCells pooled cells. It edits
 * LogManager's filter, solo and search state from dropdowns, toggles and a search box. Cells are
 * created once in Configure and then moved between a hidden pool parent and the visible content
 * parent. Any filter or search change triggers a full BuildMessages rebuild, while messages
 * arriving through UIEvent_LogUpdated are appended one at a time. Configure must run first,
 * because it fills the pool and registers for events.
 */
using CalveVan;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;

public class HardwareLogMenu : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// This caps both the pool size and the number of visible rows. BuildMessages shows only the
    /// newest this-many filtered messages.
    /// </summary>
    private const int maxLogCells = 250;

    [SerializeField] private HardwareLogCell driverLogCellTemplate;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject truncatedMessage;
    [SerializeField] private TMP_Dropdown dropdownFilter;
    [SerializeField] private TMP_Dropdown dropdownSolo;

    [SerializeField] private JalveVioToggle toggle_FilterInfo;
    [SerializeField] private JalveVioToggle toggle_FilterIn;
    [SerializeField] private JalveVioToggle toggle_FilterOut;
    [SerializeField] private JalveVioToggle toggle_FilterWarn;
    [SerializeField] private JalveVioToggle toggle_FilterError;
    [SerializeField] private JalveVioToggle toggle_Freeze;

    [SerializeField] private Transform poolParent;

    [SerializeField] GameObject searchClearButton;
    [SerializeField] StudioStringInputField searchInput;

    /// <summary>
    /// Idle cells sit here, parented under poolParent; visible cells are in spawnedObjects. The two
    /// queues together always hold the cells created in Configure.
    /// </summary>
    Queue<HardwareLogCell> pool = new Queue<HardwareLogCell>();

    /// <summary>
    /// Visible cells are kept oldest first, so Dequeue returns the oldest row to recycle.
    /// </summary>
    Queue<HardwareLogCell> spawnedObjects = new Queue<HardwareLogCell>();

    bool lockToBottom = false;

    bool searchClearOutstanding = false;
    public void Configure()
    {
        //add options for nothing selected or everything selected
        dropdownFilter.k_NothingOptionCUSTOM = new TMP_Dropdown.OptionData("No Drivers");
        dropdownFilter.k_EverythingOptionCUSTOM = new TMP_Dropdown.OptionData("All Drivers");
        dropdownFilter.k_MixedOptionCUSTOM = new TMP_Dropdown.OptionData("Some Drivers...");

        // The template is made active while cloning so each clone starts active, then deactivated
        // so the template never shows as a row.
        driverLogCellTemplate.gameObject.SetActive(true);
        for (int i = 0; i < maxLogCells; i++)
        {
            GameObject newCell = Instantiate(driverLogCellTemplate.gameObject, poolParent);
            pool.Enqueue(newCell.GetComponent<HardwareLogCell>());
        }
        driverLogCellTemplate.gameObject.SetActive(false);
        BuildFilterDropdownLists();
        BuildMessages();

        EventsManager.Instance.RegisterResponder(this, true);

        // In a ScrollRect, y = 0 is the bottom, so the view starts at the newest message and
        // locked there.
        scrollRect.normalizedPosition = new Vector2(0f, 0f);
        lockToBottom = true;

        // Getter: a clear requested through HandleSearchClear is applied here, by emptying the
        // query, hiding the button and rebuilding, before the query is returned. Setter: rebuilds
        // only when the text actually changes, and shows the clear button only for a non-empty
        // query.
        searchInput.Configure(() =>
        {
            if (searchClearOutstanding)
            {
                LogManager.Instance.searchQuery = string.Empty;
                searchClearOutstanding = false;
                searchClearButton.SetActive(false);
                BuildMessages();
            }

            return LogManager.Instance.searchQuery;
        },
 
      (s) =>
      {
          if (s != LogManager.Instance.searchQuery)
          {

              LogManager.Instance.searchQuery = s;
              BuildMessages();
              if (s != string.Empty && s != null)
              {
                  searchClearButton.SetActive(true);
              }
              else
                  searchClearButton.SetActive(false);
          }
      },
      () =>
      {
          return null;
      },
      (commandState, str) =>
      {

      },
      null);

        searchInput.onlySetOnFocusEnd = true;
    }

    void BuildMessages()
    {
        // Every visible cell goes back to the pool before repopulating, so each cell is only ever
        // in one queue.
        while (spawnedObjects.TryDequeue(out HardwareLogCell logCell))
        {
            logCell.transform.SetParent(poolParent);
            pool.Enqueue(logCell);
        }

        //truncate old messages so infinite log can't exist
        int startOfMessages = 0;

        List<LogMessage> messages = LogManager.Instance.FilteredLogMessages;

        // Example: with 1000 filtered messages, startOfMessages is 750, so indices 750–999 are
        // shown and the truncation notice is turned on.
        if (messages.Count > maxLogCells)
        {
            startOfMessages = messages.Count - maxLogCells;

            truncatedMessage.SetActive(true);
        }
        else
        {
            truncatedMessage.SetActive(false);
        }
        for (int i = startOfMessages; i < messages.Count; i++)
        {
            AddCell(messages[i]);
        }
        driverLogCellTemplate.gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        // Unregisters only if the events manager still exists.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    #region Dropdowns

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_LogUpdated eventLogUpdated:
                // Messages hidden by the current filters are dropped here. Others are appended
                // without a rebuild, and AddCell recycles the oldest visible row once the cap is
                // reached.
                if (LogManager.Instance.MessageIsFilteredOut(eventLogUpdated.newMessage))
                    return;

                driverLogCellTemplate.gameObject.SetActive(true);
                AddCell(eventLogUpdated.newMessage);
                driverLogCellTemplate.gameObject.SetActive(false);
                break;
            // Controller changes rebuild only the dropdowns; rows already showing keep their
            // labels until the next BuildMessages.
            case UIEvent_ControllerCreated eventDriverMenuCreated:
                BuildFilterDropdownLists();
                break;
            case UIEvent_ControllerDestroyed eventControllerDestroyed:
                BuildFilterDropdownLists();
                break;
            case UIEvent_ControllerNameChanged eventControllerNameChanged:
                BuildFilterDropdownLists();
                break;
        }
    }

    public void HandleSearchClear()
    {
        searchClearOutstanding = true;
    }

    /// <summary>
    /// In the filter dropdown, option 0 is "System" and options 1..n are controllers. The solo
    /// dropdown adds "None" at the front, so controller i is filter index i+1 and solo index i+2.
    /// At most 30 controllers are listed, which keeps filter indices inside the 32-bit bitfield.
    /// Example: system shown and controllers 0 and 2 unfiltered give indices {0,1,3}, bitfield 11.
    /// </summary>
    void BuildFilterDropdownLists()
    {

        dropdownFilter.ClearOptions();
        dropdownSolo.ClearOptions();


        List<string> filterOptions = new List<string>();
        filterOptions.Add("System");

        List<int> activeFilterIndices = new List<int>();

        int soloIndex = 0;

        if (!LogManager.Instance.systemFilteredOut)
        {
            activeFilterIndices.Add(0);
        }

        if (LogManager.Instance.systemSoloed)
        {
            soloIndex = 1;
        }


        List<SerialController> drivers = SerialCommsManager.Instance.GetAllControllers();
        for (int i = 0; i < drivers.Count; i++)
        {
            if (i >= 30)
                break;

            filterOptions.Add(drivers[i].Name);


            if (LogManager.Instance.NonFilterControllers.Contains(drivers[i]))
            {
                activeFilterIndices.Add(i + 1);
            }
            if (LogManager.Instance.soloedController == drivers[i])
            {
                soloIndex = i + 2;
            }
        }

        dropdownFilter.AddOptions(filterOptions);

        filterOptions.Insert(0, "None");
        dropdownSolo.AddOptions(filterOptions);

        dropdownFilter.SetValueWithoutNotify(ToBitfield(activeFilterIndices));
        dropdownSolo.SetValueWithoutNotify(soloIndex);
    }

    /// <summary>
    /// The dropdown value is the bitfield written by BuildFilterDropdownLists: bit 0 is system and
    /// bit k is controller k-1. Example: value 5 (binary 101) shows system and controller 1, and
    /// every other controller, including any not listed, is filtered out.
    /// </summary>
    public void OnFilteredControllersDropdownChanged(int value)
    {
        // Convert the bitfield back into a list of indices
        List<int> selectedIndices = FromBitfield(value);

        List<SerialController> filteredOutControllers = new List<SerialController>();

        List<SerialController> controllers = SerialCommsManager.Instance.GetAllControllers();

        List<SerialController> nonFilteredOutControllers = new List<SerialController>();

        //Index 0 is "System" – toggling this filters/unfilters system messages.
        if (selectedIndices.Contains(0))
        {
            LogManager.Instance.systemFilteredOut = false;
        }
        else
        {
            LogManager.Instance.systemFilteredOut = true;
        }

        //Index 1..(drivers.Count + 1) correspond to your drivers in the same order as you added them.
        foreach (int index in selectedIndices)
        {
            if (index == 0)
                continue;
            // This skips bits whose option has no controller at that position in the current list.
            if (index - 1 < controllers.Count)
            {
                nonFilteredOutControllers.Add(controllers[index - 1]);
            }
        }

        //Figure out which controllers are NOT selected (thus filtered out).
        foreach (var controller in controllers)
        {
            if (!nonFilteredOutControllers.Contains(controller))
            {
                filteredOutControllers.Add(controller);
            }
        }

        LogManager.Instance.filteredOutControllers = filteredOutControllers;
        BuildMessages();
    }

    /// <summary>
    /// Only one solo is active at a time. Choosing the entry that is already soloed turns the solo
    /// off and shows "None" without firing this handler again. Solo changes never rebuild; they
    /// only change the dimming of visible rows.
    /// </summary>
    public void OnSoloedControllersDropdownChanged(int value)
    {
        var controllers = SerialCommsManager.Instance.GetAllControllers();

        // If index==0 => "None" => no solo
        if (value == 0)
        {
            LogManager.Instance.systemSoloed = false;
            LogManager.Instance.soloedController = null;

        }
        // If index==1 => "System" => if system was already soloed, unsolo; otherwise, solo system
        else if (value == 1)
        {
            LogManager.Instance.systemSoloed = !LogManager.Instance.systemSoloed;
            LogManager.Instance.soloedController = null;//only one solo at once

            if (!LogManager.Instance.systemSoloed)
            {
                dropdownSolo.SetValueWithoutNotify(0);
            }
        }
        // Index >= 2 => controllers
        // It's disjoint, so if this controller is already soloed, unsolo it. Otherwise, set it as soloed and unsoloSystem
        else if (value - 2 >= 0 && value - 2 < controllers.Count)
        {
            LogManager.Instance.systemSoloed = false;

            var selectedController = controllers[value - 2];

            if (LogManager.Instance.soloedController == selectedController)
            {
                LogManager.Instance.soloedController = null;
                dropdownSolo.SetValueWithoutNotify(0);
            }
            else
            {
                LogManager.Instance.soloedController = selectedController;
            }

        }
        //Fallback to none
        else
        {
            LogManager.Instance.systemSoloed = false;
            LogManager.Instance.soloedController = null;
        }

        // Solo only changes row alpha, so re-applying it to the visible cells is enough.
        foreach (var cell in spawnedObjects.ToList())
        {
            UpdateSolo(cell);
        }
    }

    /// <summary>
    /// Indices outside 0–31 are skipped because C# masks the shift count to 5 bits, so 1 &lt;&lt;
    /// 32 would equal 1 and set bit 0.
    /// </summary>
    int ToBitfield(IEnumerable<int> selectedIndices)
    {
        int bitfield = 0;
        foreach (var idx in selectedIndices)
        {
            if (idx >= 0 && idx < 32) // Only handle up to 32 indexes!!!
            {
                bitfield |= (1 << idx);
            }
        }
        return bitfield;
    }

    // Convert bitfield -> list of indices
    List<int> FromBitfield(int bitfield)
    {
        List<int> indices = new List<int>();
        // All 32 bits are scanned, including bit 31, which is the sign bit, so a negative value
        // still decodes.
        for (int i = 0; i < 32; i++)
        {
            if ((bitfield & (1 << i)) != 0)
            {
                indices.Add(i);
            }
        }
        return indices;
    }
    #endregion

    public void ChangeLock(bool locked)
    {
        lockToBottom = locked;
    }

    /// <summary>
    /// A toggle that is on means "show", while the LogManager fields mean "filtered out", hence the
    /// inversion here and in OnEnable.
    /// </summary>
    public void ToggleFilter_Info(bool on)
    {

        LogManager.Instance.filterInfo = !on;

        BuildMessages();
    }

    public void ToggleFilter_In(bool on)
    {
        LogManager.Instance.filterIn = !on;
        BuildMessages();
    }

    public void ToggleFilter_Out(bool on)
    {
        LogManager.Instance.filterOut = !on;
        BuildMessages();
    }

    public void ToggleFilter_Warn(bool on)
    {
        LogManager.Instance.filterWarn = !on;
        BuildMessages();
    }

    public void ToggleFilter_Error(bool on)
    {
        LogManager.Instance.filterError = !on;
        BuildMessages();
    }
  
    public void SaveLog()
    {
        System.Action<string> loadCallback = (string returnedPath) =>
        {

            // An empty path writes nothing. Otherwise the full logMessages list, not only the
            // filtered view, is written with the log frozen, and the finally block unfreezes it.
            // Each message ends with CRLF, and WriteLine adds one more line ending after the last.
            // Exceptions are swallowed.
            if (returnedPath != string.Empty)
            {
                try
                {
                    LogManager.Instance.Freeze(true);
                    System.IO.StreamWriter outfile = new System.IO.StreamWriter(returnedPath, false, System.Text.Encoding.UTF8, 65536); // 64KB buffer
                    StringBuilder builder = new StringBuilder();
                    foreach (LogMessage message in LogManager.Instance.logMessages)
                    {
                        builder.Append(message.ToExportString());
                        builder.Append("\r\n");
                    }
                    outfile.WriteLine(builder);
                    outfile.Close();
                }
                catch
                {
                    LogManager.Instance.Freeze(false);
                }
                finally
                {
                    LogManager.Instance.Freeze(false);
                }

            }

        };

        FileBrowserSingleton.Instance.SaveFile("IxdeviaDriverLog", "txt", loadCallback);

    }

    #region Mouse Scroll
    public void LateUpdate()
    {
        // While locked, the view snaps back to the bottom whenever new rows push it up.
        if(lockToBottom)
        {
            if(scrollRect.normalizedPosition.y > 0.001)
            {
                scrollRect.normalizedPosition = new Vector2(0f, 0f);
            }
        }
    }
    #endregion
    #region Log Cells
    /// <summary>
    /// Once the cap is reached, the oldest visible row is recycled first, so the pool can only be
    /// empty if the counts drift apart; in that case the message is not shown.
    /// </summary>
    public void AddCell(LogMessage message)
    {

        if (spawnedObjects.Count >= maxLogCells)
        {
            HardwareLogCell logCell = spawnedObjects.Dequeue();
            logCell.transform.SetParent(poolParent);
            pool.Enqueue(logCell);
        }

        HardwareLogCell freshCell = null;
        if (!pool.TryDequeue(out freshCell))
        {
            Debug.LogWarning("Empty Pool!");
            return;
        }

        freshCell.transform.SetParent(driverLogCellTemplate.transform.parent);


        freshCell.Configure(message);
        spawnedObjects.Enqueue(freshCell);

        UpdateSolo(freshCell);
    }

    /// <summary>
    /// With no solo active, every row is at full alpha. With system soloed, rows with no context,
    /// or whose controller is no longer listed, stay bright; this is the same rule cells use for
    /// the "system" label. With a controller soloed, only that controller's rows stay bright. All
    /// other rows are dimmed.
    /// </summary>
    void UpdateSolo(HardwareLogCell logCell)
    {
        if (LogManager.Instance.soloedController != null || LogManager.Instance.systemSoloed)
        {
            if (LogManager.Instance.systemSoloed)
            {
                if (logCell.message.context == null || !SerialCommsManager.Instance.GetAllControllers().Contains(logCell.message.context))
                {
                    logCell.SetSoloed(true);
                    return;
                }

            }

            if (logCell.message.context != null && LogManager.Instance.soloedController == logCell.message.context)
            {
                logCell.SetSoloed(true);
                return;
            }

            logCell.SetSoloed(false);
            return;
        }

        logCell.SetSoloed(true);
    }


    public void OnScroll()
    {
        // Scrolling to within 0.001 of the bottom turns the lock back on, and any other position
        // releases it.
        if(scrollRect.normalizedPosition.y <= 0.001f)
        {
            lockToBottom = true;
            return;
        }

        lockToBottom = false;

    }
    #endregion

    #region Clear And Freeze
    public void Clear()
    {
        // LogManager is cleared, and every visible cell is returned to the pool.
        LogManager.Instance.Clear();
        while (spawnedObjects.Count > 0)
        {
            HardwareLogCell logCell = spawnedObjects.Dequeue();
            logCell.transform.SetParent(poolParent);
            pool.Enqueue(logCell);
        }
    }
    public void Freeze(bool on)
    {
        LogManager.Instance.Freeze(on);
    }

    public void OnEnable()
    {
        // Toggle states are read again from LogManager each time the menu is enabled, so changes
        // made elsewhere show up.
        toggle_FilterInfo.SetState(!LogManager.Instance.filterInfo, false);
        toggle_FilterOut.SetState(!LogManager.Instance.filterOut, false);
        toggle_FilterIn.SetState(!LogManager.Instance.filterIn, false);
        toggle_FilterWarn.SetState(!LogManager.Instance.filterWarn, false);
        toggle_FilterError.SetState(!LogManager.Instance.filterError, false);
        toggle_Freeze.SetState(LogManager.Instance.Frozen, false);
        searchClearButton.SetActive((LogManager.Instance.searchQuery != string.Empty));
    }

    #endregion
}
