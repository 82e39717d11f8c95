namespace TagDataTranslationV2.Tdt
{
    /// <summary>
    /// A cursor that tracks index position as a binary string is stream read.
    /// </summary>
    public class Cursor
    {
        /// <summary>
        /// The stream read binary string
        /// </summary>
        public readonly string Data;

        /// <summary>
        /// The index positon within the binary string
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// The remaining unreached portion of the binary string
        /// </summary>
        public string Remainder => Position < Data.Length ? Data[Position..] : string.Empty;

        public Cursor(string data)
        {
            Data = data;
            Position = 0;
        }

        /// <summary>
        /// Moves the cursor position a specified number of steps.
        /// </summary>
        /// <param name="numberOfBits">The specified number of steps</param>
        /// <returns>groupOfBits - The consumed bits</returns>
        public string Move(int numberOfBits)
        {
            // Substring throws if fewer than numberOfBits bits remain, so the position never
            // passes the end of the data. Remainder still guards that case.
            string groupOfBits = Data.Substring(Position, numberOfBits);
            Position += numberOfBits;
            return groupOfBits;
        }
    }
}
