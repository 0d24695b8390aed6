/*
 * Carries the details of a failed robot execution step: a token identifying the error, optional
 * free text and an optional exception, all readable and replaceable after construction. The class
 * is marked serializable, so every value it holds must be serializable too when an instance is
 * serialized.
 */
using System;

namespace Draviza.Piro.Domain.ExecutedEvents
{
    [Serializable]
    public class RobotExecutionError : RobotExecutionBase
    {
        private RobotExecutionToken _errorToken;
        private string _additionalInfo;
        private Exception _exception;

        public RobotExecutionError(RobotExecutionToken errorToken, Exception e = null)
        {
            this._errorToken = errorToken;
            this._exception = e;
        }

        /// <summary>
        /// Works like the shorter constructor but also stores extra text; passing null leaves
        /// AdditionalInfo null, as the first constructor does.
        /// </summary>
        public RobotExecutionError(RobotExecutionToken errorToken, string addInfo, Exception e = null)
        {
            this._errorToken = errorToken;
            this._additionalInfo = addInfo;
            this._exception = e;
        }

        public RobotExecutionToken ErrorToken
        {
            get
            {
                return this._errorToken;
            }
            set
            {
                this._errorToken = value;
            }
        }

        public String AdditionalInfo
        {
            get
            {
                return this._additionalInfo;
            }
            set
            {
                this._additionalInfo = value;
            }
        }

        public Exception Exception
        {
            get
            {
                return this._exception;
            }
            set
            {
                this._exception = value;
            }
        }
    }
}
