/*
 * Status notification payload carrying plate images, skipped position labels and plates. All three
 * lists are null until a sender assigns them.
 */
using System;
using System.Collections.Generic;

using Draviza.Piro.Domain;
using System.Drawing;

namespace Draviza.Piro.AppController.StatusEvents
    {
    public class DrawSkippedPlatesNotificationArgs : StatusNotificationObjectBase
        {
        #region --------  Public Properties  --------
        public IList<Image> PlateImageList
            {
            get;
            set;
            }

        public IList<String> SkippedPositionList
            {
            get;
            set;
            }

        public IList<Plate> Plates
            {
            get;
            set;
            }
        #endregion
        }
    }
