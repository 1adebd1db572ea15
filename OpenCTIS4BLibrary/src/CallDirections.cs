namespace OpenCTIS4BLibrary
{
    /// <summary>
    /// Who started the call, with the numbers of S4BConst's CALLDIRECTION values.
    /// </summary>
    public enum CallDirections
    {
        /// <summary>The remote party called: incoming.</summary>
        BYCALLER = 1,
        /// <summary>This user called: outgoing.</summary>
        BYCALLEE = 2
    }
}
