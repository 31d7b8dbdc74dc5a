/*
 * Player selection step of the tournament: a single team whose size is fixed to
 * GameData.NumPlayer. It is preloaded on show from the stored profile ids and written back to
 * GameData before stepping back or forward.
 */
using VocaluxeLib;
using VocaluxeLib.Menu;


namespace VocaluxeLib.PartyModes.Tournament
{
    public class CPartyScreenTournamentNames : CMenuPartyNameSelection
    {
        private new CPartyModeTournament _PartyMode;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();

            _PartyMode = (CPartyModeTournament)base._PartyMode;

            _AllowChangePlayerNum = false;
            _Teams = false;
        }

        public override void OnShow()
        {
            base.OnShow();

            SetPartyModeData(_PartyMode.GameData.NumPlayer);
            // Stored ids beyond the player count are trimmed from the end, so a smaller count
            // keeps the first players.
            while (_PartyMode.GameData.ProfileIds.Count > _NumPlayer)
                _PartyMode.GameData.ProfileIds.RemoveAt(_PartyMode.GameData.ProfileIds.Count - 1);
            SetPartyModeProfiles(new[] { _PartyMode.GameData.ProfileIds });
        }

        public override void Back()
        {
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];
            _PartyMode.Back();
        }

        public override void Next()
        {
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];

            _PartyMode.Next();
        }
    }
}
