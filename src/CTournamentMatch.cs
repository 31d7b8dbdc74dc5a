namespace VocaluxeLib.PartyModes.Tournament
{
    /// <summary>
    /// One match of the bracket. Players are indices into GameData.ProfileIds, -1 while undecided.
    /// </summary>
    public class CTournamentMatch
    {
        public int Round;
        public int Index;
        public int Player1 = -1;
        public int Player2 = -1;
        public int Score1;
        public int Score2;
        public bool Played;
        public bool Bye;
        /// <summary>
        /// The row that won: 0 for Player1, 1 for Player2.
        /// </summary>
        public int Winner;

        public int WinnerPlayer => Winner == 0 ? Player1 : Player2;
    }
}
