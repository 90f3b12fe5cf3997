using System;
using System.Runtime.Serialization;
using DranoVel.Web.Common.Helper;

namespace DranoVel.Web.Common
{
    /// <summary>
    /// Serializable for both binary and data-contract serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OperationError
    {
        public virtual ErrorNumber ErrorCode
        {
            get { return errCode; }
            // Setting the code overwrites Description with the enum name, so set Description after
            // ErrorCode to keep a custom text. Deserialization fills the field, not this setter.
            set { errCode = value; Description = errCode.ToString(); }
        }

        #region Miscellaneous Properties

        [DataMember]
        public virtual string ErrorLabel { get; set; }

        [DataMember]
        public virtual string Description { get; set; }

        [DataMember]
        public virtual Exception Exception { get; set; }

        /// <summary>
        /// Item on which Error has occured
        /// </summary>
        [DataMember]
        public virtual object Item { get; set; }

        #endregion

        #region Private Data members

        /// <summary>
        /// Defaults to GenericError, so a new error with no code set still reports a generic
        /// failure.
        /// </summary>
        [DataMember(Name = "ErrorCode")]
        private ErrorNumber errCode = ErrorNumber.GenericError;

        #endregion
    }
}
