/*
 * Empty subclass of BaseMenu, so all of its behavior comes from BaseMenu.
 */
using JalveVio.Core.UI;

public class Menu_InputBlock : BaseMenu
{
}
