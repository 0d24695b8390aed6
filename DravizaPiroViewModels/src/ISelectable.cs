/*
 * Contract for objects that report which items are currently selected and which were deselected.
 */
using System;
using System.Collections.Generic;

namespace Draviza.Piro.ViewModels
{
    public interface ISelectable
    {
        IEnumerable<Object> SelectedItems();
        IEnumerable<Object> DeSelectedItems();
    }
}
