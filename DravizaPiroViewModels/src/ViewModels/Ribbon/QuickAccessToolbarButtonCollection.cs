/*
 * Serializable named list type for QuickAccessToolbarButton entries, adding nothing beyond List
 * behaviour.
 */
using System;
using System.Collections.Generic;

namespace Draviza.Piro.ViewModels.ViewModels.Ribbon
{
    [Serializable]
    public class QuickAccessToolbarButtonCollection : List<QuickAccessToolbarButton>
    {
        public QuickAccessToolbarButtonCollection()
            : base()
        { }
    }
}
