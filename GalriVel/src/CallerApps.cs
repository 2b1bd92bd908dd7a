namespace GalriVel
{
    /// <summary>
    /// Application names
    /// </summary>
    public enum CallerApps : int
    {
        /// <summary>
        /// The values go over the wire as ints, and no member is 0.
        /// </summary>
        ObbeTec = 1,
        PivotalMedicine = 2
    }
}
