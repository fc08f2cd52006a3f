/*
 * Menu class that adds no members of its own to BaseMenuBuilder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class UIMenu_VeilBuilder : BaseMenuBuilder
    {
    }
}
