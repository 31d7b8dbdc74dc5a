using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.Tournament
{
    /// <summary>
    /// Base of the tournament's own screens: they get the typed party mode in Init.
    /// </summary>
    public abstract class CPartyScreenTournament : CMenuParty
    {
        protected new CPartyModeTournament _PartyMode;

        public override void Init()
        {
            base.Init();

            _PartyMode = (CPartyModeTournament)base._PartyMode;
        }
    }
}
