/*
 * Exceptions whose message is built from one of a fixed set of ErrorMessage texts, optionally
 * followed by a numeric code and a detail string. ErrorMessage has a private constructor, so
 * callers can pass only the static instances declared here, which keeps the messages to a closed
 * list.
 */
using System;

namespace IxriTec.Core
{
    /// <summary>
    /// Works like an enum with a text for each value. Instances are compared by reference, because
    /// equality is not overridden.
    /// </summary>
    public class ErrorMessage
    {
        public static readonly ErrorMessage ERR_CANNOT_CONNECT = new ErrorMessage("Cannot connect to device");
        public static readonly ErrorMessage ERR_CANNOT_CREATE_SCHEDULE = new ErrorMessage("Cannot create schedule");
        public static readonly ErrorMessage ERR_CANNOT_CREATE_ACCESS_GROUP = new ErrorMessage("Cannot create access group");
        public static readonly ErrorMessage ERR_CANNOT_CREATE_USER = new ErrorMessage("Cannot create user");
        public static readonly ErrorMessage ERR_CANNOT_DELETE_ALL_USERS = new ErrorMessage("Cannot delete all users");
        public static readonly ErrorMessage ERR_CANNOT_DELETE_SCHEDULE = new ErrorMessage("Cannot delete schedule");
        public static readonly ErrorMessage ERR_CANNOT_DELETE_USER = new ErrorMessage("Cannot delete user");
        public static readonly ErrorMessage ERR_CANNOT_DISCONNECT = new ErrorMessage("Cannot disconnect to device");
        public static readonly ErrorMessage ERR_CANNOT_GET_INFO = new ErrorMessage("Cannot get info");
        public static readonly ErrorMessage ERR_CANNOT_GET_LOGS = new ErrorMessage("Cannot get logs");
        public static readonly ErrorMessage ERR_CANNOT_GET_SCHEDULES = new ErrorMessage("Cannot get schedules");
        public static readonly ErrorMessage ERR_CANNOT_GET_TEMPLATE = new ErrorMessage("Cannot get template");
        public static readonly ErrorMessage ERR_CANNOT_GET_TIME = new ErrorMessage("Cannot get device time");
        public static readonly ErrorMessage ERR_CANNOT_GET_USER_INFO = new ErrorMessage("Cannot get user info");
        public static readonly ErrorMessage ERR_CANNOT_OPERATE = new ErrorMessage("Cannot operate device");
        public static readonly ErrorMessage ERR_CANNOT_SCHEDULE_USER = new ErrorMessage("Cannot schedule user");
        public static readonly ErrorMessage ERR_CANNOT_SET_TIME = new ErrorMessage("Cannot set device time");
        public static readonly ErrorMessage ERR_USER_NOT_SCHEDULED = new ErrorMessage("User not scheduled");
        public static readonly ErrorMessage ERR_CONNECTION_STRING = new ErrorMessage("Bad connection string");
        public static readonly ErrorMessage ERR_CANNOT_CLEAR_LOG = new ErrorMessage("Cannot clear log");
        public static readonly ErrorMessage ERR_CANNOT_GET_LOG = new ErrorMessage("Cannot get log");
        public static readonly ErrorMessage ERR_NOT_IMPLEMENTED = new ErrorMessage("Feature not implemented");

        private string message;

        private ErrorMessage(string _message)
        {
            message = _message;
        }

        public string Message
        {
            get { return message; }
        }
    }

    /// <summary>
    /// All three constructors read _message.Message, so a null ErrorMessage throws
    /// NullReferenceException while the exception is being built.
    /// </summary>
    public class IxriTecException : Exception
    {
        public IxriTecException(ErrorMessage _message)
            : base(_message.Message)
        {
        }

        /// <summary>
        /// Appends the code in parentheses. For example, ERR_CANNOT_CONNECT with code 5 gives
        /// "Cannot connect to device (5)".
        /// </summary>
        public IxriTecException(ErrorMessage _message, int _code)
            : base(_message.Message + " (" + _code + ")")
        {
        }

        /// <summary>
        /// Adds the detail after a colon. For example, ERR_CANNOT_GET_LOG with code 3 and "timeout"
        /// gives "Cannot get log (3): timeout".
        /// </summary>
        public IxriTecException(ErrorMessage _message, int _code, string errmsg)
            : base(_message.Message + " (" + _code + "): " + errmsg)
        {
        }
    }
}
