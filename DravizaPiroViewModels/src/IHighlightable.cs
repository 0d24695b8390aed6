/*
 * Contract for objects that report their currently highlighted items as a sequence of objects.
 */
using System;
using System.Collections.Generic;

namespace Draviza.Piro.ViewModels
{
    public interface IHighlightable
    {
        IEnumerable<Object> HighlightedItems();
    }
}
