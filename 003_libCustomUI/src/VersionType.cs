namespace libCustomUI
{
    /// <summary>
    /// The edition of the program
    /// </summary>
    public enum VersionType
    {
        /// <summary>
        /// Values are spaced by ten, so an edition can be ordered by comparing numbers.
        /// </summary>
        Standard = 10,
        Professional = 20,
        Developer = 30
    }
}
