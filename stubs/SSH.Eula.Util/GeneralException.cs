// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;

namespace SSH.Eula.Util
{
    /// <summary>An expected error whose message is meant for the user.</summary>
    [Serializable]
    public class GeneralException : Exception
    {
        public GeneralException(string message)
            : base(message)
        {
        }

        public GeneralException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
