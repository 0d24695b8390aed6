/*
 * Status notification payload describing a content move that concerns a set of domain objects. Its
 * Reason value names the condition that applies, such as mixed object types or too few free
 * positions.
 */
using System.Linq;
using System.Collections.Generic;

using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.StatusEvents
    {
    public class ContentMoveNotificationObjectArgs : StatusNotificationObjectBase
        {
        #region --------  Public Enums  --------
        public enum Reason { 
            MixedObjectTypes
            , MixedFunctionalAreaTypes
            , PositionHasNoFunctionalArea
            , TargetPositionHasFunctionalArea
            , TargetPositionIsTip
            , TargetPositionIsWaste
            , NotEnoughPositionsFree
            , UnableToMoveSamples
            }
        #endregion

        #region --------  Public Properties  --------

        private List<ModelBase> _objectsToMove = new List<ModelBase>();
        public IEnumerable<ModelBase> ObjectsToMove
            {
            get
                {
                return this._objectsToMove;
                }
            set
                {
                // The setter copies the sequence into a new list, so later changes to the caller's
                // collection are not seen here. Passing null throws from ToList, and until the
                // setter is used the list is empty.
                this._objectsToMove = value.ToList();
                }
            }

        /// <summary>
        /// If never assigned, this defaults to MixedObjectTypes, the first enum member.
        /// </summary>
        private Reason _reason;
        public Reason ReasonAbbr
            {
            get
                {
                return _reason;
                }

            set
                {
                _reason = value;
                }
            }
        #endregion
        }
    }
