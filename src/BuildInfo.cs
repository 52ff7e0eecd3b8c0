namespace HBchaosmod
{
    /// <summary>
    /// Mod metadata. Name and Version must be set; the other fields may be null.
    /// </summary>
    public static class BuildInfo
    {
        public const string Name = "ChaosMod"; // Name of the Mod.  (MUST BE SET)
        public const string Author = "galtanix"; // Author of the Mod.  (Set as null if none)
        public const string Company = null; // Company that made the Mod.  (Set as null if none)
        public const string Version = "0.5.6"; // Version of the Mod.  (MUST BE SET)
        public const string DownloadLink = null; // Download Link for the Mod.  (Set as null if none)
    }
}
