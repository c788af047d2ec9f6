using System;
using BelveTor.Model.Values; // commandValue

namespace BelveTor.Services
{
    /// <summary>
    /// For thrown exceptions that wish to provide more information than just string, such as location of error.
    /// </summary>
    public class CommandValueException : Exception
    {
        public CommandValue CommandValue { get; private set; }

        /// <summary>
        /// The null test in the base call is needed because base arguments run before the body's
        /// null check, which still throws.
        /// </summary>
        public CommandValueException(CommandValue commandValue)
            : base(commandValue == null ? null : commandValue.LastError)
        {
            if (commandValue == null) { throw new ArgumentNullException("commandValue"); }
            CommandValue = commandValue;
        }

        /// <summary>
        /// Message comes from the inner exception, not from the command value's LastError; both
        /// arguments are required.
        /// </summary>
        public CommandValueException(CommandValue commandValue, Exception innerException)
            : base(innerException == null ? null : innerException.Message, innerException)
        {
            if (commandValue == null) { throw new ArgumentNullException("commandValue"); }
            if (innerException == null) { throw new ArgumentNullException("innerException"); }
            CommandValue = commandValue;
        }
    }
}
