using System;
using SSH.Eula.Util;

namespace TallaNix.Data
{
    /// <summary>
    /// Determines the address of TIT (e.g. '#TT:1:1:10'). Class is a value type.
    /// </summary>
    public struct TitAdr : IComparable
    {
        /// <summary>
        /// Store first part of the TIT location in server configuration.
        /// </summary>
        private int _part1;

        /// <summary>
        /// Store second part of the TIT location in server configuration.
        /// </summary>
        private int _part2;

        /// <summary>
        /// Store third part of the TIT location in server configuration.
        /// </summary>
        private int _part3;

        /// <summary>
        /// Initializes a new instance of the <see cref="TitAdr"/> struct.
        /// </summary>
        /// <param name="pPart1">Initial value of the first part.</param>
        /// <param name="pPart2">Initial value of the second part.</param>
        /// <param name="pPart3">Initial value of the third part.</param>
        public TitAdr(int pPart1, int pPart2, int pPart3)
            : this()
        {
            // default(TitAdr) is 0:0:0, which is an ordinary address. Only TitAdr.Null, with all
            // parts -1, counts as empty.
            _part1 = pPart1;
            _part2 = pPart2;
            _part3 = pPart3;
        }

        /// <summary>
        /// Gets the empty object.
        /// </summary>
        public static TitAdr Null { get { return new TitAdr(-1, -1, -1); } }

        #region Properties

        /// <summary>
        /// Gets or sets the first part of TIT location in server configuration.
        /// </summary>
        /// <value>The first part of TIT location in server configuration.</value>
        public int Part1
        {
            get { return _part1; }
            // As a struct, a TitAdr reached through a property is a copy. Assigning tit.Adr.Part1
            // does not compile, so build a local and assign it whole.
            set { _part1 = value; }
        }

        /// <summary>
        /// Gets or sets the second part of TIT location in server configuration.
        /// </summary>
        /// <value>The second part of TIT location in server configuration.</value>
        public int Part2
        {
            get { return _part2; }
            set { _part2 = value; }
        }

        /// <summary>
        /// Gets or sets the third part of TIT location in server configuration.
        /// </summary>
        /// <value>The third part of TIT location in server configuration.</value>
        public int Part3
        {
            get { return _part3; }
            set { _part3 = value; }
        }

        #endregion

        public bool IsNull()
        {
            // Only Part1 is checked, and any negative value counts: (-2, 0, 0) is null here, yet
            // ToString still prints it.
            return _part1 < 0;
        }

        /// <summary>
        /// Retrieves the textual presentation of the instance.
        /// </summary>
        /// <returns>The textual representation of TIT address.</returns>
        /// <example><code>
        /// TitAdr adr = new TitAdr(2, 1, 25);
        /// Console.WriteLine(adr.ToString());  // Prints #TT:2:1:25
        /// </code></example>
        public override string ToString()
        {
            // Only exactly -1 yields an empty string, so TitAdr.Null prints as empty.
            if (_part1 == -1)
                return string.Empty;
            return string.Format(@"#TT:{0}:{1}:{2}", _part1, _part2, _part3);
        }

        /// <summary>
        /// Compares one part by one the specified object and the current <see cref="TitAdr"/> and returns an
        /// integer that indicates whether the current instance precedes, follows,
        /// or occurs in the same position in the sort order as the specified
        /// object.
        /// </summary>
        /// <param name="pOther">Object to compare with current instance.</param>
        /// <returns>Number that indicates wheter the current instance is less, greater
        /// or equal to an object specified.</returns>
        /// <seealso cref="IComparable.CompareTo"/>
        public int CompareTo(object pOther)
        {
            // Unboxing throws InvalidCastException for another type and NullReferenceException for
            // null. Parts are compared in order, so (1, 9, 9) sorts before (2, 0, 0).
            TitAdr other = (TitAdr)pOther;
            int tmp;

            // Compare part1.
            tmp = Part1.CompareTo(other.Part1);
            if (tmp != 0) return tmp;

            // Compare part2.
            tmp = Part2.CompareTo(other.Part2);
            if (tmp != 0) return tmp;

            // Compare part3.
            tmp = Part3.CompareTo(other.Part3);
            return tmp;
        }
    }
}
