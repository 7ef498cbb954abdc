/*
 * Empty class with no fields or methods.
 */
using Saves;
using UnityEngine;

namespace UI
{
    public class SavesPopup
    {
    }
}
