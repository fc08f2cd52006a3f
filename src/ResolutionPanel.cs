/*
 * Menu type with no members of its own; all of its behaviour comes from BaseMenu.
 */
using JalveVio.Core.UI;
using UnityEngine;

public class ResolutionPanel : BaseMenu
{

}
