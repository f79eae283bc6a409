/*
 * Exception carrying a read-only list of user-facing messages. The string constructors wrap their
 * single message into that list, while the parameterless constructor leaves UserMessages null.
 */
using System;
using System.Collections.Generic;

namespace TELTALIA
{
	public class UserException : Exception
	{
		public IReadOnlyCollection<string> UserMessages { get; private set; }

		public UserException(IEnumerable<string> userMessages)
		{
			// Copies the sequence, so later changes to the caller's collection do not show in
			// UserMessages. A null sequence throws ArgumentNullException.
			UserMessages = new List<string>(userMessages).AsReadOnly();
		}

		public UserException() 
		{
		}

		public UserException(string message) : base(message)
		{
			var messages = new List<string>();
			messages.Add(message);
			UserMessages = messages.AsReadOnly();
		}

		public UserException(string message, Exception inner) : base(message, inner)
		{
			var messages = new List<string>();
			messages.Add(message);
			UserMessages = messages.AsReadOnly();
		}
	}
}
