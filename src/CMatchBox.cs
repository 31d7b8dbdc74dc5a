using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.Tournament
{
    /// <summary>
    /// The pooled elements of one match box on the main screen.
    /// </summary>
    public class CMatchBox
    {
        public CStatic Active;
        public CStatic Box;
        public CStatic[] Avatars;
        public CText[] Names;
        public CText[] Scores;
    }
}
